/*
 * Drives one booted level through its session states using simulated input and direct menu calls,
 * then checks the outcome through shared static state: WGame.game.stuff, WMenu.currentMenu and
 * Time.timeScale. Every test starts from TestGame.Ride(TestGame.Boot()) and advances the host by
 * frames, seconds or RunUntil before asserting. Retry and menu calls replace the level's system,
 * so the new one is read from WGame.game.stuff.system once loading is over.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>The level's session through WQuatadexSystem: pause, retry, game over, time over, menu, quit, HUD.</summary>
public class LevelSessionTests
{
    [Fact]
    public void PauseStopsTimeAndContinueResumesButNotWhileCanPauseIsOff()
    {
        WQuatadexSystem system = TestGame.Ride(TestGame.Boot());

        UnityHost.Tap("UI/Pause");
        // The tap is handled during a frame, so the checks wait two frames rather than reading
        // state at once.
        UnityHost.RunFrames(2);
        Assert.True(system.state.pause);
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(system.ui.pauseMenu, WMenu.currentMenu);
        Assert.False(WGame.game.stuff.riderInput.enabled);

        // The pause menu by the pad: down to Retry, back up, South on Continue (pause_continue).
        UnityHost.RunSeconds(0.2f);   // the menu's interaction delay
        // The pad is added only here, so the earlier pause tap came through the keyboard alone.
        InputSystem.AddDevice<Gamepad>();
        TestGame.Stick(new Vector2(0, -1));
        // One step down from the first item lands on Retry, so Continue is first and Retry second.
        Assert.Equal("Retry", WMenu.eventSystem.currentSelectedGameObject.name);
        TestGame.Stick(new Vector2(0, 1));
        TestGame.Key("<Gamepad>/buttonSouth");
        Assert.False(system.state.pause);
        Assert.Equal(1f, Time.timeScale);
        Assert.True(WGame.game.stuff.riderInput.enabled);

        // With canPause off the same tap must leave pause false and timeScale at 1.
        system.state.canPause = false;
        UnityHost.Tap("UI/Pause");
        UnityHost.RunFrames(2);
        Assert.False(system.state.pause);
        Assert.Equal(1f, Time.timeScale);

        // With only the pad left, its Start pauses and unpauses.
        system.state.canPause = true;
        // Without the keyboard the pad's Start toggles: the first press pauses, the second
        // unpauses.
        InputSystem.RemoveDevice(Keyboard.current);
        TestGame.Key("<Gamepad>/start");
        Assert.True(system.state.pause);
        TestGame.Key("<Gamepad>/start");
        Assert.False(system.state.pause);
        Assert.Equal(1f, Time.timeScale);
        // UnityHost.Errors gathers logged errors over the whole run, so empty covers every step
        // above.
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void RetryFromPauseReloadsTheLevelAndThePauseMenuGoesBackToTheMainMenu()
    {
        WQuatadexSystem system = TestGame.Ride(TestGame.Boot());
        UnityHost.Drive("Rider/Move", new Vector2(0, 1));
        UnityHost.RunSeconds(1f);
        UnityHost.Release("Rider/Move");
        Vector3 start = WQuatadexSceneLevel.level.spStartPoint.transform.position;
        // More than 2 units from the start point, so the reset by the reload below can be told
        // apart.
        Assert.True(Vector3.Distance(start, system.rider.transform.position) > 2f);

        UnityHost.Tap("UI/Pause");
        UnityHost.RunFrames(2);
        system.Call("pause_retry");
        // Requiring a non-null system with a rider, and loading done, avoids passing on the null
        // system seen mid-load.
        TestGame.RunUntil(() => WGame.game.stuff.system != system && WGame.game.stuff.system != null && WGame.game.stuff.system.rider != null && !WGame.game.loading, 30f, "the level never reloaded");
        WQuatadexSystem again = WGame.game.stuff.system;
        // Unity's overloaded equality reads true once the old object is destroyed.
        Assert.True(system == null, "the old level's system is still alive");
        Assert.True(Vector3.Distance(WQuatadexSceneLevel.level.spStartPoint.transform.position, again.rider.transform.position) < 0.1f);
        Assert.Equal(1f, Time.timeScale);

        UnityHost.Tap("UI/Pause");
        UnityHost.RunFrames(2);
        again.Call("pause_menu");
        TestGame.RunUntil(TestGame.AtMainMenu, 30f, "pause_menu never reached the main menu");
        // Checks that no WQuatadexSystem is left in any loaded scene.
        Assert.Null(Object.FindObjectOfType<WQuatadexSystem>());
    }

    [Fact]
    public void LosingAllHealthSlowsTimeToAStopOpensGameOverAndItsMenuButtonLeaves()
    {
        WQuatadexSystem system = TestGame.Ride(TestGame.Boot());
        WRider rider = system.rider;

        // Damage equal to the current health brings it to exactly zero.
        rider.Damage(rider.state.health);
        UnityHost.RunFrames(2);
        // Game over turns pausing off and UI input on at once; the menu itself opens later,
        // awaited below.
        Assert.False(system.state.canPause);
        Assert.True(WGame.game.stuff.uiInput.enabled);
        TestGame.RunUntil(() => system.ui.gameOver.gameObject.activeSelf, 10f, "the game-over menu never opened");
        Assert.Equal(0f, Time.timeScale);
        Assert.Equal(system.ui.gameOver, WMenu.currentMenu);

        system.Call("gameo_menu");
        TestGame.RunUntil(TestGame.AtMainMenu, 30f, "gameo_menu never reached the main menu");
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ATimedLevelCountsDownAfterTheCountdownAndTimeOverOpensTheTimeUpMenu()
    {
        WQuatadexMainMenu menu = TestGame.Boot();
        // A challenge run starts with pausing off.
        WQuatadexSystem system = TestGame.Ride(menu, "mode_challenge");
        Assert.False(system.state.canPause);
        // W held through the countdown: the rider stays at its start point, then rides.
        Vector3 start = system.rider.transform.position;
        UnityHost.PressControl("<Keyboard>/w");
        UnityHost.RunSeconds(0.5f);
        // W held for half a second in the countdown must not move the rider at all.
        Assert.Equal(start, system.rider.transform.position);
        TestGame.RunUntil(() => system.countdown, 5f, "the start countdown never ended");
        UnityHost.RunSeconds(0.5f);
        UnityHost.ReleaseControl("<Keyboard>/w");
        Assert.True(system.rider.transform.position.z > start.z + 1f, "the rider does not ride after the countdown");
        float before = system.remainingTime;
        UnityHost.RunSeconds(1f);
        // More than 0.5 of a drop in one second leaves slack for frame timing.
        Assert.True(system.remainingTime < before - 0.5f, "the clock does not run");
        // The HUD shows the clock with one decimal, e.g. 42.37 as "42.4".
        Assert.Equal(system.remainingTime.ToString("F1"), system.HUD.time.text);

        // The wait is the time left plus 5 seconds of slack.
        TestGame.RunUntil(() => system.ui.timeUp.gameObject.activeSelf, system.remainingTime + 5f, "the time-up menu never opened");
        // The clock stops at exactly 0, not below.
        Assert.Equal(0f, system.remainingTime);
        Assert.False(system.state.canPause);
        // A challenge out of time is game over, with no results.
        TestGame.RunUntil(() => system.ui.gameOver.gameObject.activeSelf, 10f, "no game over");
        Assert.Equal(0f, Time.timeScale);
        Assert.Null(Object.FindObjectOfType<WQuatadexResults>());

        system.Call("timeo_retry");
        TestGame.RunUntil(() => WGame.game.stuff.system != system && WGame.game.stuff.system != null && !WGame.game.loading, 30f, "timeo_retry never reloaded the level");
        // Retry keeps the challenge mode.
        Assert.Equal(WGame.WGameMode.challenge, WGame.game.gameMode);
    }

    [Fact]
    public void TheHudShowsScoreAndSpeedAndPauseQuitEndsTheRun()
    {
        WQuatadexSystem system = TestGame.Ride(TestGame.Boot());
        UnityHost.Drive("Rider/Move", new Vector2(0, 1));
        UnityHost.RunSeconds(1f);
        // Newlines are stripped since the speed text may span lines.
        Assert.NotEqual("0", system.HUD.speedometre.text.Replace("\n", ""));

        system.AddScore(120);
        UnityHost.RunSeconds(1f);
        // A second of frames lets the HUD catch up to the added 120.
        Assert.Equal("120", system.HUD.score.text);

        UnityHost.Tap("UI/Pause");
        UnityHost.RunFrames(2);
        system.Call("pause_quit");
        // The host records the quit request instead of closing.
        TestGame.RunUntil(() => UnityHost.QuitRequested, 10f, "pause_quit never quit");
        Assert.Empty(UnityHost.Errors);
    }
}
