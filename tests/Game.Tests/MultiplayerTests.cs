using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using TMPro;
using Xunit;

/// <summary>
/// Local split-screen multiplayer, started as the example starts the game and chosen as a player
/// chooses it: main menu "mode_mp", a mode, a track for the race. Players join by pressing a button
/// on a gamepad of their own, pick and ready a rider with their window's calls, and the start
/// menu's button starts the match. Each match runs with two players, then (retry) with three.
/// </summary>
public class MultiplayerTests
{
    readonly List<Gamepad> pads = new List<Gamepad>();

    // ---- the main menu ----

    [Fact]
    public void MainMenuListsTheTracksWithMinimapsAndLaunchesTheChosenOne()
    {
        WQuatadexMainMenu menu = TestGame.Boot();
        WQuatadexMainMenuMultiplayer mpMenu = menu.menus.multiplayer;
        menu.Call("mode_mp");
        Assert.Same(mpMenu.menu.mode, WMenu.currentMenu);
        mpMenu.Call("mode_mp_race");
        Assert.Same(mpMenu.menu.race, WMenu.currentMenu);

        // One list item per track, named from the game strings, and one hidden minimap each: the
        // start, then a point per checkpoint, the last a finish, placed at the minimap's scale.
        Button[] items = mpMenu.menu.raceScroller.content.GetComponentsInChildren<Button>();
        Assert.Equal(new[] { "Park Loop", "Park Sprint" }, items.Select(i => i.GetComponent<TextMeshProUGUI>().text));
        Assert.Same(items[0].gameObject, mpMenu.menu.race.firstSelected);
        Assert.Same(items[0], items[1].navigation.selectOnUp);
        WQuatadexMinimapTrack sprint = mpMenu.menu.trackPrefabs[1];
        Assert.Equal(3, sprint.points.Length);
        Assert.StartsWith("Minimap Finish", sprint.points[2].name);
        Assert.Equal(MultiplayerPrefab.Tracks[1].checkpoints[1] * 0.5f, sprint.points[2].transform.localPosition);
        Assert.Equal((true, false), (mpMenu.menu.trackPrefabs[0].gameObject.activeSelf, sprint.gameObject.activeSelf));

        // Selecting the second item shows its minimap alone; pressing it launches the race on it.
        ExecuteEvents.Execute(items[1].gameObject, new BaseEventData(EventSystem.current), ExecuteEvents.selectHandler);
        Assert.Equal((false, true), (mpMenu.menu.trackPrefabs[0].gameObject.activeSelf, sprint.gameObject.activeSelf));
        TestGame.Press(items[1]);
        WQuatadexMultiplayer mp = Loaded();
        Assert.Equal(WGame.WGameMode.mpRace, mp.gameMode);
        Assert.True(WGame.game.multiplayer);
        Assert.Equal("track_sprint(Clone)", mp.settings.race.track.name);
        Assert.Same(mp.settings.race.track.startPoints, mp.settings.startPoints);
        Assert.All(mp.players, w => Assert.True(w.deviceSelect.gameObject.activeSelf));
        Assert.Equal(mp.players.Select(w => w.eventSystem), WMenu.mpEventSystems);
        Assert.False(WMenu.eventSystem.enabled);
    }

    // ---- the lobby ----

