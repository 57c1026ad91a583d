/*
 * Drives the options menu through the running game: each test boots, opens the options with
 * OpenOptions, changes one sub-menu and saves it. Checks read the live engine settings, input
 * actions, music source and PlayerPrefs right after the change. Each test then requires
 * UnityHost.Errors to be empty and boots again with keepPrefs: true, so its second half proves the
 * saved values are read back and applied on a fresh start.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

/// <summary>The options menu from the running game: graphics, controls, music and language, each kept for the next start.</summary>
public class OptionsTests
{
    /// <summary>Down the title to "Options" by the arrow key, and Enter.</summary>
    static WQuatadexOptionsMenu OpenOptions(WQuatadexMainMenu menu)
    {
        // Key presses move the current selection, so this waits up to one second for something to
        // be selected and fails with "nothing selected" otherwise.
        TestGame.RunUntil(() => WMenu.eventSystem.currentSelectedGameObject != null, 1f, "nothing selected");
        // Five down presses from the title menu's starting selection reach Options; the assertion
        // below catches any change in that order.
        for (int i = 0; i < 5; i++) TestGame.Key("<Keyboard>/downArrow");
        TestGame.Key("<Keyboard>/enter");
        Assert.Same(WGame.game.stuff.optionsMenu.menu, WMenu.currentMenu);
        return WGame.game.stuff.optionsMenu;
    }

    [Fact]
    public void GraphicsAreAppliedSavedAndAppliedAgainOnTheNextStart()
    {
        WQuatadexOptionsMenu o = OpenOptions(TestGame.Boot());
        WQuatadexOptionsGraphical g = o.menus.graphical;
        // The added gamepad gives the stick and buttonSouth a device; the stick moves the
        // selection one entry down to Sound and back up.
        InputSystem.AddDevice<Gamepad>();
        TestGame.Stick(new Vector2(0, -1));
        Assert.Equal("Sound", WMenu.eventSystem.currentSelectedGameObject.name);
        TestGame.Stick(new Vector2(0, 1));
        TestGame.Key("<Gamepad>/buttonSouth");           // Graphics
        // Each entry is width, height and " 60hz"; the "(N) " marker is stripped before comparing
        // with Screen.resolutions, and the next line shows that index 3, the last of four, carries
        // it.
        Assert.Equal(Screen.resolutions.Select(r => r.width + "x" + r.height + " 60hz"), g.resolution.options.Select(x => x.text.Replace("(N) ", "")));
        Assert.Equal("(N) 1920x1080 60hz", g.resolution.options[3].text);
        Assert.Equal(3, g.resolution.value);               // nothing saved: the last mode
        Assert.False(g.resScale.gameObject.activeSelf);     // the scale is Android's

        TestGame.Click(g.menu, "Fullscreen");             // windowed keeps the screen's size, then a mode is picked
        // Index 0 is the 1280x720 mode, applied windowed because Fullscreen was just switched off.
        g.resolution.value = 0;
        TestGame.Click(g.menu, "VSync");
        g.targetFramerate.value = 2;
        g.aa.value = 2;
        Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
        // VSync off gives a vSyncCount of 0, frame rate option 2 gives 30, and anti-aliasing
        // option 2 gives 4 samples.
        Assert.Equal((0, 30, 4), (QualitySettings.vSyncCount, Application.targetFrameRate, QualitySettings.antiAliasing));
        TestGame.Click(Build.First(g.menu));              // graphical_save
        Assert.Same(o.menu, WMenu.currentMenu);
        // The resolution is saved as the dropdown index, not as width and height.
        Assert.Equal(0, PlayerPrefs.GetInt("Video/Resolution"));

        Assert.Empty(UnityHost.Errors);
        // After the reboot, g is fetched again from the new game's options menu.
        TestGame.Boot(keepPrefs: true);
        g = WGame.game.stuff.optionsMenu.menus.graphical;
        Assert.Equal((0, false, false), (g.resolution.value, g.fullscreenToggle.isOn, g.vsyncToggle.isOn));
        Assert.Equal((1280, 720, false), (Screen.width, Screen.height, Screen.fullScreen));
        Assert.Equal((0, 30), (QualitySettings.vSyncCount, Application.targetFrameRate));
    }

    [Fact]
    public void ARebindTakesTheNextKeyAndEscapeKeepsIt()
    {
        WQuatadexOptionsMenu o = OpenOptions(TestGame.Boot());
        WQuatadexOptionsInput b = o.menus.bindings;
        InputAction jump = WGame.game.stuff.riderInput["Rider/Jump"];
        TestGame.Click(o.menu, "Controls");

        TestGame.Click(b.menu, "Jump");                    // the binding window waits for a control
        Assert.Same(b.bindingWindow, WMenu.currentMenu);
        // The key stays held until the bindings menu is current again, within two seconds, and is
        // released only then.
        UnityHost.PressControl("<Keyboard>/j");
        TestGame.RunUntil(() => WMenu.currentMenu == b.menu, 2f, "the rebind never ended");
        UnityHost.ReleaseControl("<Keyboard>/j");
        // effectivePath takes any binding override into account, so this sees the rebind on
        // whichever binding of the action took it.
        Assert.Contains("<Keyboard>/j", jump.bindings.Select(x => x.effectivePath));
        Assert.Equal("Jump", WMenu.eventSystem.currentSelectedGameObject.name);
        // Snapshot compared after the cancelled rebind and again after the reboot.
        string[] bound = jump.bindings.Select(x => x.effectivePath).ToArray();

        TestGame.Click(b.menu, "Jump");                    // a rebind cancelled with Escape
        UnityHost.PressControl("<Keyboard>/escape");
        TestGame.RunUntil(() => WMenu.currentMenu == b.menu, 2f, "Escape never cancelled the rebind");
        UnityHost.ReleaseControl("<Keyboard>/escape");
        // The cancelled rebind leaves every binding as it was, and the action ends enabled.
        Assert.Equal(bound, jump.bindings.Select(x => x.effectivePath));
        Assert.True(jump.enabled);

        // One click each flips the four toggles, and all read true afterwards.
        foreach (string t in new[] { "Invert X", "Invert Y", "Touch Controls", "Old Controls" }) TestGame.Click(b.menu, t);
        Assert.True(b.invertx && b.inverty && b.touchControls && WQuatadexOptionsInput.oldControls);
        TestGame.Click(Build.First(b.menu));              // bindings_save
        Assert.Same(o.menu, WMenu.currentMenu);

        // oldControls is static and would outlive the reboot, so it is cleared first; its true
        // value after the boot can then only come from the saved prefs.
        WQuatadexOptionsInput.oldControls = false;
        Assert.Empty(UnityHost.Errors);
        TestGame.Boot(keepPrefs: true);
        b = WGame.game.stuff.optionsMenu.menus.bindings;
        Assert.Equal(bound, WGame.game.stuff.riderInput["Rider/Jump"].bindings.Select(x => x.effectivePath));
        Assert.True(b.b_invertx.isOn && b.b_inverty.isOn && b.b_touchControls.isOn && b.b_oldControls.isOn);
        Assert.True(b.invertx && b.inverty && b.touchControls && WQuatadexOptionsInput.oldControls);
    }

    [Fact]
    public void MusicPlaysThePickedSongSkipsLockedOnesAndKeepsItsVolume()
    {
        WQuatadexOptionsMenu o = OpenOptions(TestGame.Boot());
        WQuatadexOptionsAudio s = o.menus.sound;
        WMusic music = WGame.game.sound.music;
        TestGame.Click(o.menu, "Sound");
        Assert.Equal("Kickflip Sunrise", s.songTitle.text);
        // The third song's button is disabled in a fresh save, as that song is locked.
        Assert.Equal(new[] { true, true, false }, s.songButtons.Select(x => x.interactable));

        TestGame.Click(s.songButtons[1]);                  // selecting a song plays it
        // Title, artist and current index 1 all follow the picked button, and the music source
        // plays that clip.
        Assert.Equal(("Rail Grind", "Quatadex", 1), (s.songTitle.text, s.songArtist.text, s.currentSong));
        Assert.True(music.source.isPlaying);
        Assert.Equal("Rail Grind", music.source.clip.name);
        TestGame.Click(s.songButtons[2]);                  // a locked song cannot be picked
        Assert.Equal(1, s.currentSong);
        TestGame.Click(s.menu, "Next Song");               // past the locked song, round to the first
        Assert.Equal("Kickflip Sunrise", s.songTitle.text);
        // From index 0, previous gives index 1 again: only songs 0 and 1 of the three are
        // unlocked.
        TestGame.Click(s.menu, "Previous Song");
        Assert.Equal("Rail Grind", s.songTitle.text);

        s.bgmVolume.value = 0.4f;
        // The slider sets the music volume as it moves, before any save.
        Assert.Equal(0.4f, music.source.volume);
        TestGame.Click(Build.First(s.menu));              // sound_save
        // The unlock is written straight into PlayerPrefs after the sound save, under the key
        // S_SongGame builds for song 2, so only the reboot can bring it into the menu.
        PlayerPrefs.SetInt(WQuatadexAdventure.S_SongGame(2), 1);   // a save that unlocked the third song

        Assert.Empty(UnityHost.Errors);
        TestGame.Boot(keepPrefs: true);
        s = WGame.game.stuff.optionsMenu.menus.sound;
        Assert.Equal(0.4f, s.bgmVolume.value);
        Assert.Equal(0.4f, WGame.game.sound.music.source.volume);
        Assert.True(s.songButtons[2].interactable);

        // A playlist exactly as long as a row: the first song's down leaves the grid as the others' do.
        TestGame.Boot(built: () => WGame.game.stuff.optionsMenu.menus.sound.songSelectorMaxColumns = StartScenes.Songs.Length);
        // The built callback set the column limit to the song count, so every button sits in one
        // row.
        s = WGame.game.stuff.optionsMenu.menus.sound;
        Assert.Equal(StartScenes.Songs.Length, s.songButtons.Count);
        Assert.Same(s.songButtonTemplate.navigation.selectOnDown, s.songButtons[0].navigation.selectOnDown);
        Assert.Same(s.songButtons[1], s.songButtons[0].navigation.selectOnLeft);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void LanguageSwitchesEveryTextAndTheNextStartBootsInIt()
    {
        WQuatadexMainMenu menu = TestGame.Boot();
        // Inactive children are searched too, and the text is picked by stringKey so it can be
        // read again after the switch.
        WTranslatable adventure = menu.menus.title.GetComponentsInChildren<WTranslatable>(true).First(t => t.stringKey == "menu_adventure");
        Assert.Equal("Adventure", adventure.textField.text);
        WQuatadexOptionsMenu o = OpenOptions(menu);
        TMPro.TMP_Dropdown language = o.menus.misc.language;
        Assert.Equal(new[] { "English", "Español" }, language.options.Select(x => x.text));
        Assert.Equal("Options", o.menus.misc.translatables.translatables[0].textField.text);

        language.value = 1;
        // Waits up to two seconds for gameLanguage 1 with both AreStringsLoaded(false) and
        // AreStringsLoaded(true) true.
        TestGame.RunUntil(() => WLanguage.gameLanguage == 1 && WGame.game.stuff.AreStringsLoaded(false) && WGame.game.stuff.AreStringsLoaded(true), 2f, "the language never loaded");
        UnityHost.RunFrames(1);
        Assert.Equal("Opciones", o.menus.misc.translatables.translatables[0].textField.text);
        TestGame.Click(o.menu, "Save");                    // save, back to the title
        Assert.Same(menu.menus.title, WMenu.currentMenu);
        Assert.Equal("Aventura", adventure.textField.text);
        // The language is saved as its dropdown index.
        Assert.Equal(1, PlayerPrefs.GetInt("Options/Language"));

        Assert.Empty(UnityHost.Errors);
        menu = TestGame.Boot(keepPrefs: true);
        Assert.Equal(1, WLanguage.gameLanguage);
        Assert.Equal("Aventura", menu.menus.title.GetComponentsInChildren<WTranslatable>(true).First(t => t.stringKey == "menu_adventure").textField.text);
        Assert.Equal(1, WGame.game.stuff.optionsMenu.menus.misc.language.value);
    }
}
