using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>Touch controls in a level: a finger on the example's on-screen buttons (SystemPrefab.TouchButtons).</summary>
public class TouchTests
{
    [Fact]
    public void AFingerOnTheJumpButtonJumpsAndTapsATrickAndPauseOrAPadHidesTheButtons()
    {
        WQuatadexMainMenu menu = TestGame.Boot();
        WQuatadexOptionsMenu o = WGame.game.stuff.optionsMenu;
        TestGame.Click(menu.menus.title, "Options");
        TestGame.Click(o.menu, "Controls");
        TestGame.Click(o.menus.bindings.menu, "Touch Controls");      // no pad: touch controls on
        WQuatadexSystem s = TestGame.Ride(menu);
        WRider r = s.rider;
        GameObject touch = s.ui.touchInput;
        Vector2 jump = SystemPrefab.TouchButtons.First(b => b.action == "Jump").centre;
        Assert.True(touch.activeInHierarchy && s.ui.touchRaycaster.enabled);

        UnityHost.TouchDown(jump);
        TestGame.RunUntil(() => r.state.state == WRider.s_inAir, 0.5f, "the finger on the jump button never jumped the rider");
        UnityHost.TouchUp();
        UnityHost.RunFrames(2);
        Assert.Equal("", s.HUD.trick.text);
        UnityHost.TouchDown(jump);                                     // in the air, a tap of it is a trick
        UnityHost.RunFrames(4);
        UnityHost.TouchUp();
        UnityHost.RunFrames(1);
        Assert.Equal(WRider.s_inAir, r.state.state);
        Assert.Contains(s.HUD.trick.text, r.handling.tricks.grabs.Select(t => t.name));

        UnityHost.Tap("UI/Pause");
        UnityHost.RunFrames(2);
        Assert.False(touch.activeInHierarchy || s.ui.touchRaycaster.enabled);
        TestGame.Press(s.ui.pauseMenu, "Continue");
        Assert.True(touch.activeInHierarchy && s.ui.touchRaycaster.enabled);

        InputSystem.AddDevice<Gamepad>();                              // with a pad, touch controls can be off
        UnityHost.Tap("UI/Pause");
        UnityHost.RunFrames(2);
        TestGame.Click(s.ui.pauseMenu, "Options");
        TestGame.Click(o.menu, "Controls");
        TestGame.Click(o.menus.bindings.menu, "Touch Controls");
        TestGame.Press(s.ui.pauseMenu, "Continue");
        Assert.False(o.menus.bindings.touchControls || touch.activeInHierarchy || s.ui.touchRaycaster.enabled);
        Assert.Empty(UnityHost.Errors);
    }
}