    [Fact]
    public void LobbyJoinsDevicesChoosesRidersAndStartsTwoThenThreePlayers()
    {
        WQuatadexMultiplayer mp = Lobby("mode_mp_tag");

        // A pad joins: it takes the first window, its control scheme and that window's input module.
        Join(0);
        Assert.Equal(1, mp.playerCount);
        WQuatadexMPSelectWindow w = mp.players[0];
        Assert.Equal("Generic Gamepad", w.playerInput.currentControlScheme);
        Assert.Same(w.inputModule, w.playerInput.uiInputModule);
        Assert.True(w.characterSelect.gameObject.activeSelf);
        Assert.False(w.deviceSelect.gameObject.activeSelf);

        // A locked rider shows the locked text in grey; another shows its name in its colour.
        mp.Call("P1 r_num_4");
        Assert.Equal(("Locked", Color.gray), (w.charName.text, w.charName.color));
        mp.Call("P1 r_num_1");
        Assert.Equal(("Zinnie", StartScenes.Riders[1].colour), (w.charName.text, w.charName.color));

        // Tag needs two: one ready player neither opens the start menu nor starts with the Start
        // below Back in their window, pressed with their pad.
        mp.Call("P1 r_select");
        TestGame.RunUntil(() => w.character != null, 5f, "P1's rider never loaded");
        Assert.True(w.ready.gameObject.activeSelf);
        Press(Pad(0, "dpad/down"));
        Press(Pad(0, "buttonSouth"));
        UnityHost.RunSeconds(2f);
        Assert.False(mp.menus.canStart.gameObject.activeSelf);
        Assert.True(w.ready.gameObject.activeSelf);
        Assert.Null(w.player);

        Ready(mp, 1);
        Assert.True(mp.menus.canStart.gameObject.activeSelf);
        Press(Pad(0, "buttonSouth"));
        Started(mp, 2);
        for (int p = 0; p < 2; p++)
        {
            WQuatadexMPSystem s = mp.ui.systems[p];
            Assert.Equal("MP System 2P(Clone)", s.name);
            Assert.Equal(StartScenes.Riders[p + 1].call.Substring(2), s.rider.name.Replace("(Clone)", "").ToLower());
            Assert.Contains(WQuatadexSceneLevel.level.mpSpawnPoints, sp => sp.transform.position == s.rider.transform.position);
            Assert.Equal(20f, s.time);
        }

        // Three, the third on the keyboard, which takes the keyboard's control scheme.
        mp.Call("mp_retry");
        mp = Loaded();
        Ready(mp, 0);
        Ready(mp, 1);
        Ready(mp, 2, "<Keyboard>/j");
        Assert.Equal("Mouse and Keyboard", mp.players[2].playerInput.currentControlScheme);
        Start(mp, 3);
        Assert.All(mp.ui.systems.Take(3), s => Assert.Equal("MP System 4P(Clone)", s.name));
        Assert.Equal(3, mp.ui.systems.Take(3).Select(s => s.rider.transform.position).Distinct().Count());

        // Back in the lobby, a pad player leaves it from the rider select: down to Main Menu.
        mp.Call("mp_retry");
        mp = Loaded();
        Join(0);
        Press(Pad(0, "dpad/down"));
        Press(Pad(0, "buttonSouth"));
        TestGame.RunUntil(TestGame.AtMainMenu, 30f, "the main menu never came back");
    }

    [Fact]
    public void APlayerWhoLeavesGivesTheirWindowToTheNextPadThatJoins()
    {
        WQuatadexMultiplayer mp = Lobby("mode_mp_free");
        Join(0);
        Join(1);
        // P1 goes down past Main Menu to Leave: the window waits for a device again.
        Press(Pad(0, "dpad/down"));
        Press(Pad(0, "dpad/down"));
        Press(Pad(0, "buttonSouth"));
        Assert.Equal(1, mp.playerCount);
        Assert.True(mp.players[0].deviceSelect.gameObject.activeSelf);

        // A third pad takes it; P2 keeps theirs.
        Join(2);
        Assert.Equal(2, mp.playerCount);
        Assert.Contains(pads[2], mp.players[0].playerInput.devices);
        Assert.Contains(pads[1], mp.players[1].playerInput.devices);
        Assert.True(mp.players[0].characterSelect.gameObject.activeSelf);
        Assert.Empty(UnityHost.Errors);
    }

    // ---- the matches ----

    [Fact]
    public void RaceCountsEachPlayersCheckpointsInOrderAndTheFinisherWins()
    {
        WQuatadexMultiplayer mp = Lobby("mode_mp_race");
        WQuatadexMPRaceTrigger[] cps = mp.settings.race.track.triggers;
        for (int players = 2; players <= 3; players++)
        {
            for (int p = 0; p < players; p++) Ready(mp, p);
            TestGame.Press(Build.First(mp.menus.canStart));
            TestGame.RunUntil(() => mp.ui.counting, 10f, "the countdown never began");
            WQuatadexMPSystem first = mp.ui.systems[0], last = mp.ui.systems[players - 1];

            // During the countdown nothing counts; then a checkpoint counts once, only for its
            // rider, and only the one the player is heading to.
            RideInto(first, cps[0], 1f);
            Assert.Equal(0, first.mpRace.next);
            TestGame.RunUntil(() => first.riderMPController.playing, 5f, "the match never started");
            RideInto(first, cps[0]);
            RideInto(first, cps[2]);
            Assert.Equal((1, 0), (first.mpRace.checkpointsHit, last.mpRace.checkpointsHit));

            foreach (WQuatadexMPRaceTrigger cp in cps) RideInto(last, cp);
            Assert.True(last.mpRace.finished);
            Assert.True(mp.ui.results.menu.gameObject.activeSelf);
            Assert.Equal(last.player, mp.ui.winner);
            Assert.Equal(new[] { last.player, 0 }, mp.ui.standings.Take(2));
            Assert.Equal("P" + players + " wins!", mp.ui.results.title.text);
            Assert.EndsWith(" 1/4", mp.ui.results.places[1].text);
            UIHandedBack(mp, players);

            if (players == 3) break;
            TestGame.Press(Build.First(mp.ui.results.menu));   // Retry
            mp = Loaded();
            cps = mp.settings.race.track.triggers;
        }
        MainMenu(mp);
    }

