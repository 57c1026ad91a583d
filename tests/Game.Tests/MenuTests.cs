using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Xunit;

/// <summary>The main menu from the running game: its mode strings and menu stack, the rider choice, quit.</summary>
public class MenuTests
{
    static GameObject Selected => WMenu.eventSystem.currentSelectedGameObject;

    [Fact]
    public void ModesOpenTheirMenusAndBackWalksTheStack()
    {
        WQuatadexMainMenu menu = TestGame.Boot();
        WQuatadexMainMenuElements m = menu.menus;
        UnityHost.RunFrames(2);
        Assert.Same(m.title.firstSelected, Selected);

        // The event system's module moves the selection by the arrow keys and the pad's stick, and
        // presses the selected button by Enter and the pad's South.
        InputSystem.AddDevice<Gamepad>();
        TestGame.Key("<Keyboard>/downArrow");
        Assert.Equal("Challenge", Selected.name);
        TestGame.Stick(new Vector2(0, -1));
        Assert.Equal("Free Ride", Selected.name);
        TestGame.Stick(new Vector2(0, 1));
        TestGame.Key("<Keyboard>/upArrow");
        Assert.Same(m.title.firstSelected, Selected);
        TestGame.Key("<Keyboard>/enter");                  // Adventure: mode_adventure → files
        Assert.Equal(WGame.WGameMode.adventure, WGame.game.gameMode);
        Assert.Same(m.adventure, WMenu.currentMenu);
        Assert.Equal(1f, menu.anim.animator.GetLayerWeight(1));
        TestGame.Key("<Gamepad>/buttonSouth");             // Back: backToMain
        Assert.Same(m.title, WMenu.currentMenu);
        Assert.Equal(0f, menu.anim.animator.GetLayerWeight(1));

        TestGame.Click(m.title, "Challenge");              // mode_challenge → toRiders → backToLevel
        TestGame.Click(Build.First(m.challenge));
        Assert.Same(m.riders, WMenu.currentMenu);
        Assert.False(m.challenge.gameObject.activeSelf);
        TestGame.Click(m.riders, "Back");
        Assert.Same(m.challenge, WMenu.currentMenu);
        Assert.Equal(WGame.WGameMode.challenge, WGame.game.gameMode);
        TestGame.Click(m.challenge, "Back");

        TestGame.Click(m.title, "Multiplayer");            // mode_mp
        Assert.Same(m.multiplayer.menu.mode, WMenu.currentMenu);
        TestGame.Click(m.multiplayer.menu.mode, "Back");   // back
        Assert.Same(m.title, WMenu.currentMenu);

        // MenuUpdate gives a lost selection back to the open menu's first item.
        WMenu.eventSystem.SetSelectedGameObject(null);
        UnityHost.RunFrames(1);
        Assert.Same(m.title.firstSelected, Selected);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void OnlyUnlockedRidersAreOfferedAndTheChosenOneRides()
    {
        WQuatadexMainMenu menu = TestGame.Boot();
        WQuatadexRiderDataIcons v = menu.riderDataVisuals;
        Assert.Equal(new[] { true, true, true, true, false, false, false, false }, v.icons.Select(i => i.activeSelf));

        TestGame.Click(menu.menus.title, "Free Ride");     // mode_free, toRiders
        Assert.Equal(WGame.WGameMode.free, WGame.game.gameMode);
        Assert.Same(menu.menus.riders, WMenu.currentMenu);
        TestGame.Click(v.icons[2].GetComponent<Button>()); // r_jae
        Assert.Equal("Jae", v.details.name.text);
        Assert.Equal(2, menu.anim.animator.GetInteger("Rider"));
        Assert.True(v.audioSources[2].isPlaying);

        TestGame.Click(menu.menus.riders, "Previous");     // r_prev steps back from the rider picked
        Assert.Same(v.icons[1], Selected);
        Assert.Equal("Zinnie", v.details.name.text);       // the panel shows the selected rider
        TestGame.Click(v.icons[3].GetComponent<Button>()); // r_nns, the last offered
        TestGame.Click(menu.menus.riders, "Next");         // r_next wraps to the first
        Assert.Same(v.icons[0], Selected);
        TestGame.Click(menu.menus.riders, "Next");
        Assert.Equal("Zinnie", v.details.name.text);
        TestGame.Click(Build.First(menu.menus.riders));    // r_select: Zinnie rides in the level
        TestGame.RunUntil(() => !WGame.game.loading && WGame.game.stuff.system != null, 40f, "the level never started");
        Assert.Same(WGame.game.scenes.level, WGame.game.scenes.current);
        Assert.Equal(GameBuilder.RiderPrefabPaths[1], PrefabOf(WGame.game.spCharacter));
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void ARiderUnlockedPastALockedOneIsTheOneThatRides()
    {
        TestGame.Fresh();
        PlayerPrefs.SetInt(WQuatadexAdventure.S_RiderGame(5), 1);   // a save that unlocked Rodrat I, not Anne
        WQuatadexMainMenu menu = TestGame.Boot(keepPrefs: true);
        WQuatadexRiderDataIcons v = menu.riderDataVisuals;
        Assert.True(v.icons[5].activeSelf);
        Assert.False(v.icons[4].activeSelf);

        TestGame.Click(menu.menus.title, "Free Ride");
        TestGame.Click(menu.menus.riders, "Previous");     // the last offered rider is Rodrat I
        Assert.Same(v.icons[5], Selected);
        TestGame.Click(Build.First(menu.menus.riders));
        TestGame.RunUntil(() => !WGame.game.loading && WGame.game.stuff.system != null, 40f, "the level never started");
        Assert.Equal(GameBuilder.RiderPrefabPaths[5], PrefabOf(WGame.game.spCharacter));
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void QuitEndsTheRun()
    {
        WQuatadexMainMenu menu = TestGame.Boot();
        TestGame.Click(menu.menus.title, "Quit");
        Assert.False(menu.menus.title.gameObject.activeSelf);
        TestGame.RunUntil(() => UnityHost.QuitRequested, 5f, "the game never quit");
        Assert.True(UnityEngine.SceneManagement.SceneManager.GetSceneByName(GameBuilder.LoadingName).isLoaded);
    }

    static string PrefabOf(WRider rider) =>
        GameBuilder.RiderPrefabPaths.First(p => Resources.Load<WRider>(p) == rider);
}
