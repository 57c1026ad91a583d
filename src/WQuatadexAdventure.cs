/*
 * Runs the adventure mode of a level. Init gathers missions and graffiti spots from the scene,
 * erases or restores saved progress, starts any launch-at-start missions and queues the mission
 * list once strings are loaded. At run time it routes mission launch, objective trigger, clear and
 * cancel events. Each clear or new tag adds clear points, then re-tests locked missions, refreshes
 * the counters and checks for full completion. Progress lives in PlayerPrefs under keys built from
 * the save file number and list indexes, so the missions and spots lists must be built in the same
 * order at save and load. Switch points and the rider menu swap the player character during play.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using TMPro;

public class WQuatadexAdventure : MonoBehaviour
{
    /// <summary>
    /// Set in Init, so it stays null until Init has run on this component.
    /// </summary>
    public static WQuatadexAdventure adventure;

    public WQuatadexSystem system;

    public WQuatadexAdventureHUD HUD;

    public WQuatadexMission currentMission;
    public WQuatadexMission lastMission;

    public WQuatadexSubMission currentSubMission;
    public WQuatadexSubMission lastSubMission;

    /// <summary>
    /// Rebuilt by MissionsInit: the level's missions sorted by name, with the boss appended last.
    /// Each mission's index here forms part of its save key.
    /// </summary>
    public List<WQuatadexMission> missions;
    /// <summary>
    /// Raised by LoadProgress for each saved clear and by DoMissionClear on a first clear; compared
    /// against missions.Count for the counter and the all-clear check.
    /// </summary>
    public int clearedMissions;
    [HideInInspector]
    public List<WQuatadexMission> missionsOrdered;
    public WQuatadexMission boss;

    public List<WGraffitiSpot> spots;
    /// <summary>
    /// Filled by Tag, which rejects duplicates, and by LoadProgress for spots whose saved pattern
    /// value is at least 1.
    /// </summary>
    public List<WGraffitiSpot> clearedSpots;

    public WQuatadexAdventureMissions missionInterface;
    public WQuatadexAdventureUI ui;
    public WQuatadexAdventureRiderInterface riderInterface;

    /// <summary>
    /// Save slot number used in every per-file key. When newGame is true, Init skips LoadProgress;
    /// SaveProgress sets it back to false.
    /// </summary>
    public static int gameFile;
    public static bool newGame;

    /// <summary>
    /// Set by UnlockMission and cleared by NewMissionsCheck, so several unlocks in one check raise
    /// a single HUD notice.
    /// </summary>
    private bool newMissions;
    /// <summary>
    /// True between OpenRiderMenu and DoSelectRider; NextSwitchPoint and PreviousSwitchPoint do
    /// nothing while it is false.
    /// </summary>
    private bool inRiderMenu;

    WQuatadexSceneLevel sceneLevel;

    /// <summary>
    /// Index into sceneLevel.switchPoints, wrapped into range by the next/previous methods.
    /// </summary>
    private int currentSwitchPoint;

    /// <summary>
    /// Order matters here. Both lists must exist before EraseProgress or LoadProgress, because
    /// their keys use list indexes. Erasing runs before loading, so with the debug erase flag set,
    /// the load reads missing keys, which PlayerPrefs returns as 0.
    /// </summary>
    public void Init()
    {
        adventure = this;
        sceneLevel = WQuatadexSceneLevel.level;

        MissionsInit();
        SpotsInit();
        riderInterface.GetRiderData();

        if (WGame.game.debug.eraseProgress)
        {
            EraseProgress(gameFile);
        }

        if (!newGame)
        {
            LoadProgress(gameFile);
        }

        if (WGame.game.debug.debugMode)
        {
            WGame.game.stuff.optionsMenu.menus.sound.MakeSongButtons();
        }

        RidersInit();

        // The list is built in a coroutine after loading, so the lock checks and labels already
        // see the restored clear points and cleared flags.
        StartCoroutine(QueueListMissions());

        List<WQuatadexMission> launchOnStart = new List<WQuatadexMission>();

        foreach (WQuatadexMission m in missions)
        {
            m.Init();
            if (m.launchAtStart)
            {
                launchOnStart.Add(m);
            }
        }

        if (boss != null) boss.Init();

        // Launching waits until every mission has run Init. Missions already cleared in the loaded
        // save are not relaunched.
        foreach (WQuatadexMission m in launchOnStart) if (!m.cleared) LaunchMission(m);
    }

    /// <summary>
    /// The HUD arrow is updated every frame. The missions interface is updated only while its menu
    /// is the current one.
    /// </summary>
    private void Update()
    {
        HUD.UpdateArrow();

        // if the missions interface is open
        if (WMenu.currentMenu == ui.missionsMenu)
        {
            // update it
            missionInterface.Update();
        }
    }

    /// <summary>
    /// Following runs in the physics step, and only while a submission has a follow target.
    /// </summary>
    private void FixedUpdate()
    {
        // while in a submission, if it follows something,
        if (currentSubMission != null && currentSubMission.followTarget != null)
        {
            // make it follow
            currentSubMission.Follow();
        }
    }

    /// <summary>
    /// Rebuilding the list re-runs every TranslateField call, so the labels pick up the new
    /// language.
    /// </summary>
    public void ChangeLanguage()
    {
        StartCoroutine(QueueListMissions());
    }

    /// <summary>
    /// WaitUntil polls once per frame until the strings report loaded. Then the list is built
    /// quietly, passing quiet through to each LockCheck.
    /// </summary>
    public IEnumerator QueueListMissions()
    {
        yield return new WaitUntil(() => WGame.game.stuff.AreStringsLoaded(true));
        ListMissions(missions, true);
    }

    /// <summary>
    /// Example: with 12 spots and 3 cleared, tagging a new spot shows "4/12" and adds 10 clear
    /// points. That can unlock priced missions in NewMissionsCheck. Tagging a spot already in
    /// clearedSpots changes nothing.
    /// </summary>
    public void Tag(WGraffitiSpot spot)
    {
        if (!clearedSpots.Contains(spot))
        {
            clearedSpots.Add(spot);
            HUD.spotCounter.text = clearedSpots.Count.ToString() + "/" + spots.Count.ToString();
            HUD.Action("Spot");

            // add 10 clear points for finishing a spot
            missionInterface.clearPoints += 10;
            NewMissionsCheck();
            UpdateClearCounters();
            // Passes true so that only the clear-point total is tested, since tagging a spot never
            // changes the cleared mission count.
            AllClearCheck(true);
        }
    }

    private void RidersInit()
    {
        // fetch all the data for available riders
        riderInterface.availableRiders = riderInterface.GetRiders();
    }

    public void EnableSwitchPoints(bool enable)
    {
        foreach (WQuatadexSwitchPoint switchPoint in sceneLevel.switchPoints)
        {
            switchPoint.gameObject.SetActive(enable);
        }
    }

    /// <summary>
    /// Runs first in Init, so later steps and the save keys see the final order.
    /// </summary>
    private void MissionsInit()
    {
        // draw all the mission data from the missions themselves
        missions = new List<WQuatadexMission>(WQuatadexSceneLevel.level.missions);
        // The boss is read apart from the other missions and appended after the sort, so it always
        // sits last and is never alphabetized with the rest.
        boss = WQuatadexSceneLevel.level.bossMission;

        // then alphabetize
        missions.Sort(ByName);
        // A level with no bossMission adds nothing here.
        if (boss != null) missions.Add(boss);

        // with debug unlocks on, make every mission available
        if (WGame.game.debug.debugMode && WGame.game.debug.unlockAllMissions)
        {
            // With both debug flags set, each mission costs 0 points and needs no prior missions,
            // so CheckMissionRequirements can unlock all of them.
            foreach (WQuatadexMission m in missions)
            {
                m.price = 0;
                m.require = new WQuatadexMission[0];
            }
        }

        system.HUD.elements.Enable(true, false, false, true, true);

        // load these here to avoid changing it in the editor every time we go into
        // the other scenes

        system.state.canScore = false;
    }

    /// <summary>
    /// The loop walks a copy because removing from a List while enumerating it would throw. Each
    /// spot's linkedTo entries are dropped from the list, so a linked group is counted once.
    /// </summary>
    private void SpotsInit()
    {
        // have to find all before sorting, because the find function
        // is the same every time
        spots = new List<WGraffitiSpot>(FindObjectsOfType<WGraffitiSpot>());

        // remove spots that should not be displayed
        foreach (WGraffitiSpot spot in new List<WGraffitiSpot>(spots))
        {
            // find all linked spots
            foreach (WGraffitiSpot linked in spot.linkedTo)
            {
                // if it's in the big list, remove it
                if (spots.Contains(linked)) spots.Remove(linked);
            }
        }

        // Sorting by object name gives each spot a fixed index for its save keys, whatever order
        // FindObjectsOfType returned.
        spots.Sort(ByName);
    }

    /// <summary>
    /// Comparison overloads for List.Sort. Both order by the GameObject name string.
    /// </summary>
    private int ByName(WGraffitiSpot s1, WGraffitiSpot s2)
    {
        return s1.name.CompareTo(s2.name);
    }

    private int ByName(WQuatadexMission m1, WQuatadexMission m2)
    {
        return m1.name.CompareTo(m2.name);
    }

    /// <summary>
    /// LockCheck runs first with the current clear points, so each mission's locked flag is fresh
    /// before its list item is built.
    /// </summary>
    public void ListMissions(List<WQuatadexMission> ms, bool quiet = false)
    {
        foreach (WQuatadexMission m in ms)
        {
            m.LockCheck(missionInterface.clearPoints, quiet);
        }

        // Sorting a copy leaves missions, and the save keys based on its indexes, untouched.
        missionsOrdered = new List<WQuatadexMission>(ms);
        missionsOrdered.Sort(missionInterface.ByPrice);

        // clean the list
        foreach (WQuatadexListMission item in missionInterface.listItems)
        {
            // Old rows are destroyed before new ones are instantiated, so a rebuild after a
            // language change does not duplicate rows.
            Destroy(item.gameObject);
        }

        missionInterface.listItems.Clear();

        List<Button> listItemButtons = new List<Button>();

        // generate the new list
        for (int i = 0; i < missionsOrdered.Count; i++)
        {
            listItemButtons.Add(
                MakeListItem(missionsOrdered[i], i)
            );
        }

        for (int i = 0; i < listItemButtons.Count; i++)
        {
            Button item = listItemButtons[i];

            // A freshly made Navigation has null selectOnUp and selectOnDown, so the else-branches
            // always link to the neighbouring item.
            Navigation customNav = new Navigation();
            customNav.mode = Navigation.Mode.Explicit;

            // Example with three items: item 0 goes up to the save button and down to item 1; item
            // 1 links to items 0 and 2; item 2 goes down to the save button. Left and right always
            // jump to the save button.
            if (i == 0)
            {
                customNav.selectOnUp = ui.saveButton;
            }
            else if (customNav.selectOnUp == null)
            {
                customNav.selectOnUp = listItemButtons[i - 1];
            }

            if (i == listItemButtons.Count - 1)
            {
                customNav.selectOnDown = ui.saveButton;
            }
            else if (customNav.selectOnDown == null)
            {
                customNav.selectOnDown = listItemButtons[i + 1];
            }

            customNav.selectOnLeft = ui.saveButton;
            customNav.selectOnRight = ui.saveButton;

            item.navigation = customNav;
        }

        UpdateClearCounters();
    }

    public void UpdateClearCounters()
    {
        missionInterface.spotCounter.text = clearedSpots.Count.ToString() + " / " + spots.Count.ToString();
        missionInterface.clearPointCounter.text = missionInterface.clearPoints.ToString() +
            " / " + missionInterface.GetTotalClearPoints(missions, spots, false).ToString();
        missionInterface.missionCounter.text = clearedMissions.ToString() + " / " + missions.Count.ToString();
    }

    /// <summary>
    /// Builds one row and returns its Button for ListMissions to wire up. The row shows one of
    /// three states: cleared, locked or unlocked.
    /// </summary>
    public Button MakeListItem(WQuatadexMission m, int i)
    {
        // make the item
        WQuatadexListMission item = Instantiate(missionInterface.listItemPrefab, missionInterface.missionListParent.transform);

        // The price label comes from the locked slot or the unlocked slot, depending on the
        // mission's current locked flag.
        TextMeshProUGUI priceText = item.score[m.locked ? WQuatadexListMission.m_locked : WQuatadexListMission.m_unlocked];

        item.button.onClick.AddListener(() => SelectMission(m));

        // A cleared mission shows its title and clear points. A blank score means the mission
        // gives no points.
        if (m.cleared)
        {
            WTranslations.TranslateField(item.text[WQuatadexListMission.m_cleared], m.title, true);
            if (m.clearPoints <= 0)
            {
                item.score[WQuatadexListMission.m_cleared].text = "";
            }
            else
            {
                item.score[WQuatadexListMission.m_cleared].text = m.clearPoints.ToString();
            }

            item.Clear(m);
        }
        else if (m.locked)
        {
            WTranslations.TranslateField(item.text[WQuatadexListMission.m_locked], missionInterface.lockedString, false);
            item.button.interactable = false;

            // When all required missions are cleared, the row shows the unlock price. Otherwise it
            // shows only the locked text. An empty require list shows the price directly.
            if (m.require.Length > 0)
            {
                bool everythingDone = true;
                foreach (WQuatadexMission required in m.require)
                {
                    if (!required.cleared)
                    {
                        everythingDone = false;
                    }
                }

                if (everythingDone)
                {
                    WTranslations.TranslateFieldWithValue(priceText, missionInterface.unlockAt, m.price.ToString(), false);
                }
                else
                {
                    WTranslations.TranslateField(priceText, missionInterface.lockedString, false);
                }
            }
            else
            {
                WTranslations.TranslateFieldWithValue(priceText, missionInterface.unlockAt, m.price.ToString(), false);
            }
        }
        else
        {
            // An unlocked, uncleared mission is also enabled in the world while the list is built.
            item.Unlock(m);
            m.Enable(true);
            if (m.clearPoints <= 0)
            {
                priceText.text = "";
            }
            else
            {
                priceText.text = m.clearPoints.ToString();
            }
        }

        EventTrigger.Entry selectTrigger = new EventTrigger.Entry();
        selectTrigger.eventID = EventTriggerType.Select;
        // The index is looked up when the row is selected, so it matches the missionsOrdered of
        // the latest build.
        selectTrigger.callback.AddListener((BaseEventData eventdata) =>
        {
            missionInterface.OnSelectInList(missionsOrdered.IndexOf(m), missionsOrdered.Count);
		});

        EventTrigger.Entry cancelTrigger = new EventTrigger.Entry();
        cancelTrigger.eventID = EventTriggerType.Cancel;
        // Pressing cancel on any row sends the missions_back call through the system.
        cancelTrigger.callback.AddListener((BaseEventData eventdata) => {
            system.Call("missions_back");
        });

        // The list item prefab must carry an EventTrigger component, or these lines fail.
        item.GetComponent<EventTrigger>().triggers.Add(selectTrigger);
        item.GetComponent<EventTrigger>().triggers.Add(cancelTrigger);

        missionInterface.listItems.Add(item);

        // If the first row is locked, firstSelected keeps its earlier value.
        if (i == 0 && !m.locked)
        {
            ui.missionsMenu.firstSelected = item.gameObject;
        }

        // Kept so that TryUnlockMission and UnlockMission can update this row later without
        // rebuilding the list.
        m.listEntry = item;

        return item.button;
    }


    /// <summary>
    /// Does not launch the mission. It cancels the running one only when both a mission and a
    /// submission are active, resets and enables the chosen mission, points the HUD arrow at it,
    /// then closes the menu and unpauses.
    /// </summary>
    public void SelectMission(WQuatadexMission mission)
    {
        if (currentMission != null && currentSubMission != null)
        {
            currentMission.Cancel();
        }

        mission.Undo();
        mission.Enable(true);
        HUD.EnableArrow(true);
        HUD.UpdateArrowTarget(mission.transform);

        HUD.UpdateArrow();

        system.Call("sound1");
        // close the list
        ui.missionsMenu.Close();
        // unpause
        system.Pause(false);
    }

    /// <summary>
    /// A preview shows only for a previewable mission with exactly one part, and only while no
    /// mission is running. It toggles that part's triggers and its flavour text together.
    /// </summary>
    public void DisplayMission(WQuatadexMission mission, bool display)
    {
        if (mission.previewable && currentMission == null && mission.parts.Length == 1)
        {
            foreach (WObjectiveTrigger trigger in mission.parts[0].triggers)
            {
                trigger.Enable(display);
            }

            if (display)
            {
                WTranslations.TranslateField(HUD.missionText, mission.parts[0].flavourText, true);
            }
            else
            {
                HUD.missionText.text = "";
            }
        }
    }

    public void LaunchMission(WQuatadexMission mission)
    {
        // Unity's object bool conversion treats a destroyed mission the same as null.
        if (currentMission)
        { // if a mission is already playing,
            currentMission.Cancel(); // cancel it.
        }

        DoLaunchMission(mission);
    }

    public void LaunchSubMission(WQuatadexSubMission mission)
    {
        if (currentSubMission)
        { // if a submission is already playing,
            currentSubMission.Cancel();
        }

        mission.Launch();
    }

    /// <summary>
    /// Clears the rider's interactables and hides switch points for the length of the mission. Any
    /// mission still held as current is undone before the new one launches.
    /// </summary>
    public void DoLaunchMission(WQuatadexMission mission)
    {
        if (mission != null)
        {
            system.rider.ClearInteractables();
            EnableSwitchPoints(false);

            if (currentMission != null)
            {
                currentMission.Undo();
            }

            mission.Launch();

            HUD.MissionStart();
        }

        // Scoring is enabled even when mission is null.
        system.EnableScore(true);
    }

    /// <summary>
    /// The HUD text is cleared at once. The clear bookkeeping waits until any end dialogue has
    /// finished.
    /// </summary>
    public void MissionClear(WQuatadexMission mission)
    {
        HUD.missionText.text = "";
        HUD.missionTime.text = "";

        HUD.MissionClear();

        // if this mission has a coda
        if (mission.endDialogue)
        {
            // wait until the dialogue is over
            StartCoroutine(MissionClear(mission, mission.endDialogue));
        }
        else
        {
            DoMissionClear(mission);
        }
    }

    /// <summary>
    /// Opens the dialogue window and yields on the nested sequence coroutine. DoMissionClear runs
    /// only after the sequence completes.
    /// </summary>
    public IEnumerator MissionClear(WQuatadexMission mission, WDialogueSequence dialogue)
    {
        // play the mission's end dialogue
        ui.dialogueWindow.Open();
        yield return StartCoroutine(ui.dialogueWindow.PlaySequence(mission.endDialogue));

        DoMissionClear(mission);
    }

    /// <summary>
    /// onClear is called exactly once per clear. On a first clear it runs before the unlock checks;
    /// on a repeat clear it runs after switch points return. The call reads the string with
    /// Contains, so onClear must not be null.
    /// </summary>
    public void DoMissionClear(WQuatadexMission mission)
    {
        bool newlyCleared = false;
        // first, clear the level
        currentMission = null;
        currentSubMission = null;

        if (!mission.cleared)
        {
            mission.cleared = true;
            // Example: a mission worth 50 with 120 points held brings the total to 170.
            // NewMissionsCheck may then unlock missions priced at 170 or less whose requirements
            // are cleared.
            missionInterface.clearPoints += mission.clearPoints;
            clearedMissions++;
            Call(mission.onClear);
            newlyCleared = true;

            NewMissionsCheck();
            UpdateClearCounters();
            AllClearCheck(false);
        }

        system.EnableScore(false);

        // toggle switch points
        EnableSwitchPoints(true);

        // A repeat clear adds no points and runs no unlock checks.
        if (!newlyCleared)
        {
            Call(mission.onClear);
        }
    }

    public void MissionCancel()
    {
        // toggle switch points
        EnableSwitchPoints(true);
    }

    /// <summary>
    /// Walks every mission, boss included, then shows at most one new-missions notice.
    /// </summary>
    private void NewMissionsCheck()
    {
        foreach (WQuatadexMission mission in missions)
        {
            CheckMissionRequirements(mission);
        }

        if (newMissions)
        {
            NewMissions();
            newMissions = false;
        }
    }

    public void NewMissions()
    {
        HUD.NewMissions();
    }

    /// <summary>
    /// Only missions that are locked and not yet cleared are tested. An empty require list counts
    /// as all done, so only the price decides.
    /// </summary>
    private void CheckMissionRequirements(WQuatadexMission mission)
    {
        if (mission.locked && !mission.cleared)
        {
            bool everythingDone = true;

            foreach (WQuatadexMission req in mission.require)
            {
                if (!req.cleared)
                {
                    everythingDone = false;
                }
            }

            if (everythingDone)
            {
                TryUnlockMission(mission);
            }
        }
    }

    /// <summary>
    /// Example: a price of 200 with 150 points held leaves the mission locked and rewrites its row
    /// label to the unlock-at text with 200. listEntry must already be set by MakeListItem.
    /// </summary>
    private void TryUnlockMission(WQuatadexMission mission)
    {
        if (missionInterface.clearPoints >= mission.price)
        {
            UnlockMission(mission);
        }
        else
        {
            // update the lock to show how much it costs
            WTranslations.TranslateFieldWithValue(mission.listEntry.score[WQuatadexListMission.m_locked], missionInterface.unlockAt, mission.price.ToString(), false);
        }
    }

    /// <summary>
    /// Turns the row to its unlocked look and blanks its score when the mission gives no points. It
    /// also enables the mission and raises the newMissions flag.
    /// </summary>
    private void UnlockMission(WQuatadexMission mission)
    {
        mission.listEntry.Unlock(mission);

        if  (mission.clearPoints <= 0)
        {
            mission.listEntry.score[WQuatadexListMission.m_unlocked].text = "";
        }

        mission.Enable(true);
        mission.locked = false;
        newMissions = true;
    }

    /// <summary>
    /// The game pauses first. The active submission is retried, or the last one when none is
    /// active, and lastMission is then relaunched from the submission's start point. With neither
    /// submission set, the game stays paused.
    /// </summary>
    public void RetryMission()
    {
        system.Pause(true);

        WQuatadexSubMission retry = currentSubMission;

        if (currentSubMission == null)
        {
            retry = lastSubMission;
        }

        if (retry != null)
        {
            retry.Undo();
            retry.GoToStartPoint();
            system.rider.SilentGroundCheck();
            LaunchMission(lastMission);
        }
    }

    /// <summary>
    /// Triggers hit by AI are compared only with the submission's aiHits targets, and the win test
    /// runs before the fail test. Player triggers go to the submission's Clear and then fire the
    /// trigger itself.
    /// </summary>
    public void Trigger(WObjectiveTrigger trig, bool ai = false)
    {
        if (currentSubMission != null)
        {
            if (ai)
            {
                if (currentSubMission.winIf.aiHits != null && trig == currentSubMission.winIf.aiHits)
                {
                    currentSubMission.Complete();
                    return;
                }

                if (currentSubMission.failIf.aiHits != null && trig == currentSubMission.failIf.aiHits)
                {
                    currentSubMission.Fail();
                    return;
                }
            }
            else {
                // When the fail rules include landing, a player trigger that arrives while the
                // rider is in the Landing state is ignored.
                if (currentSubMission.failIf.landed && system.rider.state.state == WRider.State.Landing) return;
                currentSubMission.Clear(trig);
                trig.Trigger();
            }
        }
    }

    /// <summary>
    /// Runs string commands. Any string containing r_ or ul_ splits on underscores; for example,
    /// r_3 changes to rider 3, ul_2 unlocks rider 2, and r_next, r_prev or r_select drive the rider
    /// menu. The match uses Contains, so any call with those letters anywhere enters this branch.
    /// Such a string holds an underscore, so splits[1] always exists.
    /// </summary>
    public void Call(string call)
    {
        if (call.Contains("r_") || call.Contains("ul_"))
        {
            // The part before the first underscore picks the action. The second part, when it
            // parses as an integer, is the rider index.
            string[] splits = call.Split('_');
            int i = 0;

            // if it's affecting a specific rider
            if (Int32.TryParse(splits[1], out i))
            {
                switch (splits[0])
                {
                    case "r":
                        // change it,
                        riderInterface.ChangeRider(i);
                        return;
                    case "ul":
                        UnlockRider(i);
                        return;
                }
            }
            // if it's a menu function
            else
            {
                switch (splits[1])
                {
                    case "next":
                        riderInterface.ChangeRider(false);
                        return;
                    case "prev":
                        riderInterface.ChangeRider(true);
                        return;
                    case "select":
                        SelectRider(riderInterface.selectedRider, 0);
                        return;
                }
            }
        }
        else
        {
            switch (call)
            {
                case "bgm_fade":
                    StartCoroutine(WGame.game.sound.music.FadeOut(3));
                    return;
            }
        }

        // Commands matched by neither branch above reach this final switch, which handles ending.
        switch (call)
        {
            case "ending":
                GoToEnding();
                return;
        }
    }

    /// <summary>
    /// Saves first, so progress is kept before the scene changes. It then blocks pausing and makes
    /// the rider invulnerable for the fade.
    /// </summary>
    public void GoToEnding()
    {
        SaveProgress(gameFile);

        system.state.canPause = false;
        system.rider.state.invulnerable = true;

		StartCoroutine(EndingFade());
    }

    /// <summary>
    /// The music fade runs on its own while the screen fade is yielded on. The ending scene loads
    /// only after the screen fade has finished.
    /// </summary>
    private IEnumerator EndingFade()
    {
        StartCoroutine(WGame.game.sound.music.FadeOut(3));
        yield return WGame.game.stuff.StartCoroutine(WGame.game.stuff.fader.DoFade(3, false));
        WGame.game.LoadScene(WGame.game.scenes.ending);
    }

    public void LockRiders()
    {
    }

    /// <summary>
    /// r indexes riderData.riders directly. quiet suppresses the HUD notice, and nothing is saved
    /// here.
    /// </summary>
    public void UnlockRider(int r, bool quiet = false)
    {
        WQuatadexRiderDataRider rid = riderInterface.riderData.riders[r];
        rid.unlocked = true;

        if (!quiet)
        {
            HUD.UnlockRider(rid);
        }

        RidersInit();
    }

    /// <summary>
    /// Unlike UnlockRider, this saves at once, so the unlocks survive without a later save.
    /// </summary>
    public void UnlockAllRiders()
    {
        foreach (WQuatadexRiderDataRider rid in riderInterface.riderData.riders)
        {
            rid.unlocked = true;
        }

        RidersInit();

        SaveProgress(gameFile);
    }

    public void PlayDialogue(WDialogueSequence dialogue)
    {
        ui.dialogueWindow.Play(dialogue);
    }

    /// <summary>
    /// Callers must yield on this coroutine to wait for the sequence to end. It hides the HUD arrow
    /// and does not turn it back on.
    /// </summary>
    public IEnumerator PlayDialogueAndWait(WDialogueSequence dialogue)
    {
        HUD.EnableArrow(false);
        // open the dialogue box
        ui.dialogueWindow.Open();

        // wait until done
        yield return StartCoroutine(ui.dialogueWindow.PlaySequence(dialogue));
    }

    /// <summary>
    /// Mutes sound effects, removes the rider and disables the rider camera, so the menu shows the
    /// switch point's camera view. With a null switchPoint, the respawn point and
    /// currentSwitchPoint keep their earlier values.
    /// </summary>
    public void OpenRiderMenu(WQuatadexSwitchPoint switchPoint)
    {
        WGame.game.sound.MuteSFX(true, .25f);
        riderInterface.availableRiders = riderInterface.GetRiders();
        riderInterface.riderMenu.Open(false);
        HUD.PlaySound(WQuatadexAdventureHUD.s_missionStart);

        system.rider.Remove();
        system.cameras.riderCam.enabled = false;

        // The respawn point and camera set here are what DoSelectRider uses to place the new
        // rider.
        if (switchPoint != null)
        {
            // set the respawn point to be the pad in front of it
            riderInterface.respawnPoint = switchPoint.exitPoint;
            
            // move the camera to the cam point
            CamOrbit.Teleport(
                system.cameras.riderCam,
                switchPoint.camPoint.position,
                switchPoint.camPoint.rotation
            );

            currentSwitchPoint = switchPoint.pointNum;
        }

        inRiderMenu = true;

        WGame.game.stuff.SwitchToUI(true);
    }

    /// <summary>
    /// Only cycles while the rider menu is open.
    /// </summary>
    public void NextSwitchPoint()
    {
        if (inRiderMenu)
        {
            currentSwitchPoint++;
            // Mathf.Repeat wraps the index. With 4 switch points, stepping up from 3 gives 4 and
            // becomes 0; stepping down from 0 in PreviousSwitchPoint gives -1 and becomes 3.
            currentSwitchPoint = (int) Mathf.Repeat(currentSwitchPoint, sceneLevel.switchPoints.Length);
            ChangeSwitchPoint(currentSwitchPoint);
        }
    }

    public void PreviousSwitchPoint()
    {
        if (inRiderMenu)
        {
            currentSwitchPoint--;
            currentSwitchPoint = (int) Mathf.Repeat(currentSwitchPoint, sceneLevel.switchPoints.Length);
            ChangeSwitchPoint(currentSwitchPoint);
        }
    }

    /// <summary>
    /// which must be a valid index into sceneLevel.switchPoints. It moves the respawn point and
    /// camera but leaves currentSwitchPoint unchanged.
    /// </summary>
    public void ChangeSwitchPoint(int which)
    {
        WQuatadexSwitchPoint switchPoint = sceneLevel.switchPoints[which];

        if (switchPoint != null)
        {
            // set the respawn point to be the pad in front of it
            riderInterface.respawnPoint = switchPoint.exitPoint;
            
            // move the camera to the cam point
            CamOrbit.Teleport(
                system.cameras.riderCam,
                switchPoint.camPoint.position,
                switchPoint.camPoint.rotation
            );
        }
    }

    
    /// <summary>
    /// Stops a rider load already in progress, so two loads never race. The new coroutine handle is
    /// stored so a later selection can stop it.
    /// </summary>
    public void SelectRider(int r, int player)
    {
        // if already making a switch
        if (riderInterface.loadingRider != null)
        {
            // cancel it
            StopCoroutine(riderInterface.loadingRider);
        }

        // then just begin the routine
        riderInterface.loadingRider = StartCoroutine(DoSelectRider(r, player));
    }

    /// <summary>
    /// The hider animation covers the swap. The new character is instantiated only after the
    /// character load is done and the first hider animation has played through, then the second
    /// animation reveals it. The player argument is not read.
    /// </summary>
    public IEnumerator DoSelectRider(int r, int player)
    {
        inRiderMenu = false;
        riderInterface.riderMenu.Close();

        WGame.game.stuff.SwitchToUI(false);

        WQuatadexRiderDataRider rider = riderInterface.riderData.riders[r];
        riderInterface.hiderSymbol.sprite = rider.symbol;
        // Takes the rider's RGB but keeps the symbol's current alpha, so the hider animation still
        // controls fading.
        riderInterface.hiderSymbol.color = new Color(rider.colour.r, rider.colour.g, rider.colour.b, riderInterface.hiderSymbol.color.a);
        riderInterface.hider.Play("mp_select_done1", 0);

        WGame.game.stuff.LoadCharacter(rider);

        yield return new WaitUntil(() => WGame.game.stuff.charLoadSP.isDone);

        yield return new WaitUntil(() => riderInterface.hider.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1);

        system.rider = Instantiate(WGame.game.spCharacter);
        system.PlayerReinit(riderInterface.respawnPoint);
        system.cameras.riderCam.enabled = true;
        riderInterface.hider.Play("mp_select_done2", 0);

        WGame.game.sound.MuteSFX(false, .25f);
    }

    /// <summary>
    /// Erases the file's keys first, then writes only true flags as 1. Anything not written reads
    /// back as 0 on load.
    /// </summary>
    public void SaveProgress(int file)
    {
        // tell the adventure it's not a new game
        newGame = false;

        // erase the old progress
        EraseProgress(file);

        // store the clear points
        PlayerPrefs.SetInt(S_ClearPoints(file), missionInterface.clearPoints);

        // store all the cleared missions
        foreach (WQuatadexMission m in missions)
        {
            if (m.cleared)
            {
                PlayerPrefs.SetInt(S_ClearedMissions(file, m), 1);
            }
        }

        // store the boss mission
        if (boss != null && boss.cleared)
        {
            PlayerPrefs.SetInt(S_Boss(file), 1);
        }

        // store all the cleared spots & corresponding artist
        foreach (WGraffitiSpot s in clearedSpots)
        {
            // store the amount of damage THIS graffiti spot has taken
            PlayerPrefs.SetFloat(S_ClearedSpots(file, s), s.pattern.value);
            // store the artist THIS graffiti spot belongs to
            PlayerPrefs.SetInt(S_TaggedBy(file, s), s.taggedBy);
        }

        // store all the unlocked riders
        for (int i = 1; i < riderInterface.riderData.riders.Count; i++)
        {
            // Rider 0 is skipped by the loop. Each unlocked rider is written both to this file and
            // to a game-wide key that EraseProgress never deletes.
            if (riderInterface.riderData.riders[i].unlocked)
            {
                PlayerPrefs.SetInt(S_RiderFile(file, i), 1);
            }

            // if this rider has been unlocked, store it across all games
            if (riderInterface.riderData.riders[i].unlocked)
            {
                PlayerPrefs.SetInt(S_RiderGame(i), 1);
            }
        }

        // store that there is data for this game file
        PlayerPrefs.SetInt(S_GameFile(file), 1);

        // Stores the artist number of the rider currently in play.
        PlayerPrefs.SetInt(S_CurrentRider(file), system.rider.handling.tagging.artistNum);

        for (int i = 0; i < WGame.game.sound.music.playlist.playlist.Count; i++)
        {
            if (WGame.game.sound.music.playlist.playlist[i].unlocked)
            {
                PlayerPrefs.SetInt(S_SongFile(file, i), 1);

                PlayerPrefs.SetInt(S_SongGame(i), 1);
            }
        }
    }

    /// <summary>
    /// Missing keys read as 0, so a never-saved file loads with no points and nothing cleared.
    /// clearedMissions is added to, not reset, so it starts from its current value.
    /// </summary>
    public void LoadProgress(int file)
    {
        // load the clear points
        missionInterface.clearPoints = PlayerPrefs.GetInt(S_ClearPoints(file));

        // load all the cleared missions
        foreach (WQuatadexMission m in missions)
        {
            m.cleared = PlayerPrefs.GetInt(S_ClearedMissions(file, m)) == 1;
            if (m.cleared) clearedMissions++;
        }

        // load the boss mission
        if (boss != null)
        {
            boss.cleared = PlayerPrefs.GetInt(S_Boss(file)) == 1;
            if (boss.cleared)
            {
                boss.Enable(false);
            }
        }


        // load all the cleared spots & corresponding artist
        foreach (WGraffitiSpot s in spots)
        {
            float damage = PlayerPrefs.GetFloat(S_ClearedSpots(file, s));
            int artist = PlayerPrefs.GetInt(S_TaggedBy(file, s));

            // Runs for every spot. A spot with no saved artist reads 0 and takes rider 0's
            // graffiti stages.
            s.stages = riderInterface.riderData.riders[artist].graffitiStages;
            s.taggedBy = artist;

            // Example: a saved value of 1.5 redraws the spot, hides its marker and counts it as
            // cleared, but does not mark it done; that needs 3 or more.
            if (damage > 0)
            {
                s.pattern.value = damage;
                s.VisualUpdate();
                if (s.pattern.value >= 1)
                {
                    s.Marker(false);
                    clearedSpots.Add(s);
                }
                if (s.pattern.value >= 3)
                {
                    s.Done();
                }
            }
        }

        // load all the unlocked riders
        for (int i = 1; i < riderInterface.riderData.riders.Count; i++)
        {
            // if they are not unlocked by default, load their unlock status from the file
            if (riderInterface.riderData.riders[i].locked)
            {
                // Only riders that are locked by default take their state from the file. Riders
                // open by default keep their unlocked flag.
                riderInterface.riderData.riders[i].unlocked = PlayerPrefs.GetInt(S_RiderFile(file, i)) == 1;
            }
        }

        var songs = WGame.game.sound.music.playlist.playlist;

        for (int i = 0; i < songs.Count; i++)
        {
            if (songs[i].locked)
            {
                songs[i].unlocked = PlayerPrefs.GetInt(S_SongFile(file, i)) == 1;
                // songButtons must already hold an entry for each locked song's playlist index.
                WGame.game.stuff.optionsMenu.menus.sound.songButtons[i].interactable = songs[i].unlocked;
            }
        }

        sceneLevel.SongCheck();
    }

    /// <summary>
    /// Deletes only this file's keys. The game-wide rider and song unlock keys and the hasData key
    /// are left in place.
    /// </summary>
    public void EraseProgress(int file)
    {
        PlayerPrefs.DeleteKey(S_CurrentRider(file));

        // erase all clear points
        PlayerPrefs.DeleteKey(S_ClearPoints(file));

        // erase all cleared missions
        foreach (WQuatadexMission m in missions)
        {
            PlayerPrefs.DeleteKey(S_ClearedMissions(file, m));
        }

        // erase boss clear
        PlayerPrefs.DeleteKey(S_Boss(file));

        // erase all cleared spots
        foreach (WGraffitiSpot s in spots)
        {
            PlayerPrefs.DeleteKey(S_ClearedSpots(file, s));
            PlayerPrefs.DeleteKey(S_TaggedBy(file, s));
        }

        // erase all rider unlocks
        for (int i = 1; i < riderInterface.riderData.riders.Count; i++)
        {
            PlayerPrefs.DeleteKey(S_RiderFile(file, i));
        }

        // erase song unlocks
        for (int i = 0; i < WGame.game.sound.music.playlist.playlist.Count; i++)
        {
            PlayerPrefs.DeleteKey(S_SongFile(file, i));
        }
    }

    /// <summary>
    /// The clear-point total is tested every time. The all-missions test is skipped when justPoints
    /// is true.
    /// </summary>
    private void AllClearCheck(bool justPoints = false)
    {
        if (missionInterface.ClearPointCheck(missions, spots))
        {
            AllPointsClear();
        }

        if (!justPoints && missionInterface.AllClearCheck(clearedMissions, missions))
        {
            AllMissionsClear();
        }
    }

    /// <summary>
    /// Reaching every clear point unlocks every rider and saves at once through UnlockAllRiders.
    /// </summary>
    private void AllPointsClear()
    {
        HUD.Action("All Points");
        HUD.PlaySound(WQuatadexAdventureHUD.s_allClear);

        UnlockAllRiders();
    }

    private void AllMissionsClear()
    {
        HUD.Action("All Clear");
        HUD.PlaySound(WQuatadexAdventureHUD.s_allClear);
    }

    public void NewSong()
    {
        HUD.Action("New Song");
        HUD.PlaySound(WQuatadexAdventureHUD.s_newMissions);
    }

    /// <summary>
    /// Example: file 2 gives ADV_GF2_CP.
    /// </summary>
    public string S_ClearPoints(int file)
    {
        return "ADV_GF" + file.ToString() + "_CP";
    }

    /// <summary>
    /// Example: file 1 and the fifth mission in missions give ADV_GF1_M4_cleared. A mission missing
    /// from the list gets index -1.
    /// </summary>
    public string S_ClearedMissions(int file, WQuatadexMission m)
    {
        return "ADV_GF" + file.ToString() + "_M" + missions.IndexOf(m) + "_cleared";
    }

    /// <summary>
    /// The key depends on the spot's index in the sorted spots list. S_TaggedBy appends _taggedBy
    /// to the same stem.
    /// </summary>
    public string S_ClearedSpots(int file, WGraffitiSpot s)
    {
        return "ADV_GF" + file.ToString() + "_S" + spots.IndexOf(s);
    }

    public string S_TaggedBy(int file, WGraffitiSpot s)
    {
        return "ADV_GF" + file.ToString() + "_S" + spots.IndexOf(s) + "_taggedBy";
    }

    public static string S_Boss(int file)
    {
        return "ADV_GF" + file.ToString() + "_bossCleared";
    }

    public static string S_CurrentRider(int file)
    {
        return "ADV_GF" + file.ToString() + "_rider";
    }

    public static string S_RiderFile(int file, int rider)
    {
        return "ADV_GF" + file.ToString() + "_r" + rider + "_ul";
    }

    /// <summary>
    /// Has no file number, so the key is shared across all save files. S_SongGame follows the same
    /// pattern for songs.
    /// </summary>
    public static string S_RiderGame(int rider)
    {
        return "ADV_r" + rider + "_ul";
    }

    public static string S_GameFile(int file)
    {
        return "ADV_GF" + file.ToString() + "_hasData";
    }

    public static string S_SongFile(int file, int song)
    {
        return "ADV_GF" + file.ToString() + "_s" + song + "_ul";
    }

    public static string S_SongGame(int song)
    {
        return "ADV_s" + song + "_ul";
    }

    /// <summary>
    /// Passes the scrollbar's value to the missions interface.
    /// </summary>
    public void OnScrollInList(Scrollbar bar)
    {
        missionInterface.Scroll(bar.value);
    }
}
