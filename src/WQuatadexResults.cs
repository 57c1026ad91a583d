/*
 * A general results screen fed through WQuatadexResultsStatic. Awake copies the system and score,
 * and Animate fills the counter texts. Score counts the display up over a fixed number of frames.
 * Choosing the leaderboard closes the menu and opens a scoreboard with the run's time; every call
 * is then forwarded to the system.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Static handoff read by WQuatadexResults in Awake. Fill it before the prefab is instantiated.
/// </summary>
[Serializable]
public class WQuatadexResultsStatic
{
    public static WGame game;
    public static WQuatadexSystem sys;
	public static float tags;
	public static float throwups;
	public static float pieces;
	public static float unfinished;
    public static float health;
    public static int baseScore;
    public static int score;
    public static float time;
}

[Serializable]
public class WQuatadexResultsAnim
{
    public Animator anim;
    public Text score;
    public Text tags;
    public Text throwups;
    public Text pieces;
    public Text unfinished;
    public Text missions;
    public Text healthBonus;
}

public class WQuatadexResults : MonoBehaviour
{
    private WQuatadexSystem sys;
    public int score;
    public WQuatadexResultsAnim visual;
    public WMenu menu;
    public WSoundEffect[] sounds;
    public AudioSource audioSource;
    private int scoreDisplay;
    private float timeDisplay;

    void Awake()
    {
        GetResults();
    }

    public void GetResults()
    {
        sys = WQuatadexResultsStatic.sys;
        score = WQuatadexResultsStatic.score;
        Animate();
    }

    public void Animate()
    {
        // In race and challenge runs, the tag, piece and health texts are left as they are.
        if (WGame.game.gameMode != WGame.WGameMode.race && WGame.game.gameMode!=WGame.WGameMode.challenge)
        {
            visual.tags.text = WQuatadexResultsStatic.tags.ToString("F0");
            visual.throwups.text = WQuatadexResultsStatic.throwups.ToString("F0");
            visual.pieces.text = WQuatadexResultsStatic.pieces.ToString("F0");
            visual.unfinished.text = WQuatadexResultsStatic.unfinished.ToString("F0");
            // Health is a fraction, so 0.75 shows as "75%".
            visual.healthBonus.text = (WQuatadexResultsStatic.health*100).ToString("F0")+"%";
        }
    }

    public void Score()
    {
        // Always passes true, so it is the time, not the score, that counts up.
        StartCoroutine(UpdateScoreDisplay(true));
    }

    public IEnumerator UpdateScoreDisplay(bool minutes = false)
    {
        string convertedScore;
        var time = WQuatadexResultsStatic.time;
        // The loop runs for 10 / Time.fixedUnscaledDeltaTime frames, unaffected by time scale;
        // halfway through, a score of 1000 shows 500. The final value is set after the loop so the
        // text ends on the exact figure.
        for (float i = 0; i < 10; i += Time.fixedUnscaledDeltaTime)
        {
            if (minutes)
            {
                timeDisplay = Mathf.Lerp(0, time, i / 10);
                convertedScore = WGameStuff.ToMinutes(timeDisplay);
            }
            else
            {
                scoreDisplay = (int)Mathf.Lerp(0, score, i / 10);
                convertedScore = scoreDisplay.ToString();
            }
            visual.score.text = convertedScore;
            yield return null;
        }
        if (minutes)
        {
            convertedScore = WGameStuff.ToMinutes(time);
        }
        else
        {
            convertedScore = score.ToString();
        }
        visual.score.text = convertedScore;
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
                Scoreboard(WQuatadexResultsStatic.time, true);
                break;
        }
        sys.Call(call);
    }

    /// <summary>
    /// Copies the global sort function and order into a new scoreboard, adds this run's value and
    /// shows the list, formatted as minutes when asked.
    /// </summary>
    public void Scoreboard(float field, bool toMinutes=false)
    {
        WScoreboard a = Instantiate(WScoreboard.prefab);
        a.scoreParams.function = WScoreboard.global.function;
        a.scoreParams.lowToHigh = WScoreboard.global.lowToHigh;
        a.scoreParams.system = sys;
        a.AddScore(field);
        a.DisplayScores(toMinutes);
    }
}