    [Fact]
    public void TagPassesTheMouseOnATouchAndTheLastOneInWins()
    {
        WQuatadexMultiplayer mp = Lobby("mode_mp_tag");
        for (int p = 0; p < 2; p++) Ready(mp, p);
        Start(mp, 2);
        int mouse = mp.inGame.tagMouse, chaser = 1 - mouse;
        WQuatadexMPSystem m = mp.ui.systems[mouse], c = mp.ui.systems[chaser];
        Assert.Equal((false, true), (m.countdown, c.countdown));
        Assert.Same(m.rider.transform, c.mpUI.arrowTarget);

        // The chaser touches the mouse and becomes it: its clock stops, the other's runs.
        UnityHost.RunSeconds(2f);
        c.rider.transform.position = m.rider.transform.position + Vector3.right * 0.5f;
        TestGame.RunUntil(() => mp.inGame.tagMouse == chaser, 1f, "the touch did not pass the mouse");
        Assert.Equal((true, false), (m.countdown, c.countdown));
        c.rider.transform.position += Vector3.right * 6f;
        TestGame.RunUntil(() => mp.ui.results.menu.gameObject.activeSelf, 25f, "the tag match never ended");
        Assert.True(m.isOut);
        Assert.Equal(chaser, mp.ui.winner);
        UIHandedBack(mp, 2);

        // Three players, no touch: the two chasers run out together and the mouse wins.
        TestGame.Press(Build.First(mp.ui.results.menu));
        mp = Loaded();
        for (int p = 0; p < 3; p++) Ready(mp, p);
        Start(mp, 3);
        TestGame.RunUntil(() => mp.ui.results.menu.gameObject.activeSelf, 25f, "the tag match never ended");
        Assert.Equal(mp.inGame.tagMouse, mp.ui.winner);
        Assert.Equal(2, mp.ui.systems.Count(s => s != null && s.isOut));
        MainMenu(mp);
    }

    [Fact]
    public void SurvivalIsWonByTheLastPlayerWithTimeLeftOrDrawn()
    {
        WQuatadexMultiplayer mp = Lobby("mode_mp_survival");
        for (int p = 0; p < 2; p++) Ready(mp, p);
        Start(mp, 2);

        // P2 lands a trick: the combo's time bonus keeps it in after P1's clock runs out.
        UnityHost.RunSeconds(3f);
        WQuatadexMPSystem p2 = mp.ui.systems[1];
        Press(Pad(1, "buttonSouth"));   // jump
        UnityHost.RunSeconds(0.3f);
        Press(Pad(1, "buttonWest"));    // trick
        TestGame.RunUntil(() => p2.remainingTime > mp.ui.systems[0].remainingTime, 5f, "P2's trick gave no time");
        TestGame.RunUntil(() => mp.ui.results.menu.gameObject.activeSelf, 25f, "the survival match never ended");
        Assert.Equal((1, "P2 wins!"), (mp.ui.winner, mp.ui.results.title.text));
        UIHandedBack(mp, 2);

        // Three players, all out at the same step: a draw.
        TestGame.Press(Build.First(mp.ui.results.menu));
        mp = Loaded();
        for (int p = 0; p < 3; p++) Ready(mp, p);
        Start(mp, 3);
        TestGame.RunUntil(() => mp.ui.results.menu.gameObject.activeSelf, 25f, "the survival match never ended");
        Assert.Equal((-1, "Draw!"), (mp.ui.winner, mp.ui.results.title.text));

        // Alone, the match ends when the clock does, with the time lasted.
        TestGame.Press(Build.First(mp.ui.results.menu));
        mp = Loaded();
        Ready(mp, 0);
        Start(mp, 1);
        TestGame.RunUntil(() => mp.ui.results.menu.gameObject.activeSelf, 25f, "the solo match never ended");
        Assert.Equal("You lasted " + WGameStuff.ToMinutes(mp.ui.systems[0].playTime), mp.ui.results.title.text);
        Assert.Equal("MP System 1P(Clone)", mp.ui.systems[0].name);
        MainMenu(mp);
    }

