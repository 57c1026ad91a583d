/*
 * Runs a timed checkpoint race. Init finds the scene's WRace, resets the hit count, lights one
 * random checkpoint and sets the system clock to the base time. Each frame the HUD arrow turns
 * toward the lit checkpoint, and while the race runs the elapsed timer grows and is shown. Each
 * valid checkpoint entry counts a hit, lights a new random checkpoint and adds the base time to
 * the system. TimeOver stops the timer and fills the static result handoffs. It then fades the
 * music for four seconds, hides the HUD, spawns the results prefab and switches to the UI.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

[Serializable]
public class WQuatadexRaceRules
{
    public float baseTime = 60;
}

[Serializable]
public class WQuatadexRaceStatus
{
    public bool running;
    public float timer;
    public WObjectiveTrigger inside;
}

[Serializable]
public class WQuatadexRacePrefabs
{
    public GameObject results;
}

[Serializable]
public class WQuatadexRaceUI
{
    public Transform arrow;
    public Transform arrowTarget;
    public TextMeshProUGUI hudTimer;
    public Canvas canvas;
    public WMenu pauseMenu;

    public void UpdateArrow()
    {
        if (arrow.gameObject.activeSelf && arrowTarget != null)
        {
            arrow.LookAt(arrowTarget);
        }
    }

    public void UpdateArrowTarget(Transform target)
    {
        arrowTarget = target;
    }
}

public class WQuatadexRace : MonoBehaviour
{
    public WQuatadexSystem system;
    public WRace race;
    public WQuatadexRaceRules rules;
    public WQuatadexRaceStatus state;
    public WQuatadexRaceUI ui;
    public WQuatadexRacePrefabs prefabs;

    void Update()
    {
        ui.UpdateArrow();
        if (state.running)
        {
            // This timer counts elapsed time upward, separately from the system clock that
            // checkpoints extend.
            state.timer += Time.deltaTime;
            ui.hudTimer.text = WGameStuff.ToMinutes(state.timer);
        }
    }

    public void Begin()
    {
        state.running = true;
    }

    public void TimeOver()
    {
        state.running = false;
        CompileResults();
    }

    public void Init()
    {
        race = FindObjectOfType<WRace>();
        WQuatadexRaceResultsStatic.checkpointsHit = 0;
        ShuffleTriggers();
        system.time = rules.baseTime;
    }

    public void Trigger(WObjectiveTrigger trig)
    {
        // Each of the rider's colliders sends its own enter: only the active checkpoint counts, once
        // until the rider leaves it (WRider.OnTriggerExit), even when the shuffle lights it again.
        if (!trig.trigger.enabled || trig == state.inside) return;
        state.inside = trig;
        trig.Trigger();
        WQuatadexRaceResultsStatic.checkpointsHit++;
        ShuffleTriggers();
        system.AddTime(rules.baseTime);
    }

    public void ShuffleTriggers()
    {
        foreach (WObjectiveTrigger trig in race.triggers) { trig.Enable(false); }
        // Random.Range with ints excludes the maximum, so any checkpoint can be chosen, including
        // the one just hit. The list must not be empty.
        var t = race.triggers[UnityEngine.Random.Range(0, race.triggers.Count)];
        t.Enable(true);
        UpdateArrowTarget(t.transform);
    }

    public void UpdateArrowTarget(Transform t)
    {
        ui.UpdateArrowTarget(t);
    }

    public void CompileResults()
    {
        WQuatadexResultsStatic.game = WGame.game;
        WQuatadexResultsStatic.sys = system;
        WQuatadexResultsStatic.time = state.timer;
        // The results prefab reads these values in Awake, so they are filled before ToResults
        // instantiates it.
        WQuatadexRaceResultsStatic.time = state.timer;
        StartCoroutine(ToResults());
    }

    IEnumerator ToResults()
    {
        StartCoroutine(WGame.game.sound.music.FadeOut(4f));
        yield return new WaitForSeconds(4f);
        system.Hud(false);
        Instantiate(prefabs.results);
        WGame.game.stuff.SwitchToUI(true, false);
        system.SlowTime(0,2f, false);
    }
}
