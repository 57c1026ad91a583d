/*
 * A serializable bundle of debug and startup settings: toggles, a game file index, and a scene and
 * start point. It holds data only and has no logic.
 */
using System;
using TMPro;
using UnityEngine;

[Serializable]
public class WDebug {
    public bool debugMode = false;
    public bool loadNow = false;
    public bool multiplayer = false;
    public bool sceneSpecific = false;
    public bool newGame = false;
    public bool eraseProgress = false;
    public bool unlockAllMissions = false;
    public bool noMusic = false;
    public int gameFile = 0;
    public WQuatadexScene scene;
    public WQuatadexStartPoint startPoint;
}