    [Fact]
    public void FreePlayStartsAtOnceWithoutAClockAndEachPadRidesItsOwnRider()
    {
        WQuatadexMultiplayer mp = Lobby("mode_mp_free");
        for (int players = 2; players <= 3; players++)
        {
            for (int p = 0; p < players; p++) Ready(mp, p);
            TestGame.Press(Build.First(mp.menus.canStart));
            TestGame.RunUntil(() => mp.ui.systems.Length > 0 && mp.ui.systems[players - 1] != null && mp.ui.systems[players - 1].riderMPController.playing, 10f, "free play never started");
            Assert.False(mp.ui.counting);
            WQuatadexMPSystem[] s = mp.ui.systems;
            for (int p = 0; p < players; p++)
                Assert.Equal(WQuatadexSceneLevel.level.mpStartPoints[p].transform.position, s[p].rider.transform.position);

            Vector3 a = s[0].rider.transform.position, b = s[1].rider.transform.position;
            UnityHost.DriveControl(Pad(0, "leftStick"), new Vector2(0, 1));
            UnityHost.RunSeconds(2f);
            UnityHost.ReleaseControl(Pad(0, "leftStick"));
            Assert.True(s[0].rider.transform.position.z > a.z + 1f, "P1's rider did not ride forward");
            Assert.Equal(b, s[1].rider.transform.position);
            Assert.Equal(-1f, s[0].time);

            // Start on P1's pad pauses: each player works their own pause menu with their own pad,
            // and the game stays stopped until the last one continues.
            Press(Pad(0, "start"));
            Assert.Equal(0f, Time.timeScale);
            Assert.All(s.Take(players), x => Assert.True(x.ui.pauseMenu.gameObject.activeSelf));
            if (players == 3)
            {
                // P1 goes down to Main Menu (past Retry) and leaves free play.
                Press(Pad(0, "dpad/down"));
                Press(Pad(0, "dpad/down"));
                Press(Pad(0, "buttonSouth"));
                break;
            }
            Press(Pad(1, "buttonSouth"));   // Continue
            Assert.Equal((true, false, 0f), (s[0].state.pause, s[1].ui.pauseMenu.gameObject.activeSelf, Time.timeScale));
            Press(Pad(0, "buttonSouth"));
            Assert.Equal((false, 1f), (s[0].ui.pauseMenu.gameObject.activeSelf, Time.timeScale));
            Press(Pad(0, "buttonSouth"));   // a jump
            TestGame.RunUntil(() => s[0].rider.state.state == WRider.s_inAir, 1f, "P1's pad did not ride on after the pause");

            // Hazard hits down to 0: the rider comes back at its start point, invulnerable for the
            // normal window only, then hurt again.
            WRider r = s[0].rider;
            Vector3 hazard = RidingCourse.hazard.bounds.center + Vector3.down;
            while (r.state.health > 0)
            {
                TestGame.RunUntil(() => !r.state.invulnerable && r.state.state == WRider.s_onGround, 6f, "the rider never recovered");
                r.Teleport(hazard);
                UnityHost.RunSeconds(0.1f);
            }
            r.Teleport(hazard + Vector3.back * 8f);
            TestGame.RunUntil(() => r.state.health == 100f, 5f, "the rider never respawned");
            Assert.Equal(a, r.transform.position);
            Assert.True(r.state.invulnerable);
            TestGame.RunUntil(() => !r.state.invulnerable, r.handling.misc.hitInvulTime + 0.5f, "the respawned rider stayed invulnerable");
            r.Teleport(hazard);
            UnityHost.RunSeconds(0.1f);
            Assert.Equal(90f, r.state.health);

            // Paused again, P1 goes down to Retry: the match starts again.
            Press(Pad(0, "start"));
            Press(Pad(0, "dpad/down"));
            Press(Pad(0, "buttonSouth"));
            mp = Loaded();
        }
        TestGame.RunUntil(TestGame.AtMainMenu, 30f, "the main menu never came back");
    }

