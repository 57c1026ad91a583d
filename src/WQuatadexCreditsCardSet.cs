using UnityEngine;

[System.Serializable]
public class WQuatadexCreditsCardSet
{
    /// <summary>
    /// Each set has its own display, and all sets step through their cards on the same shared
    /// index.
    /// </summary>
    public WQuatadexCreditsCard cardDisplay; //the display thing that shows the data

    public WQuatadexCreditsCardData[] cards; //the data itself
}

[System.Serializable]
public class WQuatadexCreditsCardData
{
    public WTranslatableField title;
    public WTranslatableField credits;
}
