/*
 * Runs a timed spot-tagging challenge. Init sets the target and the starting system time and shows
 * "0/target". Begin starts the count-up timer and enables scoring. Tag is meant to run after each
 * spot is done: it refreshes the counter and calls Finish once the done count reaches the target.
 * Finish stops the timer, shows the cleared banner and hands the results on through static fields.
 * It then fades the music over 4 seconds before it opens the results screen and switches to UI
 * input.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

//time challenge mode for levels specifically - holds UI, controls scoring
public class WQuatadexChallenge : MonoBehaviour
{
    //JUST fr refrence
    public WQuatadexSystem system;
    //challenge specific stuff
    public WQuatadexChallengeStatus state;
    public WQuatadexChallengeRules rules;
    public WQuatadexChallengePrefabs prefabs;
    //ui stuff
    public WQuatadexChallengeUI ui;

    //challenge sounds
    public WSoundEffect[] sounds;
    public AudioSource sound;

    //called by System once everything is inited
    public void Init()
    {
        // The static value replaces the serialized one, so a value set before the scene loads
        // wins. The value -1 means the target is counted from the scene instead.
        rules.challengeTarget = WQuatadexChallengeRules.challengeTargetStatic;
        if (rules.challengeTarget == -1)
        {
            rules.challengeTarget = GetSpotCount();
        }

        system.time = rules.baseTime;
        UpdateSpotCounter(0);
    }

    //Counts the number of graffiti spots present that have no chains
    int GetSpotCount()
    {
        // Only spots that no other spot lists in its linkedTo are counted. For example, if A links
        // to B and C, then B and C are removed and those three spots count as 1.
        List<WGraffitiSpot> spots = new List<WGraffitiSpot>(FindObjectsOfType<WGraffitiSpot>());

        // The loop walks over a copy, because removing from spots while enumerating spots itself
        // would throw.
        foreach (WGraffitiSpot s in new List<WGraffitiSpot>(spots))
        {
            foreach (WGraffitiSpot l in s.linkedTo)
            {
                if (spots.Contains(l))
                {
                    spots.Remove(l);
                }
            }
        }

        return spots.Count;
    }


    void Update()
    {
        if (state.running)
        {
            // This counts up from zero and is separate from system.time, which Init set to
            // baseTime.
            state.timer += Time.deltaTime;
            ui.hudTimer.text = WGameStuff.ToMinutes(state.timer);
        }
    }

    public void UpdateSpotCounter(int count)
    {
        ui.spotCounter.text = count + "/" + rules.challengeTarget;
    }

    public void Begin()
    {
        state.running = true;
        system.state.canScore = true;
    }

    public void Tag()
    {
        UpdateSpotCounter(system.graffiti.spotsDone.Count);

        // Using >= rather than == means a count that jumps past the target still finishes.
        if (system.graffiti.spotsDone.Count >= rules.challengeTarget)
        {
            Finish();
        }
    }

    public void Finish()
    {
        system.ChallengeFinish();
        state.running = false;
        Instantiate(prefabs.cleared, ui.canvas.transform);
        CompileResults();
    }

    public void CompileResults()
    {
        // The results screen reads these static fields, so they must be set before it is
        // instantiated.
        WQuatadexResultsStatic.game = WGame.game;
        WQuatadexResultsStatic.sys = system;
        WQuatadexResultsStatic.time = state.timer;
        StartCoroutine(ToResults());
    }

    IEnumerator ToResults()
    {
        // The fade and the wait both last 4 seconds, so the music is silent when the results
        // appear.
        StartCoroutine(WGame.game.sound.music.FadeOut(4));
        yield return new WaitForSeconds(4);

        system.Hud(false);
        Instantiate(prefabs.results);
        WGame.game.stuff.SwitchToUI(true, false);
        system.SlowTime(0, 2, false);
    }
}
