/*
 * Drives the adventure through the same input a player uses: it boots to the main menu, presses
 * its first button, picks a save slot's button, then clicks through any dialogue until the rider
 * stands in the level. Static helpers read the shared game singletons (WGame.game,
 * WQuatadexAdventure.adventure), act, and then step the host by frames or seconds so triggers and
 * menus settle before a test asserts. Tests chain them in order: Files boots, Slot finds a button,
 * Play enters the level, and Reach, Interact, Tag and Pause act inside it. Several tests seed
 * PlayerPrefs after TestGame.Fresh and pass true for keepPrefs, then check that the menu reflects
 * those keys. Every test ends by asserting UnityHost.Errors is empty.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The adventure (issue #9), reached as the player reaches it: the main menu's "Adventure", then a
/// save file's "New Game" or "Load". The level's missions, spots, switch points and song pickup are
/// example/Adventure.cs's.
/// </summary>
public class AdventureTests
{
    static WQuatadexSystem System => WGame.game.stuff.system;
    static WQuatadexAdventure Adv => WQuatadexAdventure.adventure;
    /// <summary>
    /// Linq's First throws when no mission has the name, so a renamed mission fails the test at the
    /// lookup rather than at a later assertion.
    /// </summary>
    static WQuatadexMission Mission(string name) => Adv.missions.First(m => m.name == name);
    static WGraffitiSpot Spot(string name) => Adv.spots.First(s => s.name == name);
    static List<WQuatadexRiderDataRider> Riders => WGame.game.stuff.riderData.riders;
    static List<WSong> Songs => WGame.game.sound.music.playlist.playlist;
    /// <summary>
    /// The adventure singleton must exist before TestGame.InLevel counts, so the main menu alone
    /// never passes as being in the level.
    /// </summary>
    static bool InLevel() => Adv != null && TestGame.InLevel();

    /// <summary>Boots to the main menu (see TestGame.Boot) and presses "Adventure" (mode_adventure): the save files.</summary>
    static WQuatadexMainMenu Files(bool keepPrefs = false, System.Action built = null)
    {
        WQuatadexMainMenu menu = TestGame.Boot(keepPrefs, built);
        // The first entry of the current menu, built through Build, is the button pressed; the two
        // frames that follow let the save-file menu open before the caller reads it.
        TestGame.Press(Build.First(WMenu.currentMenu));
        UnityHost.RunFrames(2);
        return menu;
    }

    /// <summary>The button of the slot the player sees as "File (n)".</summary>
    static Button Slot(WQuatadexMainMenu menu, int n, string button) =>
        TestGame.ButtonNamed(menu.menus.adventure.GetComponentsInChildren<Transform>(true).First(t => t.name == "File " + n), button);

    /// <summary>Presses a file's button, then the intro's next button whenever it shows, until the rider stands in the level.</summary>
    static void Play(Button fileButton)
    {
        TestGame.Press(fileButton);
        // Each poll presses the dialogue's next button only while it is active in the hierarchy,
        // so an intro of any length is clicked through; the wait fails after 60 seconds.
        TestGame.RunUntil(() =>
        {
            WDialogueWindow w = Object.FindObjectOfType<WDialogueWindow>();
            if (w != null && w.nextButton.gameObject.activeInHierarchy) TestGame.Press(w.nextButton);
            return InLevel();
        }, 60f, "the level never started");
        // Half a second more lets the rider settle once InLevel first turns true.
        UnityHost.RunSeconds(0.5f);
    }

    /// <summary>"New Game" on the first file: the adventure from its defaults.</summary>
    static void Start() => Play(Slot(Files(), 1, "New Game"));

    /// <summary>Puts the rider on the ground at the thing, inside its trigger.</summary>
    static void Reach(Component thing)
    {
        TestGame.StandAt(System.rider, thing);
        // The 0.3 seconds give the trigger's enter callbacks time to run before the caller
        // asserts.
        UnityHost.RunSeconds(0.3f);
    }

    static void Interact(Component thing)
    {
        Reach(thing);
        // The tag action is the same input whether the target is a spot, a switch point or a
        // mission.
        UnityHost.Tap("Rider/Tag");
        UnityHost.RunSeconds(0.3f);
    }

    /// <summary>Tags the spot on its rhythm bar: left alone, the cursor stops at a press zone; the spray held in the zones takes it to each level.</summary>
    static void Tag(WGraffitiSpot spot, params float[] levels)
    {
        // After damage, as in the hazard run, the rider can stay unable to interact or stay
        // invulnerable for a while; tagging before then would not start the bar. The wait fails
        // after 6 seconds.
        TestGame.RunUntil(() => System.rider.state.canInteract && !System.rider.state.invulnerable, 6f, "the rider never got back up");
        Interact(spot.interactable);
        // Two idle seconds must leave the pattern value unchanged, which shows the cursor parks at
        // a press zone instead of scoring by itself.
        float before = spot.pattern.value;
        UnityHost.RunSeconds(2f);
        Assert.Equal(before, spot.pattern.value);
        // Each level gets its own 4-second spray run that stops once the value reaches it; for
        // levels 1 and 2 the bar is sprayed to 1, then on to 2.
        foreach (float v in levels) GraffitiTests.Play(System.graffiti, 4f, () => spot.pattern.value >= v);
        // The final value must equal the last level exactly, so overshooting a level also fails.
        Assert.Equal(levels.Last(), spot.pattern.value);
    }

    /// <summary>"UI/Pause", then these buttons of the menus that open.</summary>
    static void Pause(params string[] buttons)
    {
        UnityHost.Tap("UI/Pause");
        UnityHost.RunSeconds(0.3f);
        foreach (string b in buttons)
        {
            // Each name is pressed on whichever menu is current at that moment, so Save, Save
            // presses the second Save on the menu the first one opens.
            TestGame.Press(WMenu.currentMenu, b);
            UnityHost.RunSeconds(0.3f);
        }
    }

    [Fact]
    public void NewGameSavesItsProgressAndLoadingTheFileRestoresIt()
    {
        TestGame.Fresh();
        // The key is set after Fresh, so the boot below sees Anne unlocked before any file is
        // chosen.
        PlayerPrefs.SetInt(WQuatadexAdventure.S_RiderGame(4), 1);   // Anne, unlocked in an earlier game
        WQuatadexMainMenu menu = Files(true);
        Assert.True(Riders[4].unlocked);
        // File 1 has no save yet, so its Load button starts disabled.
        Assert.False(menu.menus.files[1].loadButton.interactable);

        Play(Slot(menu, 1, "New Game"));
        // Starting a new game drops the unlock that was set outside any file.
        Assert.False(Riders[4].unlocked);

        // Reaching Warm Up's first trigger clears it; the song pickup, a switch point with Rider 1
        // (Zinnie) and one tag follow, so each kind of saved progress has something to restore.
        Reach(Mission("Mission 1 Warm Up").parts[0].triggers[0]);
        Reach(Object.FindObjectOfType<WQuatadexSongPickup>());
        Interact(WQuatadexSceneLevel.level.switchPoints[0]);
        TestGame.Press(Adv.riderInterface.riderMenu, "Rider 1");
        TestGame.Press(Adv.riderInterface.riderMenu, "Select");
        TestGame.RunUntil(() => System.rider != null, 5f, "Zinnie never came");
        Tag(Spot("Spot Alley"), 1f);
        Pause("Save", "Save");

        menu = Files(true);
        Assert.True(menu.menus.files[1].loadButton.interactable);
        // With only Warm Up cleared and no boss, the file shows no clear indicator.
        Assert.False(menu.menus.files[1].clearIndicator.gameObject.activeSelf);
        Play(Slot(menu, 1, "Load"));

        // 60 is Warm Up's 50 plus the tagged spot's 10.
        Assert.Equal(60, Adv.missionInterface.clearPoints);
        Assert.True(Mission("Mission 1 Warm Up").cleared);
        Assert.Null(Adv.currentMission);                              // cleared, Warm Up is not launched again
        Assert.True(WQuatadexSceneLevel.level.switchPoints[0].gameObject.activeSelf);
        Assert.False(Mission("Mission 2 Two Step").locked);
        WGraffitiSpot spot = Spot("Spot Alley");
        Assert.Equal(new[] { spot }, Adv.clearedSpots);
        Assert.Equal(1f, spot.pattern.value);
        // The tag was made by Rider 1, the one picked at the switch point, and the spot keeps that
        // rider's graffiti stages.
        Assert.Equal(1, spot.taggedBy);
        Assert.Same(Riders[1].graffitiStages, spot.stages);
        Assert.StartsWith("Zinnie", System.rider.name);
        // Anne comes back from the loaded file, since the new game had locked her.
        Assert.True(Riders[4].unlocked);
        Assert.True(Songs[Adventure.PickupSong].unlocked);
        Assert.True(WGame.game.stuff.optionsMenu.menus.sound.songButtons[Adventure.PickupSong].interactable);

        // A new game on another file rides the game's own rider, not the one saved on File 1.
        Play(Slot(Files(true), 2, "New Game"));
        Assert.StartsWith("Nat", System.rider.name);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void AnEmptyFileCannotBeLoadedAndANewGameGivesTheDefaults()
    {
        TestGame.Fresh();
        PlayerPrefs.SetInt(WQuatadexAdventure.S_RiderGame(4), 1);   // Anne, unlocked in another file
        WQuatadexMainMenu menu = Files(true);
        Assert.True(Riders[4].unlocked);
        // The player's files are those DataCheck checks: with nothing saved, none loads.
        Assert.All(menu.menus.adventure.GetComponentsInChildren<Button>(true).Where(b => b.name == "Load"), b => Assert.False(b.interactable));
        // File 3 is empty, so it shows no clear indicator either.
        Assert.False(menu.menus.files[3].clearIndicator.gameObject.activeSelf);
        // Pressing a disabled Load does nothing: the save-file menu stays current.
        TestGame.Press(Slot(menu, 1, "Load"));
        UnityHost.RunFrames(2);
        Assert.Same(menu.menus.adventure, WMenu.currentMenu);

        Play(Slot(menu, 3, "New Game"));

        Assert.Equal(0, Adv.missionInterface.clearPoints);
        Assert.All(Adv.missions, m => Assert.False(m.cleared));
        Assert.True(Mission("Mission 2 Two Step").locked);
        Assert.Empty(Adv.clearedSpots);
        Assert.All(Adv.spots, s => Assert.Equal(0f, s.pattern.value));
        Assert.False(Riders[4].unlocked);
        Assert.False(Songs[Adventure.PickupSong].unlocked);
        Assert.StartsWith("Nat", System.rider.name);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void ALevelWithNoBossMissionRunsItsOtherMissions()
    {
        // The registered scene builds the level with its boss mission set to null, and the boot
        // uses it in place of the default one.
        Play(Slot(Files(built: () => UnityHost.RegisterScene(LevelScene.LevelName, () => LevelScene.Make(false).bossMission = null)), 1, "New Game"));
        Assert.Equal(new[] { "Mission 1 Warm Up", "Mission 2 Two Step", "Mission 3 Rival Race" }, Adv.missions.Select(m => m.name));
        Assert.Same(Mission("Mission 1 Warm Up"), Adv.currentMission);
        // The counter counts only the three missions that are left.
        Assert.Equal("0 / 3", Adv.missionInterface.missionCounter.text);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void TheMissionListIsByPriceAndALockedMissionCannotBeSelected()
    {
        Start();
        WQuatadexMission warmUp = Mission("Mission 1 Warm Up"), boss = Mission("Boss Mission");
        Pause("Missions");
        Assert.Same(Adv.ui.missionsMenu, WMenu.currentMenu);
        List<WQuatadexListMission> items = Adv.missionInterface.listItems;
        // An unlocked item shows its name in text[1], and a locked one shows text[0]; Two Step
        // starts locked, which is why "Locked" comes last.
        Assert.Equal(new[] { "Warm Up", "Rival Race", "The Drone", "Locked" }, items.Select(i => i.button.interactable ? i.text[1].text : i.text[0].text));

        // Pressing the locked item leaves the menu open and Warm Up still running.
        TestGame.Press(items[3].button);
        Assert.Same(Adv.ui.missionsMenu, WMenu.currentMenu);
        Assert.Same(warmUp, Adv.currentMission);

        // Choosing The Drone ends the running mission, unpauses, closes the list and points the
        // HUD arrow at the boss, which is only launched by reaching it.
        TestGame.Press(items[2].button);
        UnityHost.RunFrames(2);
        Assert.Null(Adv.currentMission);
        Assert.False(System.state.pause);
        Assert.False(Adv.ui.missionsMenu.gameObject.activeSelf);
        Assert.True(Adv.HUD.missionArrow.gameObject.activeSelf);
        Assert.Same(boss.transform, Adv.HUD.missionArrowTarget);

        Interact(boss.interactable);
        Assert.Same(boss, Adv.currentMission);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void WarmUpRunsFromTheStartAndItsClearPaysOnceAndUnlocksTwoStepAndAnne()
    {
        Start();
        WQuatadexMission warmUp = Mission("Mission 1 Warm Up"), twoStep = Mission("Mission 2 Two Step");
        Assert.Same(warmUp, Adv.currentMission);
        Assert.True(twoStep.locked);
        // A locked mission's collider is off, so the rider cannot trigger it.
        Assert.False(twoStep.interactable.collider.enabled);

        Reach(warmUp.parts[0].triggers[0]);
        Assert.True(warmUp.cleared);
        Assert.Equal(50, Adv.missionInterface.clearPoints);
        Assert.True(Riders[Adventure.WarmUpUnlocks].unlocked);
        Assert.False(twoStep.locked);
        Assert.True(twoStep.interactable.collider.enabled);
        // Clearing turns off Warm Up's own collider and turns on Two Step's.
        Assert.False(warmUp.interactable.collider.enabled);

        // Retry Mission launches a mission that is already cleared.
        Pause("Retry Mission");
        Assert.Same(warmUp, Adv.currentMission);
        Reach(warmUp.parts[0].triggers[0]);
        Assert.True(warmUp.cleared);
        Assert.Null(Adv.currentMission);
        // A second clear pays nothing: the points stay 50 and only one mission counts as cleared.
        Assert.Equal(50, Adv.missionInterface.clearPoints);
        Assert.Equal(1, Adv.clearedMissions);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void TwoStepFailsOnTimeAfterItsCountdownAndOnDamageAndClearsOnScoreAfterRetries()
    {
        Start();
        WQuatadexMission twoStep = Mission("Mission 2 Two Step");
        Reach(Mission("Mission 1 Warm Up").parts[0].triggers[0]);
        Interact(twoStep.interactable);
        Assert.Same(twoStep.parts[0], Adv.currentSubMission);

        // The 1 s start countdown, then the 10 s limit runs out.
        UnityHost.RunSeconds(1f + 10f + 0.5f);
        Assert.Null(Adv.currentMission);
        // After a fail the mission's collider is back on, so it can be started again by walking
        // in.
        Assert.True(twoStep.interactable.collider.enabled);

        Pause("Retry Mission");
        // After a timeout the retry starts again at part 0.
        Assert.Same(twoStep.parts[0], Adv.currentSubMission);
        Reach(twoStep.parts[0].triggers[0]);
        // Reaching part 0's trigger moves the mission on to part 1.
        Assert.Same(twoStep.parts[1], Adv.currentSubMission);

        Reach(RidingCourse.hazard);   // hurt: the score run fails
        Assert.Null(Adv.currentSubMission);

        Pause("Retry Mission");
        // A retry after failing part 1 resumes at part 1, not part 0.
        Assert.Same(twoStep.parts[1], Adv.currentSubMission);
        Tag(Spot("Spot Alley"), 1f);   // a tag's 500 points
        // A short step lets the score check see the tag's points.
        UnityHost.RunSeconds(0.1f);
        Assert.True(twoStep.cleared);
        // 50 for Warm Up, 100 for Two Step and 10 for the tagged spot.
        Assert.Equal(50 + 100 + 10, Adv.missionInterface.clearPoints);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void RivalRaceFailsWhenTheAIRiderReachesItsTriggerFirst()
    {
        Start();
        WQuatadexMission rival = Mission("Mission 3 Rival Race");
        WQuatadexSubMission race = rival.parts[0];
        GameObject ai = race.ai[0].gameObject;
        // The AI rider stays inactive until the race is launched.
        Assert.False(ai.activeSelf);

        Interact(rival.interactable);
        Assert.True(ai.activeSelf);
        // The test's rider stands idle, so the AI reaches the trigger first and the race fails;
        // the wait allows 10 seconds.
        TestGame.RunUntil(() => Adv.currentMission == null, 10f, "the rival never finished");
        Assert.False(rival.cleared);
        Assert.False(ai.activeSelf);

        Pause("Retry Mission");
        // The retry reactivates the AI; reaching the trigger first clears the race and hides the
        // AI again.
        Assert.True(ai.activeSelf);
        Reach(race.triggers[0]);
        Assert.True(rival.cleared);
        Assert.False(ai.activeSelf);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void FreeRoamSpotsCountOnceAndTheLastPointsUnlockEveryRider()
    {
        // File 1 as a game that cleared every mission and tagged two of the three spots left it: 420
        // of the 430 points (the keys the adventure saves: missions and spots by their sorted index).
        TestGame.Fresh();
        // This marks File 1 as holding a save, which enables its Load button.
        PlayerPrefs.SetInt(WQuatadexAdventure.S_GameFile(1), 1);
        PlayerPrefs.SetInt("ADV_GF1_CP", 420);
        // Missions 0 to 3 are cleared, and the boss flag is set on its own key.
        for (int m = 0; m < 4; m++) PlayerPrefs.SetInt("ADV_GF1_M" + m + "_cleared", 1);
        PlayerPrefs.SetInt(WQuatadexAdventure.S_Boss(1), 1);
        // Spots 0 and 1 hold a full tag; Spot Bridge is the one that is left.
        PlayerPrefs.SetFloat("ADV_GF1_S0", 1f);
        PlayerPrefs.SetFloat("ADV_GF1_S1", 1f);
        Play(Slot(Files(true), 1, "Load"));
        WGraffitiSpot last = Spot("Spot Bridge");
        Assert.Equal(2, Adv.clearedSpots.Count);
        // Rider 7 is still locked with 420 points.
        Assert.False(Riders[7].unlocked);

        // The bar's first two levels each report the tag.
        Tag(last, 1f, 2f);

        // 420 plus the spot's 10 makes 430, the last points.
        Assert.Equal(430, Adv.missionInterface.clearPoints);
        Assert.Equal("3/3", Adv.HUD.spotCounter.text);
        Assert.Equal(3, Adv.clearedSpots.Count);
        // Every rider flagged as locked is now unlocked.
        Assert.All(Riders, r => Assert.True(!r.locked || r.unlocked));
        // The unlock is also written under File 1's rider key.
        Assert.Equal(1, PlayerPrefs.GetInt(WQuatadexAdventure.S_RiderFile(1, 7)));
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void SwitchPointsOpenTheRiderMenuStepBetweenThemAndSwapTheRider()
    {
        Start();
        WQuatadexSwitchPoint[] points = WQuatadexSceneLevel.level.switchPoints;
        WQuatadexAdventureRiderInterface ri = Adv.riderInterface;
        // The switch points stay hidden until Warm Up is cleared.
        Assert.False(points[0].gameObject.activeSelf);

        // Warm Up's clear gives the switch points back and, by its "ul_4", Anne.
        Reach(Mission("Mission 1 Warm Up").parts[0].triggers[0]);
        Interact(points[0]);
        Assert.Same(ri.riderMenu, WMenu.currentMenu);
        // Entering a switch point removes the rider and aims the respawn at that point's exit.
        Assert.True(System.rider == null);
        Assert.Same(points[0].exitPoint, ri.respawnPoint);
        Assert.True(ri.riderIcons.icons[Adventure.WarmUpUnlocks].activeSelf);

        UnityHost.Tap("UI/Next Switch Point");
        UnityHost.RunFrames(2);
        Assert.Same(points[1].exitPoint, ri.respawnPoint);
        UnityHost.Tap("UI/Previous Switch Point");
        UnityHost.RunFrames(2);
        Assert.Same(points[0].exitPoint, ri.respawnPoint);
        // With two points, Previous from the first goes to the last.
        UnityHost.Tap("UI/Previous Switch Point");   // wraps round
        UnityHost.RunFrames(2);
        Assert.Same(points[1].exitPoint, ri.respawnPoint);

        TestGame.Click(TestGame.ButtonNamed(ri.riderMenu, "Rider 2"));   // a rider picked, then Previous: the one before it
        TestGame.Press(ri.riderMenu, "Previous");
        // Rider 2 was picked, so Previous lands on Rider 1, Zinnie.
        Assert.Equal("Zinnie", ri.riderIcons.details.name.text);
        // From index 1, WarmUpUnlocks − 1 presses of Next reach WarmUpUnlocks; if it is 4, that is
        // three presses.
        for (int i = 1; i < Adventure.WarmUpUnlocks; i++) TestGame.Press(ri.riderMenu, "Next");
        Assert.Same(ri.riderIcons.icons[Adventure.WarmUpUnlocks], WMenu.eventSystem.currentSelectedGameObject);
        Assert.Equal("Anne", ri.riderIcons.details.name.text);
        TestGame.Press(ri.riderMenu, "Select");                           // the focused rider comes
        TestGame.RunUntil(() => System.rider != null, 5f, "the new rider never came");
        UnityHost.RunSeconds(0.3f);

        Assert.StartsWith("Anne", System.rider.name);
        Assert.Equal("Anne", WGame.game.spCharacter.name);
        Assert.Same(System.rider, System.graffiti.rider);
        // The respawn was last set to the second point, so the new rider appears at its exit.
        Assert.Equal(points[1].exitPoint.transform.position, System.rider.transform.position);
        Assert.False(ri.riderMenu.gameObject.activeSelf);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void TheSongPickupUnlocksItsSongInThePlaylistAndTheMusicOptions()
    {
        Start();
        WQuatadexSongPickup pickup = Object.FindObjectOfType<WQuatadexSongPickup>();
        Button songButton = WGame.game.stuff.optionsMenu.menus.sound.songButtons[Adventure.PickupSong];
        Assert.False(songButton.interactable);

        Reach(pickup);

        Assert.True(Songs[Adventure.PickupSong].unlocked);
        Assert.True(songButton.interactable);
        Assert.False(pickup.gameObject.activeSelf);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void TheBossAppearsOnLaunchAndFailingOrClearingHidesItAndGivesTheMusicBack()
    {
        // File 2 with prefs cleared, so nothing is carried in from other tests.
        Play(Slot(Files(), 2, "New Game"));
        WQuatadexMission mission = Mission("Boss Mission");
        WQuatadexBoss fight = mission.boss;
        GameObject drone = fight.boss.gameObject;
        // The camera orbit and the music clip are captured before launch so the test can check
        // later that both are restored.
        CamOrbit orbit = System.cameras.riderCam.orbit;
        AudioSource music = WGame.game.sound.music.source;
        AudioClip song = music.clip;
        Assert.False(drone.activeSelf);

        Interact(mission.interactable);
        Assert.True(drone.activeSelf);
        Assert.Same(drone, orbit.secondaryTarget);
        // Launching the fight swaps in the boss theme.
        Assert.Same(fight.theme.clip, music.clip);

        // Left idle for 8.5 seconds, the fight fails.
        UnityHost.RunSeconds(8.5f);
        Assert.Null(Adv.currentMission);
        Assert.False(drone.activeSelf);
        Assert.Null(orbit.secondaryTarget);
        Assert.Same(song, music.clip);

        Pause("Retry Mission");
        Assert.True(drone.activeSelf);
        // Tagging the first sprayable clears the fight.
        Interact(fight.sprayables[0].GetComponentInChildren<WQuatadexInteractable>());
        Assert.True(mission.cleared);
        // Nothing else was cleared in this run, so 200 is the boss mission's alone.
        Assert.Equal(200, Adv.missionInterface.clearPoints);
        Assert.False(drone.activeSelf);
        Assert.Null(orbit.secondaryTarget);
        Assert.Same(song, music.clip);

        Pause("Save", "Save");
        // After the boss clear, the file shows its clear indicator; File 1, with only Warm Up
        // cleared, showed none.
        Assert.True(Files(true).menus.files[2].clearIndicator.gameObject.activeSelf);
        Assert.Empty(UnityHost.Errors);
    }
}
