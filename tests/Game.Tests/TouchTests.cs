using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.OnScreen;
using Xunit;

/// <summary>Touch controls in a level: a finger on the example's on-screen buttons and stick (SystemPrefab.TouchButtons, TouchStick).</summary>
public class TouchTests
{
    [Fact]
    public void AFingerOnTheJumpButtonJumpsAndTapsATrickAndPauseOrAPadHidesTheButtons()
    {
        WQuatadexMainMenu menu = TestGame.Boot();
        WQuatadexOptionsMenu o = WGame.game.stuff.optionsMenu;
        WQuatadexOptionsInput b = o.menus.bindings;
        Assert.Equal(0, Gamepad.all.Count);                              // no pad: none until a level shows the touch controls
        TestGame.Click(menu.menus.title, "Options");
        TestGame.Click(o.menu, "Controls");
        TestGame.Click(b.menu, "Touch Controls");                       // touch controls on
        TestGame.Click(b.menu, "Touch Controls");                       // and, with no pad, off is refused
        Assert.True(b.touchControls && b.b_touchControls.isOn);
        TestGame.Click(Build.First(b.menu));                             // bindings_save
        Assert.Equal(1, PlayerPrefs.GetInt("Input/Touch Controls"));
        WQuatadexSystem s = TestGame.Ride(menu);
        WRider r = s.rider;
        GameObject touch = s.ui.touchInput;
        Vector2 jump = SystemPrefab.TouchButtons.First(t => t.action == "Jump").centre;
        Assert.True(touch.activeInHierarchy && s.ui.touchRaycaster.enabled && Gamepad.all.Count == 1);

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
        TestGame.RunUntil(() => r.state.state == WRider.s_onGround, 3f, "the rider never landed");

        // The stick: a finger put on it and moved forward rides forward, full tilt dashes in the dash windows.
        Vector2 stick = SystemPrefab.TouchStick, range = new Vector2(SystemPrefab.TouchStickRange, 0);
        UnityHost.TouchDown(stick);
        UnityHost.RunFrames(1);
        UnityHost.TouchDown(stick + new Vector2(0, SystemPrefab.TouchStickRange * 2));
        UnityHost.RunSeconds(1.5f);
        Assert.True(r.state.speed > 12f && r.transform.position.z > 8f, "the stick forward only reached " + r.state.speed);
        TestGame.RunUntil(() => r.state.dash > 0, 3f, "full tilt never dashed in a dash window");
        UnityHost.TouchDown(stick + range);                            // to the right: the rider steers right
        UnityHost.RunSeconds(0.5f);
        Assert.True(r.transform.forward.x > 0.3f && r.rigidBody.velocity.x > 5f, "the stick to the right did not turn the rider right");
        UnityHost.TouchUp();                                           // lifted, the stick goes back to centre
        UnityHost.RunFrames(2);
        Assert.Equal(stick, ((RectTransform)touch.GetComponentInChildren<OnScreenStick>().transform).anchoredPosition);
        Assert.Equal(Vector3.zero, r.vinput.movement.axes);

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
        TestGame.Click(b.menu, "Touch Controls");
        TestGame.Press(s.ui.pauseMenu, "Continue");
        Assert.False(b.touchControls || touch.activeInHierarchy || s.ui.touchRaycaster.enabled);
        Assert.Empty(UnityHost.Errors);
    }
}
