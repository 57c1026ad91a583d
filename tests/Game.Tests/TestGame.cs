using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as example/ starts it: a fresh stand-in, PlayerPrefs in a folder of the test's
/// own, the example's builders, the start scene, then frames until the main menu is up.
/// </summary>
public static class TestGame
{
    public static string PrefsFolder;

    /// <summary>A new host with nothing loaded, PlayerPrefs empty unless <paramref name="keepPrefs"/>.</summary>
    public static void Fresh(bool keepPrefs = false)
    {
        UnityHost.Reset();
        if (!keepPrefs || PrefsFolder == null)
        {
            PrefsFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        }
        Application.persistentDataPath = PrefsFolder;
    }

    /// <summary>Boots to the main menu; <paramref name="keepPrefs"/> keeps the previous run's saved settings.</summary>
    public static WQuatadexMainMenu Boot(bool keepPrefs = false)
    {
        Fresh(keepPrefs);
        GameBuilder.Register();
        GameBuilder.Boot();
        Assert.True(UnityHost.RunUntil(() => WMenu.currentMenu != null && !WGame.game.loading, 30f), "the main menu never opened");
        return UnityEngine.Object.FindObjectOfType<WQuatadexMainMenu>();
    }

    /// <summary>From the main menu: the mode, rider 0 and "r_select", as the menu's buttons send them, then frames until the rider rides the level.</summary>
    public static WQuatadexSystem Ride(WQuatadexMainMenu menu, string mode = "mode_free")
    {
        menu.Call(mode);
        menu.Call("r_nat");
        menu.Call("r_select");
        RunUntil(() => WGame.game.stuff.system != null && WGame.game.stuff.system.rider != null && !WGame.game.loading, 30f, "the rider never spawned");
        return WGame.game.stuff.system;
    }

    /// <summary>Runs frames until the condition holds, failing the test after <paramref name="seconds"/>.</summary>
    public static void RunUntil(Func<bool> condition, float seconds, string what)
    {
        Assert.True(UnityHost.RunUntil(condition, seconds), what);
    }
}
