using UnityEngine;

/* IN THIS SCRIPT: The graffiti side of a rider's handling (RiderProperties.tagging).
 * EMPLOYED IN: WRider, WQuatadexSystem, WSprayable */

[System.Serializable]
public class RiderGraffitiProperties {
    /// <summary>
    /// The colour of this rider's tags, icons and spray paint.
    /// </summary>
    public Color sprayColour = Color.white;
    /// <summary>
    /// The graffiti game's base speed for this rider; 1 is the normal speed.
    /// </summary>
    public float speedFactor = 1;
    /// <summary>
    /// The pictures of a tag, one per stage, that a spot shows as it is sprayed.
    /// </summary>
    public Sprite[] stages;
    /// <summary>
    /// This rider's index in the rider data (WQuatadexRiderData.riders). Spots remember who tagged
    /// them by it and the save file stores it as the current rider.
    /// </summary>
    public int artistNum;
}
