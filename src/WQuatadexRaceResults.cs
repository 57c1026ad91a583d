/*
 * The race results screen reads the system and elapsed time in Awake from the static handoffs that
 * WQuatadexRace fills, and shows the checkpoint count. Score counts the shown time up from zero,
 * and every call is forwarded to the system.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class WQuatadexRaceResultsStatic
{
    public static WGame game;
    public static int checkpointsHit;
    public static float baseTime;
    public static float time;
}

public class WQuatadexRaceResults : MonoBehaviour
{
    private WQuatadexSystem sys;
    public float time;
    public WQuatadexResultsAnim visual;
    public WMenu menu;
    public WSoundEffect[] sounds;
    public AudioSource audioSource;
    private float timeDisplay;

    void Awake()
    {
        GetResults();
    }

    public void GetResults()
    {
        sys = WQuatadexResultsStatic.sys;
        time = WQuatadexRaceResultsStatic.time;
        Animate();
    }

    public void Animate()
    {
        visual.tags.text = WQuatadexRaceResultsStatic.checkpointsHit.ToString();
    }

    public void Score()
    {
        StartCoroutine(UpdateScoreDisplay());
    }

    public IEnumerator UpdateScoreDisplay()
    {
        // The loop advances by Time.fixedUnscaledDeltaTime per frame regardless of Time.timeScale.
        // It therefore reaches 10 after 10 divided by that step frames, which is 500 frames at the
        // default of 0.02.
        for (float i = 0; i < 10; i+=Time.fixedUnscaledDeltaTime)
        {
            timeDisplay = Mathf.Lerp(0, time, i / 10);
            visual.score.text = timeDisplay.ToString("F2");
            yield return null;
        }

        timeDisplay = time;
        visual.score.text = timeDisplay.ToString("F2");
    }

    public void Sound(int s)
    {
        WAudio.PlaySound(sounds[s], audioSource);
    }

    public void OpenMenu()
    {
        menu.Open(false);
    }

    public void Call(string call)
    {
        switch (call)
        {
            case "leaderboard":
                menu.Close();
                break;
        }
        sys.Call(call);
    }
}