    // ---- helpers: what a player does ----

    /// <summary>Boots, picks multiplayer and the mode (the race on its first track) and waits for the lobby.</summary>
    WQuatadexMultiplayer Lobby(string mode)
    {
        WQuatadexMainMenu menu = TestGame.Boot();
        menu.Call("mode_mp");
        menu.menus.multiplayer.Call(mode);
        if (mode == "mode_mp_race") TestGame.Press(menu.menus.multiplayer.menu.raceScroller.content.GetComponentInChildren<Button>());
        return Loaded();
    }

    static WQuatadexMultiplayer Loaded()
    {
        TestGame.RunUntil(() => WGame.game.mpController != null && WQuatadexMultiplayer.mpController == WGame.game.mpController && !WGame.game.loading, 30f, "the lobby never opened");
        return WGame.game.mpController;
    }

    static void Press(string control)
    {
        UnityHost.PressControl(control);
        UnityHost.RunFrames(1);
        UnityHost.ReleaseControl(control);
        UnityHost.RunFrames(1);
    }

    string Pad(int p, string button)
    {
        if (pads.Count <= p) pads.Add(InputSystem.AddDevice<Gamepad>());
        return "/" + pads[p].name + "/" + button;
    }

    /// <summary>A button on pad p (added when new), or the given control, joins a player.</summary>
    void Join(int p, string control = null) => Press(control ?? Pad(p, "buttonEast"));

    /// <summary>Player p joins, picks rider p + 1 and readies once it has loaded.</summary>
    void Ready(WQuatadexMultiplayer mp, int p, string control = null)
    {
        Join(p, control);
        mp.Call("P" + (p + 1) + " r_num_" + (p + 1));
        mp.Call("P" + (p + 1) + " r_select");
        TestGame.RunUntil(() => mp.players[p].character != null, 5f, "the rider never loaded");
    }

    /// <summary>Presses the start menu's button and waits for the countdown to let every player go.</summary>
    static void Start(WQuatadexMultiplayer mp, int players)
    {
        TestGame.Press(Build.First(mp.menus.canStart));
        Started(mp, players);
    }

    /// <summary>Waits for the countdown to let every player go.</summary>
    static void Started(WQuatadexMultiplayer mp, int players)
    {
        TestGame.RunUntil(() => mp.ui.systems.Length > 0 && mp.ui.systems.Take(players).All(s => s != null && s.riderMPController.playing), 15f, "the match never started");
        Assert.Equal(players, mp.ui.systems.Count(s => s != null));
    }

    /// <summary>Puts the player's rider into its copy of the checkpoint for a while, then a step away.</summary>
    static void RideInto(WQuatadexMPSystem s, WQuatadexMPRaceTrigger cp, float seconds = 0.1f)
    {
        s.rider.transform.position = cp.transform.position;
        UnityHost.RunSeconds(seconds);
        s.rider.transform.position = cp.transform.position + Vector3.back * 5f;
        UnityHost.RunSeconds(0.1f);
    }

    /// <summary>After the match: riders stopped, every player's device back on its UI map, the shared UI input on.</summary>
    static void UIHandedBack(WQuatadexMultiplayer mp, int players)
    {
        for (int p = 0; p < players; p++)
        {
            Assert.False(mp.ui.systems[p].riderMPController.playing);
            Assert.Equal("UI", mp.players[p].playerInput.currentActionMap.name);
        }
        Assert.True(WGame.game.stuff.uiInput.enabled);
        Assert.True(WMenu.eventSystem.enabled);
    }

    /// <summary>Presses the results' Main Menu button.</summary>
    static void MainMenu(WQuatadexMultiplayer mp)
    {
        TestGame.Press(mp.ui.results.menu, "Main Menu");
        TestGame.RunUntil(TestGame.AtMainMenu, 30f, "the main menu never came back");
        Assert.Same(Object.FindObjectOfType<WQuatadexMainMenu>().menus.title, WMenu.currentMenu);
    }
}
