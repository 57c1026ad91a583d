using UnityEngine;

//contains data that can persist between scenes
[System.Serializable]
public class WQuatadexChallengeRules
{
    /// <summary>
    /// Init always overwrites this from challengeTargetStatic, so the inspector value is replaced
    /// at start.
    /// </summary>
    public int challengeTarget = 50;
    public float baseTime = 60f;

    //scene persistable variables
    public static int challengeTargetStatic = 50;
}

//contains data that allows the challenge logic to work
[System.Serializable]
public class WQuatadexChallengeStatus
{
    /// <summary>
    /// Gates the timer in WQuatadexChallenge.Update.
    /// </summary>
    public bool running;
    /// <summary>
    /// Elapsed seconds since Begin.
    /// </summary>
    public float timer;
}

//instantiables
[System.Serializable]
public class WQuatadexChallengePrefabs
{
    public GameObject results;
    public WMenu cleared;
}

//references for ui elements
[System.Serializable]
public class WQuatadexChallengeUI
{
    public TMPro.TextMeshProUGUI spotCounter;
    public TMPro.TextMeshProUGUI hudTimer;

    public Canvas canvas;
}
