using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the game as example/ starts it: a fresh stand-in, PlayerPrefs in a folder of the test's
/// own, the example's builders, the start scene, then frames until the main menu is up. Also what
/// every test class does with it: the level and main-menu checks, finding things by name, pressing
/// and clicking buttons, standing the rider in a trigger.
/// </summary>
public static class TestGame
{
    public static string PrefsFolder;

    static (FieldInfo field, object value)[] gameStatics;

    /// <summary>A new host with nothing loaded, the game's statics as a new process has them (the test order is not fixed), PlayerPrefs empty unless <paramref name="keepPrefs"/>.</summary>
    public static void Fresh(bool keepPrefs = false)
    {
        UnityHost.Reset();
        gameStatics ??= typeof(WGame).Assembly.GetTypes().SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            .Where(f => !f.IsLiteral && !f.IsInitOnly && !f.DeclaringType.ContainsGenericParameters).Select(f => (f, f.GetValue(null))).ToArray();
        foreach (var (field, value) in gameStatics) field.SetValue(null, value is Array a ? a.Clone() : value);
        if (!keepPrefs || PrefsFolder == null)
        {
            PrefsFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
        }
        Application.persistentDataPath = PrefsFolder;
    }

    /// <summary>
    /// Boots to the main menu; <paramref name="keepPrefs"/> keeps the previous run's saved settings,
    /// and <paramref name="built"/> changes the start scene just built (or what later scenes and
    /// files hold) before its first frame.
    /// </summary>
    public static WQuatadexMainMenu Boot(bool keepPrefs = false, Action built = null)
    {
        Fresh(keepPrefs);
        GameBuilder.Register();
        GameBuilder.Boot();
        built?.Invoke();
        RunUntil(AtMainMenu, 30f, "the main menu never opened");
        return UnityEngine.Object.FindObjectOfType<WQuatadexMainMenu>();
    }

    /// <summary>From the main menu: the mode, rider 0 and "r_select", as the menu's buttons send them, then frames until the rider rides the level.</summary>
    public static WQuatadexSystem Ride(WQuatadexMainMenu menu, string mode = "mode_free")
    {
        menu.Call(mode);
        menu.Call("r_nat");
        menu.Call("r_select");
        RunUntil(InLevel, 30f, "the rider never spawned");
        return WGame.game.stuff.system;
    }

    /// <summary>Runs frames until the condition holds, failing the test after <paramref name="seconds"/>.</summary>
    public static void RunUntil(Func<bool> condition, float seconds, string what)
    {
        Assert.True(UnityHost.RunUntil(condition, seconds), what);
    }

    /// <summary>Nothing loading, the main menu's scene current, its menu object there and one of its menus open.</summary>
    public static bool AtMainMenu() =>
        !WGame.game.loading && WGame.game.scenes.current == WGame.game.scenes.mainMenu && WMenu.currentMenu != null && UnityEngine.Object.FindObjectOfType<WQuatadexMainMenu>() != null;

    /// <summary>A level's system is up with its rider, and nothing is loading.</summary>
    public static bool InLevel() => WGame.game.stuff.system != null && WGame.game.stuff.system.rider != null && !WGame.game.loading;

    /// <summary>The first object of that type and name.</summary>
    public static T Named<T>(string name) where T : Component => UnityEngine.Object.FindObjectsOfType<T>().First(c => c.name == name);

    /// <summary>The button of that name under <paramref name="under"/>, inactive ones included.</summary>
    public static Button ButtonNamed(Component under, string name) => under.GetComponentsInChildren<Button>(true).First(b => b.name == name);

    /// <summary>A pointer click on the button, sent through the current event system, and nothing else (no press, no frame).</summary>
    public static void Press(Button b) => ExecuteEvents.Execute(b.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);

    /// <summary>Presses the button of that name under <paramref name="under"/>.</summary>
    public static void Press(Component under, string name) => Press(ButtonNamed(under, name));

    /// <summary>A left click as the UI gives it: the press selects, the click presses; then a frame.</summary>
    public static void Click(Component c)
    {
        PointerEventData e = new PointerEventData(WMenu.eventSystem);
        ExecuteEvents.Execute(c.gameObject, e, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(c.gameObject, e, ExecuteEvents.pointerClickHandler);
        UnityHost.RunFrames(1);
    }

    /// <summary>Clicks the button (or toggle) of that name under the menu.</summary>
    public static void Click(WMenu menu, string name) =>
        Click(menu.GetComponentsInChildren<Selectable>(true).First(s => s.name == name));

    /// <summary>A key or pad button pressed for a frame, then let go for longer than the UI's repeat time.</summary>
    public static void Key(string control)
    {
        UnityHost.PressControl(control);
        UnityHost.RunFrames(1);
        UnityHost.ReleaseControl(control);
        UnityHost.RunSeconds(0.15f);
    }

    /// <summary>The pad's left stick pushed for a frame (up, down, left or right), then let go as Key does.</summary>
    public static void Stick(Vector2 direction)
    {
        UnityHost.DriveControl("<Gamepad>/leftStick", direction);
        UnityHost.RunFrames(1);
        UnityHost.ReleaseControl("<Gamepad>/leftStick");
        UnityHost.RunSeconds(0.15f);
    }

    /// <summary>Puts the rider on the ground (y = 0) under the thing: inside its trigger.</summary>
    public static void StandAt(WRider rider, Component thing) =>
        rider.Teleport(new Vector3(thing.transform.position.x, 0, thing.transform.position.z));
}
