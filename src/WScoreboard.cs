/*
 * Keeps a top-ten score table for one board in PlayerPrefs, with keys built from this GameObject's
 * name and the rank. AddScore reads the saved ten, inserts the new score, sorts, drops
 * non-positive entries, trims to ten, saves, and remembers where the new score landed. Update then
 * keeps that row in the highlight colour. DisplayScores reads the saved values straight from
 * PlayerPrefs into the text rows and opens the end menu.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class WScoreboard : MonoBehaviour
{
    public WMenu endMenu;
    public WScoreboardParams scoreParams;
    public static WScoreboardParams global;

    public static WScoreboard prefab;

    public Color newScoreColour;

    int newScoreIndex;
    bool hasNewScore;

    private void Update()
    {
        if (hasNewScore)
        {
            // The colour is set again every frame while hasNewScore is true, so it holds after
            // DisplayScores rewrites the text.
            scoreParams.scoreText[newScoreIndex].color = newScoreColour;
        }
    }

    public void AddScore(float score)
    {
        //Sets (new) scores
        scoreParams.scores = GetScores();

        scoreParams.scores.Add(score);
        // ByScore sorts ascending, which suits times where lower is better. For points, the list
        // is reversed so index 0 is always the best score.
        scoreParams.scores.Sort(ByScore);

        if (!scoreParams.lowToHigh)
        {
            scoreParams.scores.Reverse();
        }

        //Culls bad times (assuming 0s are no time so bad)
        foreach (float f in new List<float>(scoreParams.scores))
        {
            // GetScores reads a missing key as 0, so empty slots are removed here. Iterating over
            // a copy allows Remove on the real list during the loop.
            if (f <= 0)
            {
                scoreParams.scores.Remove(f);
            }
        }

        //Culls 11th+ scores
        if (scoreParams.scores.Count > 10)
        {
            // The list holds at most eleven entries at this point (ten loaded plus the new one),
            // so removing index 10 leaves ten.
            scoreParams.scores.RemoveAt(10);
        }

        //Saves
        for (int i = 0; i < scoreParams.scores.Count; i++)
        {
            PlayerPrefs.SetFloat(PrefsName(name, i), scoreParams.scores[i]);
        }

        // A score that was culled as non-positive or eleventh gets no highlight. For a tie,
        // IndexOf returns the first equal entry.
        if (scoreParams.scores.Contains(score))
        {
            newScoreIndex = scoreParams.scores.IndexOf(score);

            hasNewScore = true;
        }
    }

    public List<float> GetScores()
    {
        List<float> scores = new List<float>();

        // The table always has ten slots, and unsaved ranks read back as 0.
        for (int i = 0; i < 10; i++)
        {
            scores.Add(PlayerPrefs.GetFloat(PrefsName(name, i)));
        }

        return scores;
    }

    public void DisplayScores(bool toMinutes)
    {
        List<float> scores = GetScores();

        for (int i = 0; i < scores.Count; i++)
        {
            float score = scores[i];
            string msg = score.ToString();

            if (toMinutes)
            {
                msg = WGameStuff.ToMinutes(score);
            }

            // scoreText needs at least ten entries, one per slot, because every slot is written.
            scoreParams.scoreText[i].text = msg;
        }

        endMenu.Open(false);
    }

    public void End()
    {
        WGame.game.LoadScene(WGame.game.scenes.mainMenu, true);
    }

    public void Retry()
    {
        scoreParams.system.Retry(false);
    }

    public string PrefsName(string pName, int rank)
    {
        // A board named "Race" stores rank 3 under "S_Race_3".
        return "S_" + pName + "_" + rank;
    }

    int ByScore(float s1, float s2)
    {
        return s1.CompareTo(s2);
    }
}

[Serializable]
public class WScoreboardParams
{
    public WQuatadexSystem system;
    public string function;
    public List<float> scores;
    public List<Text> scoreText;
    public bool lowToHigh;
}
