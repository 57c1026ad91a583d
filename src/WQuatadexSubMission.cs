/*
 * Runs one stage of a mission. DoLaunch can play dialogue and open rider selection, then waits for
 * a rider to exist before registering itself as the adventure's current sub-mission, enabling its
 * objects and building the objective lists. The Clear overloads shrink those lists until
 * ClearCheck passes, and Complete then hands control back to the parent mission. Timers run as
 * coroutines that step on fixed updates. Fail, Cancel and Undo tear the stage down and re-enable
 * the parent mission if it is not cleared. ClearCheck reads totalObjectives, so Init or
 * InitObjectives must run first.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class WQuatadexSubMission : MonoBehaviour
{
    public WQuatadexMission parentMission;
    public WQuatadexStartPoint startPoint;
    public List<WObjectiveTrigger> triggers;
    public List<WGraffitiSpot> spots;
    public List<WSprayable> sprayables;
    public GameObject followTarget;
    public List<GameObject> props;
    public List<WRiderAI> ai;
    /// <summary>
    /// These objects are hidden while the stage runs and shown again when it is switched off by
    /// Complete or Cancel.
    /// </summary>
    public List<GameObject> disableDuring;
    /// <summary>
    /// Only Complete switches these off, so they stay hidden after the stage is cleared.
    /// </summary>
    public List<GameObject> disableOnClear;

    public WQuatadexMissionProperties properties;
    public WQuatadexMissionConditions winIf;
    public WQuatadexMissionFailureConditions failIf;

    public WTranslatableField flavourText;

    public WDialogueSequence dialogue;

    /// <summary>
    /// These working copies are rebuilt by InitObjectives from the configured lists, which are
    /// never changed, so a retry starts from the full set.
    /// </summary>
    [HideInInspector]
    public List<WObjectiveTrigger> remainingTriggers;
    [HideInInspector]
    public List<WGraffitiSpot> remainingSpots;
    [HideInInspector]
    public List<WSprayable> remainingSprayables;
    [HideInInspector]
    public List<Transform> remainingObjectives;

    /// <summary>
    /// Snapshot of every objective taken at init. ClearCheck needs it to be non-empty, so a stage
    /// with no objectives cannot clear by count.
    /// </summary>
    private Transform[] totalObjectives;
    /// <summary>
    /// Index into triggers of the one currently shown when displayOnlyNextTrigger is set.
    /// </summary>
    private int currentTrigger;

    public void Launch()
    {
        StartCoroutine(DoLaunch());
    }

    /// <summary>
    /// When displayOnlyNextTrigger is set, all triggers are hidden first and only triggers[0] is
    /// shown on enable. The disableDuring objects take the opposite state to enable. With
    /// dontEnableHidden, enabling still hides them but disabling leaves them alone, so Init never
    /// reveals them.
    /// </summary>
    private void EnableStuff(bool enable = true, bool dontEnableHidden = false)
    {
        foreach (WGraffitiSpot spot in spots)
        {
            spot.gameObject.SetActive(enable);
        }

        if (triggers.Count > 0)
        {
            if (properties.displayOnlyNextTrigger)
            {
                foreach (WObjectiveTrigger trigger in triggers)
                {
                    trigger.Enable(false);
                }
                if (enable)
                {
                    triggers[0].Enable(true);
                }
            }
            else
            {
                foreach (WObjectiveTrigger trigger in triggers)
                {
                    trigger.Enable(enable);
                }
            }
        }

        foreach (WRiderAI a in ai)
        {
            a.gameObject.SetActive(enable);
        }

        foreach (GameObject prop in props)
        {
            prop.SetActive(enable);
        }

        if (followTarget != null)
        {
            followTarget.SetActive(enable);
        }

        if (dontEnableHidden)
        {
            if (enable)
            {
                foreach (GameObject obj in disableDuring)
                {
                    obj.SetActive(false);
                }
            }
        }
        else
        {
            foreach (GameObject obj in disableDuring)
            {
                obj.SetActive(!enable);
            }
        }

        // The hit counters in the win and fail conditions follow the same state when they are set.
        if (winIf.aiHits != null)
        {
            winIf.aiHits.Enable(enable);
        }
        if (failIf.aiHits != null)
        {
            failIf.aiHits.Enable(enable);
        }
    }

    public IEnumerator DoLaunch()
    {
        if (dialogue || properties.canSwitchCharacter)
        {
            // Dialogue plays only on a fresh entry. Cancel clears currentSubMission but keeps
            // lastSubMission, so a relaunch after failing skips the dialogue.
            if (WQuatadexAdventure.adventure.lastSubMission != this && WQuatadexAdventure.adventure.currentSubMission != this)
            {
                yield return StartCoroutine(WQuatadexAdventure.adventure.PlayDialogueAndWait(dialogue));
            }

            // With character switching, SwitchCharacter sets startPoint as the menu's respawn
            // point. Otherwise the existing rider is moved there directly. With neither dialogue
            // nor switching, only StartCountdown moves the rider.
            if (properties.canSwitchCharacter)
            {
                yield return StartCoroutine(SwitchCharacter());
            }
            else
            {
                GoToStartPoint();
            }
        }

        // Later steps such as StartCountdown, Follow and combo checks read system.rider, so
        // nothing proceeds until one exists.
        yield return new WaitUntil(() => WQuatadexAdventure.adventure.system.rider != null);
        WQuatadexAdventure.adventure.currentSubMission = this;
        WQuatadexAdventure.adventure.lastSubMission = this;
        EnableStuff(true);
        InitObjectives();

        foreach (WRiderAI a in ai)
        {
            a.ResetPath();
        }

        WTranslations.TranslateField(WQuatadexAdventure.adventure.HUD.missionText, flavourText, true, -1);

        // The arrow points at the follow target first. Otherwise it points at the first remaining
        // objective, which is a trigger when there are any, because triggers are listed first.
        if (followTarget)
        {
            WQuatadexAdventure.adventure.HUD.EnableArrow(true);
            UpdateArrowTarget(followTarget.transform);
        }
        else if (remainingObjectives.Count > 0)
        {
            WQuatadexAdventure.adventure.HUD.EnableArrow(true);
            UpdateArrowTarget(remainingObjectives[0]);
        }
        else
        {
            WQuatadexAdventure.adventure.HUD.EnableArrow(false);
        }

        // When both a start countdown and a time limit are set, the limit only begins once the
        // start countdown ends. A start countdown on its own runs without holding up DoLaunch.
        if (properties.startCountdown > 0)
        {
            if (failIf.timeLimit > 0)
            {
                yield return StartCoroutine(StartCountdown());
                StartCoroutine(Countdown());
            }
            else
            {
                StartCoroutine(StartCountdown());
            }
        }
        else if (failIf.timeLimit > 0)
        {
            StartCoroutine(Countdown());
        }
    }

    public IEnumerator SwitchCharacter()
    {
        // Icon i is shown only when canUseCharacters[i] is true. The flag array's length decides
        // how many icons are touched, so it must not be longer than icons.
        for (int i = 0; i < properties.canUseCharacters.Length; i++)
        {
            WQuatadexAdventure.adventure.riderInterface.riderData.icons.icons[i].SetActive(properties.canUseCharacters[i]);
        }
        WQuatadexAdventure.adventure.OpenRiderMenu(null);
        WQuatadexAdventure.adventure.riderInterface.respawnPoint = startPoint;
        // Waits for the rider picked in the menu before calling EnableIcons.
        yield return new WaitUntil(() => WQuatadexAdventure.adventure.system.rider != null);
        WQuatadexAdventure.adventure.riderInterface.riderData.EnableIcons();
    }

    public void GoToStartPoint()
    {
        WQuatadexAdventure.adventure.system.rider.StartPoint(startPoint);
    }

    public virtual void Complete()
    {
        // Stopping coroutines first keeps a running Countdown from later calling Fail or Complete
        // on a finished stage.
        StopAllCoroutines();
        EnableStuff(false);

        foreach (GameObject obj in disableOnClear)
        {
            obj.SetActive(false);
        }

        WQuatadexAdventure.adventure.HUD.EnableArrow(false);
        WQuatadexAdventure.adventure.HUD.missionText.text = "";
        WQuatadexAdventure.adventure.HUD.UpdateMissionTime("");
        parentMission.SubMissionClear();
    }

    /// <summary>
    /// Returns the stage to its dormant state: objects off without revealing disableDuring objects,
    /// AI paths reset and objective lists rebuilt.
    /// </summary>
    public void Init()
    {
        EnableStuff(false, true);

        foreach (WRiderAI a in ai)
        {
            a.ResetPath();
        }

        InitObjectives();
    }

    public void InitObjectives()
    {
        remainingSpots = new List<WGraffitiSpot>(spots);
        remainingTriggers = new List<WObjectiveTrigger>(triggers);
        remainingSprayables = new List<WSprayable>(sprayables);

        // The objectives are ordered as triggers, then spots, then sprayables, and the arrow
        // targets index 0. For example, with 2 triggers and 1 spot, both triggers come before the
        // spot.
        remainingObjectives = new List<Transform>();
        foreach (WObjectiveTrigger t in triggers)
        {
            remainingObjectives.Add(t.transform);
        }
        foreach (WGraffitiSpot s in spots)
        {
            remainingObjectives.Add(s.transform);
        }
        foreach (WSprayable s in sprayables)
        {
            remainingObjectives.Add(s.transform);
        }

        totalObjectives = remainingObjectives.ToArray();

        // Reactivates trigger objects that a previous run with anyObjectiveWins switched off.
        foreach (WObjectiveTrigger trigger in remainingTriggers)
        {
            trigger.gameObject.SetActive(true);
        }

        currentTrigger = 0;
    }

    /// <summary>
    /// Counts down by fixedDeltaTime on each physics step, so a 30 s limit at 0.02 s steps takes
    /// 1500 steps. Stopping early on ClearCheck leads to Complete, and running out without clearing
    /// leads to Fail.
    /// </summary>
    public IEnumerator Countdown()
    {
        for (float time = failIf.timeLimit; time > 0; time -= Time.fixedDeltaTime)
        {
            WQuatadexAdventure.adventure.HUD.UpdateMissionTime(time.ToString("F2"));
            if (ClearCheck())
            {
                break;
            }
            yield return new WaitForFixedUpdate();
        }
        WQuatadexAdventure.adventure.HUD.UpdateMissionTime("");
        if (ClearCheck())
        {
            Complete();
        }
        else
        {
            Fail();
        }
    }

    /// <summary>
    /// Holds the rider at startPoint and pauses the AI paths for startCountdown seconds, then
    /// releases both. It never completes or fails the stage itself.
    /// </summary>
    public IEnumerator StartCountdown()
    {
        GoToStartPoint();
        WQuatadexAdventure.adventure.system.rider.ForceStop(true);

        foreach (WRiderAI a in ai)
        {
            a.ResetPath();
            a.PausePath(true);
        }
        for (float time = properties.startCountdown; time > 0; time -= Time.fixedDeltaTime)
        {
            WQuatadexAdventure.adventure.HUD.UpdateMissionTime(time.ToString("F2"));
            if (ClearCheck())
            {
                break;
            }
            yield return new WaitForFixedUpdate();
        }
        WQuatadexAdventure.adventure.HUD.UpdateMissionTime("");
        WQuatadexAdventure.adventure.system.rider.ForceStop(false);

        foreach (WRiderAI a in ai)
        {
            a.PausePath(false);
        }
    }

    public void Follow()
    {
        // The shown distance is the world distance divided by 4, so 40 units shows "10.00".
        float distance = (WQuatadexAdventure.adventure.system.rider.transform.position - followTarget.transform.position).magnitude / 4;

        WQuatadexAdventure.adventure.HUD.UpdateMissionTime(distance.ToString("F2"));

        // Component x is a minimum distance and y a maximum, and -1 turns off either bound.
        if (failIf.distanceFromFollowTarget.x != -1 && distance < failIf.distanceFromFollowTarget.x)
        {
            Fail();
        }
        if (failIf.distanceFromFollowTarget.y != -1 && distance > failIf.distanceFromFollowTarget.y)
        {
            Fail();
        }
    }

    /// <summary>
    /// Leaves the stage without clearing it. It undoes sprays on its spots and sprayables, hides
    /// its objects, turns scoring off, re-enables the parent mission if it is not cleared, and
    /// re-enables the switch points.
    /// </summary>
    public virtual void Cancel()
    {
        StopAllCoroutines();

        WQuatadexAdventure.adventure.currentMission = null;
        WQuatadexAdventure.adventure.currentSubMission = null;
        WQuatadexAdventure.adventure.HUD.missionTime.text = "";
        WQuatadexAdventure.adventure.HUD.missionText.text = "";
        WQuatadexAdventure.adventure.HUD.EnableArrow(false);

        foreach (WSprayable sprayable in sprayables)
        {
            sprayable.Undo();
        }
        foreach (WGraffitiSpot spot in spots)
        {
            spot.Undo();
        }
        
        EnableStuff(false);
        WQuatadexAdventure.adventure.system.EnableScore(false);

        if (!parentMission.cleared)
        {
            parentMission.Enable(true);
        }
        WQuatadexAdventure.adventure.EnableSwitchPoints(true);
    }

    public void Fail()
    {
        Cancel();
        WQuatadexAdventure.adventure.HUD.MissionFailed();
    }

    /// <summary>
    /// Every Clear overload ends here. With anyObjectiveWins the list is emptied, so one cleared
    /// objective satisfies ClearCheck when no thresholds are set. Otherwise the arrow moves on to
    /// the next remaining objective. Removing a transform that is not in the list changes nothing.
    /// </summary>
    public void Clear(Transform t)
    {
        remainingObjectives.Remove(t);
        if (properties.anyObjectiveWins)
        {
            remainingObjectives.Clear();
        }
        else if (remainingObjectives.Count > 0)
        {
            UpdateArrowTarget(remainingObjectives[0]);
        }

        if (ClearCheck())
        {
            Complete();
        }
    }

    public void Clear(WObjectiveTrigger trigger)
    {
        trigger.Enable(false);
        if (remainingTriggers.Contains(trigger))
        {
            remainingTriggers.Remove(trigger);
        }
        if (properties.anyObjectiveWins)
        {
            foreach (WObjectiveTrigger t in triggers)
            {
                t.gameObject.SetActive(false);
            }
            remainingTriggers.Clear();
        }
        else if (properties.displayOnlyNextTrigger)
        {
            // Assumes triggers are cleared in order, since each clear shows the next index.
            // Clearing the first of 3 shows triggers[1], and past the last index nothing more is
            // shown.
            currentTrigger++;
            if (currentTrigger < triggers.Count)
            {
                triggers[currentTrigger].Enable(true);
            }
        }
        Clear(trigger.transform);
    }

    /// <summary>
    /// With anyObjectiveWins the other remaining spots are hidden. The cleared spot was removed
    /// first, so it stays active.
    /// </summary>
    public void Clear(WGraffitiSpot spot)
    {
        if (remainingSpots.Contains(spot))
        {
            remainingSpots.Remove(spot);
        }
        if (properties.anyObjectiveWins)
        {
            foreach (WGraffitiSpot s in remainingSpots)
            {
                s.gameObject.SetActive(false);
            }
            remainingSpots.Clear();
        }
        Clear(spot.transform);
    }

    public void Clear(WSprayable sprayable)
    {
        if (remainingSprayables.Contains(sprayable))
        {
            remainingSprayables.Remove(sprayable);
        }
        if (properties.anyObjectiveWins)
        {
            foreach (WSprayable s in remainingSprayables)
            {
                s.gameObject.SetActive(false);
            }
            remainingSprayables.Clear();
        }
        Clear(sprayable.transform);
    }

    /// <summary>
    /// Only one win condition is checked, in this priority: comboThreshold, then scoreThreshold,
    /// then objectives. For example, with comboThreshold 500 set, clearing every objective still
    /// does not pass.
    /// </summary>
    public bool ClearCheck()
    {
        if (winIf.comboThreshold > 0)
        {
            return WQuatadexAdventure.adventure.system.rider.state.comboScore >= winIf.comboThreshold;
        }
        if (winIf.scoreThreshold > 0)
        {
            return WQuatadexAdventure.adventure.system.score >= winIf.scoreThreshold;
        }
        else
        {
            return totalObjectives.Length > 0 && remainingObjectives.Count == 0;
        }
    }

    /// <summary>
    /// When landing, a met win condition takes priority. Otherwise the stage fails only if
    /// failIf.landed is set.
    /// </summary>
    public void Land()
    {
        if (ClearCheck())
        {
            Complete();
        }
        else if (failIf.landed)
        {
            Fail();
        }
    }

    public void UpdateArrowTarget(Transform t)
    {
        WQuatadexAdventure.adventure.HUD.UpdateArrowTarget(t);
    }

    /// <summary>
    /// Runs Cancel and then Init, putting the stage back to how it was before launch.
    /// </summary>
    public virtual void Undo()
    {
        Cancel();
        Init();
    }
}
