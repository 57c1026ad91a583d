using UnityEngine;

/// <summary>
/// A voice line of a rider (RiderAudioVoice) and the chance, 0 to 1, that it plays when called.
/// </summary>
[System.Serializable]
public class RiderAudioVoiceClip {
    public WSoundEffect clip = new WSoundEffect();
    [Range(0, 1)]
    public float probability = 1;
}
