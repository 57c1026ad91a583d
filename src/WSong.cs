using UnityEngine;

/// <summary>
/// A music track of the playlist (or a mission's own theme). A locked song plays and shows in the
/// song menu only once unlocked is set, by a song pickup or a save file.
/// </summary>
[System.Serializable]
public class WSong
{
    public AudioClip clip;
    public string title;
    public string artist;
    public bool locked;
    public bool unlocked;
}
