// The challenge and checkpoint-race pieces: the race level (a second level whose WQuatadexScene
// forces race mode: the example level's layout, with its WRace and objective triggers), the results
// screens the two modes instantiate when they end (WQuatadexResults for the challenge, with the
// "leaderboard" that opens the main menu's WScoreboard; WQuatadexRaceResults for the race) and the
// challenge's target. Blank placeholders stand for the art.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static class ChallengeRace
{
  /// <summary>The race level's scene name (WGame.scenes.additional, after the tutorial).</summary>
  public const string RaceName = "Race";

  /// <summary>Adds the race level's scene entry to <paramref name="game"/> and registers its builder.</summary>
  public static void RaceLevel(WGame game)
  {
    UnityHost.RegisterScene(RaceName, () => LevelScene.Make(false));
    WQuatadexScene race = StartScenes.Scene(RaceName, "Level", isLevel: true);
    race.level.forceMode = true;
    race.level.mode = WGame.WGameMode.race;
    game.scenes.additional = new List<WQuatadexScene>(game.scenes.additional) { race }.ToArray();
  }

  /// <summary>Gives the system prefab's challenge and race their results screens; sets the challenge's target.</summary>
  public static void Modes(WQuatadexSystem system)
  {
    // No menu of the game picks a challenge target: -1 is the rules' own "every spot chain of the level".
    WQuatadexChallengeRules.challengeTargetStatic = -1;
    system.challenge.prefabs.results = UnityHost.Asset(() => Results("Challenge Results", false));
    system.race.prefabs.results = UnityHost.Asset(() => Results("Race Results", true));
  }

  /// <summary>
  /// A results screen. Its animator runs on real time (the game's time is ramping to 0 behind it);
  /// its clip, the default state, counts the time up (Score), plays a sound and opens the menu.
  /// The challenge's menu offers the leaderboard, both offer retry and the main menu.
  /// </summary>
  static GameObject Results(string name, bool race)
  {
    GameObject g = Build.Canvas(name).gameObject;
    Animator anim = Build.Animator(g);
    anim.updateMode = AnimatorUpdateMode.UnscaledTime;
    UnityHost.RegisterAnimationEvent(anim, "", 0.5f, "Score");
    UnityHost.RegisterAnimationEvent(anim, "", 0.5f, "Sound", 0);
    UnityHost.RegisterAnimationEvent(anim, "", 1.5f, "OpenMenu");
    WQuatadexResultsAnim visual = new WQuatadexResultsAnim { anim = anim, score = Build.LegacyText("Time", g.transform) };
    WSoundEffect[] sounds = { Build.Sound(name + " Score", 1f) };
    AudioSource source = Build.Source(g);

    WMenu menu;
    if (race)
    {
      WQuatadexRaceResults r = g.AddComponent<WQuatadexRaceResults>();
      visual.tags = Build.LegacyText("Checkpoints", g.transform);
      menu = Build.Menu("Results Menu", g.transform, "Retry", Build.Call(r, "Call", "timeo_retry"));
      Build.Button("Main Menu", menu.transform, Build.Call(r, "Call", "timeo_menu"));
      r.visual = visual;
      r.menu = menu;
      r.sounds = sounds;
      r.audioSource = source;
    }
    else
    {
      WQuatadexResults r = g.AddComponent<WQuatadexResults>();
      menu = Build.Menu("Results Menu", g.transform, "Leaderboard", Build.Call(r, "Call", "leaderboard"));
      Build.Button("Retry", menu.transform, Build.Call(r, "Call", "timeo_retry"));
      Build.Button("Main Menu", menu.transform, Build.Call(r, "Call", "timeo_menu"));
      r.visual = visual;
      r.menu = menu;
      r.sounds = sounds;
      r.audioSource = source;
    }
    return g;
  }
}
