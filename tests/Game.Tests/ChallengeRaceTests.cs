/*
 * Drives the booted game from the title's "Challenge" level screen, using helpers that press menu
 * entries and run frames until a condition holds. One test clears the one-spot challenge by
 * tagging, then follows the results to the leaderboard and checks its top row, highlight and
 * stored PlayerPrefs value. A second rides race checkpoints until both shuffle outcomes appear,
 * then checks the survived time, the hit count and that Retry resets them. A third seeds ten saved
 * scores and checks where a new score lands.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>Challenge, checkpoint race, results and the high-score table, from the main menu.</summary>
public class ChallengeRaceTests
{
    /// <summary>The title's "Challenge": the level screen.</summary>
    static WQuatadexMainMenu Challenge()
    {
        WQuatadexMainMenu menu = TestGame.Boot();
        TestGame.Press(menu.menus.title, "Challenge");
        return menu;
    }

    /// <summary>From the level screen: the entry ("Challenge 1", or the race), Nat, Ride; returns the system once its clock runs.</summary>
    static WQuatadexSystem Ride(WQuatadexMainMenu menu, string entry = "Challenge 1")
    {
        TestGame.Press(menu.menus.challenge, entry);
        TestGame.Press(menu.menus.riders, "Ride");
        // Ride returns only once a system exists and its countdown runs, so callers can read
        // timers straight away.
        TestGame.RunUntil(() => WGame.game.stuff.system != null && WGame.game.stuff.system.countdown, 60f, "play never started");
        return WGame.game.stuff.system;
    }

    static T Wait<T>(float seconds, string what) where T : Object
    {
        // Polls until any object of type T exists, then looks it up again; the first one found is
        // returned, not necessarily a new one.
        TestGame.RunUntil(() => Object.FindObjectOfType<T>() != null, seconds, what);
        return Object.FindObjectOfType<T>();
    }

    [Fact]
    public void ChallengeClearedByTaggingShowsResultsAndTheLeaderboard()
    {
        WQuatadexMainMenu menu = Challenge();
        TestGame.Press(menu.menus.challenge, ChallengeRace.RaceName);   // the race picked, then left from the riders:
        TestGame.Press(menu.menus.riders, "Back");                      // "Challenge 1" picks the level again
        WQuatadexSystem system = Ride(menu);
        Assert.Same(WGame.game.scenes.level, WGame.game.scenes.current);
        WQuatadexChallenge challenge = system.challenge;
        Assert.Equal("0/1", challenge.ui.spotCounter.text);
        UnityHost.RunSeconds(1f);
        // After one second the challenge timer has advanced and the system clock has dropped below
        // its starting time.
        Assert.True(challenge.state.timer > 0.9f && system.remainingTime < system.time);

        // The first stage of the level's one spot, as WGraffiti.LevelDone hands it to the system.
        WGraffitiSpot spot = Object.FindObjectOfType<WGraffitiSpot>();
        // Value 1 marks the first stage as finished, so Tag counts the spot and "1/1" ends the
        // challenge.
        spot.pattern.value = 1;
        system.Tag(spot);
        // Read right after Tag, since the timer stops with the challenge; results and board must
        // show this same time.
        float time = challenge.state.timer;
        Assert.Equal("1/1", challenge.ui.spotCounter.text);
        Assert.False(challenge.state.running || system.countdown);
        Assert.NotNull(challenge.ui.canvas.GetComponentInChildren<WMenu>());

        WQuatadexResults results = Wait<WQuatadexResults>(6f, "no results");
        // Results animate in, so this waits for the menu and for the score formatted by ToMinutes.
        TestGame.RunUntil(() => results.menu.gameObject.activeSelf && results.visual.score.text == WGameStuff.ToMinutes(time), 15f, "the results never showed the time");
        TestGame.Press(results.menu, "Leaderboard");
        WScoreboard board = Wait<WScoreboard>(1f, "no scoreboard");
        // One frame lets the board fill its rows before they are read.
        UnityHost.RunFrames(1);
        Assert.Equal(WGameStuff.ToMinutes(time), board.scoreParams.scoreText[0].text);
        Assert.Equal(board.newScoreColour, board.scoreParams.scoreText[0].color);
        // The run's time is expected at rank 0 under the board's PrefsName key.
        Assert.Equal(time, PlayerPrefs.GetFloat(board.PrefsName(board.name, 0)));

        TestGame.Press(board.endMenu, "Menu");
        TestGame.RunUntil(TestGame.AtMainMenu, 30f, "End never reached the main menu");
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void RaceCheckpointsRefillTheClockAndTheResultsCountThem()
    {
        WQuatadexSystem system = Ride(Challenge(), ChallengeRace.RaceName);
        Assert.Equal(WGame.WGameMode.race, WGame.game.gameMode);
        WQuatadexRace race = system.race;
        // Single throws unless exactly one checkpoint trigger is enabled.
        WObjectiveTrigger active = race.race.triggers.Single(t => t.trigger.enabled);
        UnityHost.RunSeconds(2f);
        Assert.True(system.remainingTime < system.time - 1.9f);

        // Ridden through, the lit checkpoint counts once and refills the clock (each of the rider's
        // colliders enters it), whether the shuffle lights it again or the other.
        bool again = false, other = false;
        WObjectiveTrigger last = null;
        // At most 19 passes; the loop stops once both a repeat and a switch have been seen.
        for (int n = 1; n < 20 && !(again && other); n++)
        {
            // On the first pass last is null, so neither flag can be set.
            again |= active == last;
            other |= last != null && active != last;
            // The rider starts 1.5 below the trigger's centre and 6 back on z, faces +z and drives
            // through it.
            Vector3 at = active.transform.position - new Vector3(0, 1.5f, 0);
            system.rider.Teleport(at + new Vector3(0, 0, -6f));
            system.rider.Rotate(Quaternion.identity);
            UnityHost.Drive("Rider/Move", new Vector2(0, 1));
            // checkpointsHit is a running total, so reaching n means this pass counted.
            TestGame.RunUntil(() => WQuatadexRaceResultsStatic.checkpointsHit >= n, 3f, "the checkpoint was not hit");
            Assert.True(system.remainingTime > system.time - 0.1f);
            // Riding 3 past the trigger's z takes the rider out of it before the next pass.
            TestGame.RunUntil(() => system.rider.transform.position.z > at.z + 3f, 3f, "the rider never rode through");
            UnityHost.Release("Rider/Move");
            // Exactly n means the rider's several colliders counted the checkpoint once.
            Assert.Equal(n, WQuatadexRaceResultsStatic.checkpointsHit);
            Assert.Single(race.race.triggers, t => t.trigger.enabled && t.marker.activeSelf);
            last = active;
            active = race.race.triggers.Single(t => t.trigger.enabled);
        }
        Assert.True(again && other);
        int hits = WQuatadexRaceResultsStatic.checkpointsHit;

        // With no more refills the clock runs out, plus up to 8 seconds for the results to appear.
        WQuatadexRaceResults results = Wait<WQuatadexRaceResults>(system.time + 8f, "no race results");
        float survived = race.state.timer;
        Assert.True(survived > system.time);
        // Race results show two decimals, e.g. 61.5 gives "61.50".
        TestGame.RunUntil(() => results.menu.gameObject.activeSelf && results.visual.score.text == survived.ToString("F2"), 15f, "the results never showed the time");
        Assert.Equal(hits.ToString(), results.visual.tags.text);

        TestGame.Press(results.menu, "Retry");
        TestGame.RunUntil(() => WGame.game.stuff.system != null && WGame.game.stuff.system != system && WGame.game.stuff.system.countdown, 60f, "Retry never restarted the race");
        Assert.Equal(WGame.WGameMode.race, WGame.game.gameMode);
        // The static hit count restarts at 0 with the new race.
        Assert.Equal(0, WQuatadexRaceResultsStatic.checkpointsHit);
        Assert.Empty(UnityHost.Errors);
    }

    /// <summary>The table keeps the ten best; a score of 0 (no run) is not entered and nothing is highlighted.</summary>
    [Fact]
    public void ScoreboardKeepsTenBestAndSkipsAZeroScore()
    {
        TestGame.Boot();
        WScoreboard board = Object.Instantiate(WScoreboard.prefab);
        // Seeds slots 0 to 9 with 100, 90, down to 10.
        for (int i = 0; i < 10; i++) PlayerPrefs.SetFloat(board.PrefsName(board.name, i), 100 - 10 * i);
        Color plain = board.scoreParams.scoreText[0].color;

        board.AddScore(0);
        UnityHost.RunFrames(1);
        Assert.Equal(new float[] { 100, 90, 80, 70, 60, 50, 40, 30, 20, 10 }, board.GetScores());
        Assert.All(board.scoreParams.scoreText, t => Assert.Equal(plain, t.color));

        // 55 lands between 60 and 50 at index 5, pushing 10 off the end.
        board.AddScore(55);
        UnityHost.RunFrames(1);
        Assert.Equal(new float[] { 100, 90, 80, 70, 60, 55, 50, 40, 30, 20 }, board.GetScores());
        Assert.Equal(board.newScoreColour, board.scoreParams.scoreText[5].color);
    }
}
