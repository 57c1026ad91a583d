/*
 * Describes a loadable scene: its name, string file, level and no-music flags, and an optional
 * forced game mode for a level.
 */
using UnityEngine;

[System.Serializable]
public class WQuatadexScene
{
    public string       sceneName;
    public string       stringFile;

    public bool         isLevel;
    public bool         noMusic;
    
    public WQuatadexLevel level;
}

[System.Serializable]
public class WQuatadexLevel
{
    public bool             forceMode;
    public WGame.WGameMode  mode;
}
