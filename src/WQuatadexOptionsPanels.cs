/*
 * Three serializable option panels save their values to PlayerPrefs under slash-separated keys,
 * restore them and apply them to Unity, each through a LoadSettings and SaveSettings pair. The
 * graphics panel fills the resolution dropdown from Screen.resolutions, restores the saved indices
 * and toggles, and applies them through Screen, QualitySettings and Application. On Android a
 * resolution-scale slider takes the place of the desktop controls. The input panel saves each
 * binding of four rider actions by index, runs interactive rebinding as a coroutine, and keeps
 * flags for camera inversion, touch controls and old controls. The audio panel restores music
 * volume, unlocks songs from saved progress and builds a grid of song buttons with explicit
 * navigation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

[Serializable]
public class WQuatadexOptionsGraphical
{
    public WMenu menu;
    public TMP_Dropdown resolution;
    public Slider resScale;
    public TMP_Dropdown targetFramerate;
    public Toggle fullscreenToggle;
    public Toggle vsyncToggle;

    /// <summary>
    /// These mirror the toggles, and only Fullscreen and VSync update them; SaveSettings writes
    /// these fields, not the toggles.
    /// </summary>
    public bool fullscreen;
    public bool vsync;

    public TMP_Dropdown aa;
    /// <summary>
    /// GetResolutions fills this, and ChangeResolution relies on option i of the resolution
    /// dropdown describing resolutions[i].
    /// </summary>
    private Resolution[] resolutions;
    private List<TMP_Dropdown.OptionData> resOptions;

    /// <summary>
    /// The framerate dropdown value indexes this array, so the option order must match it: option 1
    /// sets a target of 60.
    /// </summary>
    public int[] framerates = { 0, 60, 30 };
    /// <summary>
    /// The anti-aliasing dropdown value indexes this array; option 3 sets 8.
    /// </summary>
    private int[] aaSettings = { 0, 2, 4, 8, 16 };

    /// <summary>
    /// Fullscreen and vsync are stored as ints, resolution and framerate as dropdown indices, and
    /// resolution scale as a float.
    /// </summary>
    public string pp_fullscreen = "Video/Fullscreen";
    public string pp_res = "Video/Resolution";
    public string pp_resScale = "Video/Res Scale";
    public string pp_vsync = "Video/VSync";
    public string pp_framerate = "Video/Target Framerate";

    public void GetResolutions(TMP_Dropdown d)
    {
        resolutions = Screen.resolutions;
        // Entries are appended to the resolution field in Screen.resolutions order. Option i
        // therefore describes resolutions[i] as long as that dropdown starts with no options. An
        // entry reads like "1920x1080 60hz".
        foreach (Resolution r in resolutions)
        {
            resolution.options.Add(new TMP_Dropdown.OptionData(r.width.ToString() + "x" + r.height.ToString() + " " + r.refreshRate.ToString() + "hz"));
        }
        GetNativeResolution(d);
    }

    /// <summary>
    /// Prefixes "(N) " to the entry whose width, height and refresh rate all match
    /// WGameStuff.nativeRes. When no resolution is saved, d.value is set on every pass, so the last
    /// entry of the list ends up selected.
    /// </summary>
    public void GetNativeResolution(TMP_Dropdown d)
    {
        for (int i = 0; i < resolutions.Length; i++)
        {
            Resolution r = resolutions[i];
            if (r.width == WGameStuff.nativeRes.width && r.height == WGameStuff.nativeRes.height && r.refreshRate == WGameStuff.nativeRes.refreshRate)
            {
                resolution.options[i].text = resolution.options[i].text.Insert(0,"(N) ");
            }
            if (!PlayerPrefs.HasKey(pp_res))
            {
                d.value = i;
            }
        }
    }

    public void ChangeResolution(TMP_Dropdown d)
    {
        // This call keeps the current fullscreen field, so when both are applied together
        // Fullscreen has to run first.
        Screen.SetResolution(resolutions[d.value].width, resolutions[d.value].height, fullscreen);
    }

    public void ChangeAA(TMP_Dropdown d)
    {
        QualitySettings.antiAliasing = aaSettings[d.value];
    }

    public void Fullscreen(Toggle t)
    {
        fullscreen = t.isOn;
        Screen.SetResolution(Screen.currentResolution.width,Screen.currentResolution.height, fullscreen);
    }

    public void ChangeFramerate(TMP_Dropdown d)
    {
        Application.targetFrameRate = framerates[d.value];
    }

    public void ChangeResScale(Slider s)
    {
        // Scales both sides between a quarter of the native resolution and all of it, always
        // fullscreen; Mathf.Lerp clamps the slider value to 0–1. With a native size of 1920x1080
        // and a value of 0.5, the width is Lerp(480, 1920, 0.5) = 1200 and the height is Lerp(270,
        // 1080, 0.5) = 675.
        Screen.SetResolution((int)Mathf.Lerp(WGameStuff.nativeRes.width*0.25f, WGameStuff.nativeRes.width, s.value), (int)Mathf.Lerp(WGameStuff.nativeRes.height * 0.25f, WGameStuff.nativeRes.height, s.value),true);
    }

    public void VSync(Toggle t)
    {
        QualitySettings.vSyncCount = (int)WGameStuff.BoolFork(t.isOn,0,1);
        vsync = t.isOn;
    }

    /// <summary>
    /// The resolution list is built before its saved index is restored, so that index refers to a
    /// filled dropdown. GetResolutions also preselects a default when nothing is saved.
    /// </summary>
    public void LoadSettings()
    {
        GetResolutions(resolution);
        // On Android only the scale slider is shown, and the hidden desktop controls keep whatever
        // values they already had.
        if (Application.platform == RuntimePlatform.Android)
        {
            resolution.gameObject.SetActive(false);
            fullscreenToggle.gameObject.SetActive(false);
            vsyncToggle.gameObject.SetActive(false);
            resScale.gameObject.SetActive(true);
            if (PlayerPrefs.HasKey(pp_resScale))
            {
                resScale.value = PlayerPrefs.GetFloat(pp_resScale);
            }
        }
        else
        {
            resScale.gameObject.SetActive(false);
            if (PlayerPrefs.HasKey(pp_res))
            {
                resolution.value = PlayerPrefs.GetInt(pp_res);
            }
            if (PlayerPrefs.HasKey(pp_fullscreen))
            {
                fullscreenToggle.isOn = PlayerPrefs.GetInt(pp_fullscreen) != 0;
            }
            if (PlayerPrefs.HasKey(pp_vsync))
            {
                vsyncToggle.isOn = PlayerPrefs.GetInt(pp_vsync) != 0;
            }
        }
        // The framerate is restored and applied on every platform.
        if (PlayerPrefs.HasKey((pp_framerate)))
        {
            targetFramerate.value = PlayerPrefs.GetInt(pp_framerate);
        }
        // The settings applied here follow the slider's active state, which was set just above.
        if (resScale.gameObject.activeSelf)
        {
            ChangeResScale(resScale);
        }
        else
        {
            // Fullscreen runs before ChangeResolution because ChangeResolution reads the
            // fullscreen field that Fullscreen sets.
            Fullscreen(fullscreenToggle);
            VSync(vsyncToggle);
            ChangeResolution(resolution);
        }
        ChangeFramerate(targetFramerate);
    }

    public void SaveSettings()
    {
        PlayerPrefs.SetInt(pp_fullscreen, (int)WGameStuff.BoolFork(fullscreen, 0, 1));
        PlayerPrefs.SetInt(pp_vsync, (int)WGameStuff.BoolFork(vsync, 0, 1));
        // This is stored as an index into Screen.resolutions, so it restores the same mode only
        // while that list keeps its order.
        PlayerPrefs.SetInt(pp_res, resolution.value);
        PlayerPrefs.SetInt(pp_framerate, targetFramerate.value);
        // The scale is written only while the slider is shown; otherwise any scale stored earlier
        // is left untouched.
        if (resScale.gameObject.activeSelf)
        {
            PlayerPrefs.SetFloat(pp_resScale, resScale.value);
        }
    }
}
[Serializable]
public class WQuatadexOptionsInput
{
    public WMenu menu;
    public WMenu bindingWindow;
    public TextMeshProUGUI actionInfo;
    public TextMeshProUGUI bindingInfo;
    /// <summary>
    /// This is the button that opened the binding window. ChangeBinding reselects it at the end, so
    /// it has to be set before the coroutine starts.
    /// </summary>
    public Button currentlyBinding;
    public bool invertx;
    public bool inverty;
    public Toggle b_invertx;
    public Toggle b_inverty;
    public bool touchControls;
    public Toggle b_touchControls;
    public Toggle b_oldControls;
    public bool inputsChanged;
    /// <summary>
    /// Because this field is static, every instance and any code reading
    /// WQuatadexOptionsInput.oldControls share one value.
    /// </summary>
    static public bool oldControls;

    /// <summary>
    /// These are action paths of the form map/action, looked up in the InputActionAsset.
    /// </summary>
    private string a_jump = "Rider/Jump";
    private string a_dash = "Rider/Dash/Trick/Spray";
    private string a_turn = "Rider/Turn";
    private string a_tag = "Rider/Tag";

    /// <summary>
    /// These are base keys. SaveBinding and LoadBinding append "/" and the binding index to them,
    /// giving keys like "Input/Jump/0".
    /// </summary>
    private string pp_jump = "Input/Jump";
    private string pp_dash = "Input/Dash";
    private string pp_turn = "Input/Turn";
    private string pp_tag = "Input/Tag";

    private string pp_invertx = "Input/Camera/Invert X";
    private string pp_inverty = "Input/Camera/Invert Y";

    private string pp_touch = "Input/Touch Controls";
    private string pp_oldControls = "Input/Old Controls";

    /// <summary>
    /// Lists each control bound to the action as "(device) control", one per line, and skips a
    /// label already present in the text. It then shows the action name alongside.
    /// </summary>
    public void GetActionBindings(InputAction action)
    {
        string s = "";
        foreach (InputControl ic in action.controls)
        {
            string thisBinding = "(" + ic.device.displayName + ") " + ic.displayName;
            if (!s.Contains(thisBinding))
            {
                s += thisBinding + "\n";
            }
        }
        bindingInfo.text = s;
        actionInfo.text = action.name;
    }

    /// <summary>
    /// Runs as a coroutine. It yields every frame until the player presses a control, cancels, or
    /// the 5 second timeout passes.
    /// </summary>
    public System.Collections.IEnumerator ChangeBinding(InputAction action)
    {
        // The Input System rebinds only a disabled action, so the action is disabled here and
        // enabled again at the end.
        action.Disable();
        GetActionBindings(action);
        WMenu.ChangeMenu(bindingWindow);
        // Pointer position, mouse delta and both sticks are excluded so that ordinary movement
        // isn't taken as the new binding. After a match, the operation waits 0.1 seconds for a
        // better one. Moving in the UI or pressing Escape cancels.
        var rebind = action.PerformInteractiveRebinding()
                .WithAction(action)
                .WithTimeout(5)
                .OnMatchWaitForAnother(0.1f)
                .WithBindingGroup("Mouse and Keyboard")
                .WithBindingGroup("Generic Gamepad")
                .WithControlsExcluding("<Mouse>/position")
                .WithControlsExcluding("<Mouse>/delta")
                .WithControlsExcluding("<Gamepad>/leftStick")
                .WithControlsExcluding("<Gamepad>/rightStick")
                .WithCancelingThrough("UI/Move")
                .WithCancelingThrough("<Keyboard>/escape");
        rebind.Start();

        while (!rebind.completed && !rebind.canceled)
        {
            yield return null;
        }
        // Dispose releases the operation's memory. The menu then steps back, focus returns to the
        // rebind button, and the options menu is told that inputs changed.
        rebind.Dispose();
        WMenu.Back();
        WMenu.eventSystem.SetSelectedGameObject(currentlyBinding.gameObject);
        rebind.action.Enable();
        WGame.game.stuff.optionsMenu.Call("inputsChanged");
    }

    /// <summary>
    /// Removes every override so the action's default paths apply again. Saved PlayerPrefs entries
    /// remain until SaveSettings overwrites them.
    /// </summary>
    public void ResetBinding(InputAction binding)
    {
        binding.RemoveAllBindingOverrides();
    }

    public void ResetBindings(InputActionAsset bindings)
    {
        foreach(InputAction action in bindings)
        {
            ResetBinding(action);
        }
    }

    /// <summary>
    /// These setters only update fields; the toggles are set from the fields only in LoadSettings.
    /// </summary>
    public void InvertCameraX(bool enable)
    {
        invertx = enable;
    }

    public void InvertCameraY(bool enable)
    {
        inverty = enable;
    }

    public void EnableTouch(bool enable)
    {
        touchControls = enable;
    }

    /// <summary>
    /// Each flag and its toggle change only when a key exists, so on a first run the inspector
    /// values stay.
    /// </summary>
    public void LoadSettings(InputActionAsset actions)
    {
        LoadBinding(actions[a_jump], pp_jump);
        LoadBinding(actions[a_dash], pp_dash);
        LoadBinding(actions[a_turn], pp_turn);
        LoadBinding(actions[a_tag], pp_tag);
        if (PlayerPrefs.HasKey(pp_invertx))
        {
            invertx = PlayerPrefs.GetInt(pp_invertx) != 0;
            b_invertx.isOn = invertx;
        }
        if (PlayerPrefs.HasKey(pp_inverty))
        {
            inverty = PlayerPrefs.GetInt(pp_inverty) != 0;
            b_inverty.isOn = inverty;
        }
        if (PlayerPrefs.HasKey(pp_touch))
        {
            touchControls = PlayerPrefs.GetInt(pp_touch) != 0;
            b_touchControls.isOn = touchControls;
        }
        if (PlayerPrefs.HasKey(pp_oldControls))
        {
            oldControls = PlayerPrefs.GetInt(pp_oldControls) != 0;
            b_oldControls.isOn = oldControls;
        }
    }

    public void SaveSettings(InputActionAsset actions)
    {
        SaveBinding(actions[a_jump], pp_jump);
        SaveBinding(actions[a_dash], pp_dash);
        SaveBinding(actions[a_turn], pp_turn);
        SaveBinding(actions[a_tag], pp_tag);
        PlayerPrefs.SetInt(pp_invertx, (int)WGameStuff.BoolFork(invertx,0,1));
        PlayerPrefs.SetInt(pp_inverty, (int)WGameStuff.BoolFork(inverty, 0, 1));
        PlayerPrefs.SetInt(pp_touch, (int)WGameStuff.BoolFork(touchControls, 0, 1));
        PlayerPrefs.SetInt(pp_oldControls, (int)WGameStuff.BoolFork(oldControls, 0, 1));
    }

    /// <summary>
    /// Writes effectivePath for every binding of the action by index; that path is the override if
    /// one is applied, otherwise the default path.
    /// </summary>
    public void SaveBinding(InputAction action, string pref)
    {
        for (int i = 0; i < action.bindings.Count; i++)
        {
            PlayerPrefs.SetString(pref + "/" + i.ToString(), action.bindings[i].effectivePath);
        }
    }

    /// <summary>
    /// Applies stored paths back by index. This matches only while the action's bindings keep the
    /// count and order they had when saved. Indices with no stored key keep their current path.
    /// </summary>
    public void LoadBinding(InputAction action, string pref)
    {
        for (int i = 0; i < action.bindings.Count; i++)
        {
            string key = pref + "/" + i.ToString();
            if (PlayerPrefs.HasKey(key))
            {
                string path = PlayerPrefs.GetString(key);
                action.ApplyBindingOverride(i, path);
            }
        }
    }

    public void SetOldControls(bool set)
    {
        oldControls = set;
    }
}

[Serializable]
public class WQuatadexOptionsAudio
{
    /// <summary>
    /// This is the number of buttons per row, and also the index step used for up and down
    /// navigation.
    /// </summary>
    public int songSelectorMaxColumns = 6;
    public WMenu menu;
    public Slider bgmVolume;
    public Button songButtonTemplate;
    public Button lockedSongButtonTemplate;
    /// <summary>
    /// This list persists across calls: entries already present are reused, and new ones are
    /// appended in playlist order.
    /// </summary>
    public List<Button> songButtons;
    public TextMeshProUGUI songTitle;
    public TextMeshProUGUI songArtist;
    /// <summary>
    /// Compared with a song's playlist index so that the song already playing isn't selected again;
    /// nothing here changes it.
    /// </summary>
    public int currentSong;

    public void ChangeVolume(Slider s)
    {
        WGame.game.sound.music.ChangeVolume(s.value);
    }

    /// <summary>
    /// Lays the buttons out as a grid beside the template, then wires explicit navigation in a
    /// second pass. Button 0 gets its own navigation setup at the end.
    /// </summary>
    public void MakeSongButtons()
    {
        RectTransform songButtonTransform = songButtonTemplate.GetComponent<RectTransform>();
        // Spacing is 1.5 times the template size, so a 100x40 template puts buttons 150 apart
        // horizontally and 60 apart vertically.
        float horiSize = songButtonTransform.rect.width * 1.5f;
        float vertSize = songButtonTransform.rect.height * 1.5f;
        int horiIndex = 0;
        int vertIndex = 0;
        int listIndex = 0;

        List<WSong> playlist = WGame.game.sound.music.playlist.playlist;
        for (int i = 0; i < playlist.Count; i++)
		{
            Button button;
            WSong song = playlist[i];
            // A stored button is reused as it is; only new buttons are positioned and given a
            // select listener.
            if (i < songButtons.Count && songButtons[i] != null)
            {
                button = songButtons[i];
            }
            else
            {
                if (song.locked)
                {
                    button = UnityEngine.GameObject.Instantiate<Button>(lockedSongButtonTemplate);
                }
                else
                {
                    button = UnityEngine.GameObject.Instantiate<Button>(songButtonTemplate);
                }
                // The name carries the playlist index, which the select listener parses back to
                // choose the track.
                button.name = listIndex.ToString();
                button.transform.SetParent(songButtonTemplate.transform.parent);
                // Columns run leftward and rows downward from the parent's origin. With 6 columns,
                // the seventh song (i = 6) lands at column 0, row 1, which is (0, -60) for the
                // 100x40 example.
                button.transform.localPosition = Vector3.left * horiSize * horiIndex + Vector3.down * vertSize * vertIndex;
                button.transform.localEulerAngles = Vector3.zero;
                // The template needs an EventTrigger, which each copy inherits. Selecting a
                // button, including through keyboard or gamepad navigation, changes the track.
                var eventTrigger = button.gameObject.GetComponent<UnityEngine.EventSystems.EventTrigger>();
                var entry = new UnityEngine.EventSystems.EventTrigger.Entry();
                entry.eventID = UnityEngine.EventSystems.EventTriggerType.Select;
                entry.callback.AddListener((eventData) => {
                    if (playlist.IndexOf(song) != currentSong)
                    {
                        ChangeTrack(int.Parse(button.name));
                    }
                }
                );
                eventTrigger.triggers.Add(entry);

                songButtons.Add(button);
            }

            horiIndex++;
            if (horiIndex >= songSelectorMaxColumns)
            {
                horiIndex = 0;
                vertIndex++;
            }

            listIndex++;

            // Songs that are locked and not yet unlocked stay visible but can't be clicked.
            if (song.locked && !song.unlocked)
            {
                button.interactable = false;
            }

            button.gameObject.SetActive(true);
        }

        listIndex = 0;

        // Index order runs to the left, so Left goes to the next button (the last wraps to the
        // first) and Right goes to the previous one. Rows are songSelectorMaxColumns apart. Up
        // from the first row, and Down from buttons with nothing below, lead to the template's own
        // Down target.
        for (int i = 0; i < songButtons.Count; i++)
        {
            int currentRow = i / songSelectorMaxColumns;
            var button = songButtons[i];
            Navigation navigation = new Navigation();
            navigation.mode = Navigation.Mode.Explicit;
            if (i == songButtons.Count - 1)
            {
                navigation.selectOnLeft = songButtons[0];
            }
            else
            {
                navigation.selectOnLeft = songButtons[listIndex + 1];
            }

            if (i > 0)
            {
                navigation.selectOnRight = songButtons[listIndex - 1];
            }

            if (currentRow == 0)
            {
                navigation.selectOnUp = songButtonTemplate.navigation.selectOnDown;
            }
            else if (currentRow <= vertIndex)
            {
                navigation.selectOnUp = songButtons[i - songSelectorMaxColumns];
            }

            if (i + songSelectorMaxColumns >= songButtons.Count) {
                navigation.selectOnDown = songButtonTemplate.navigation.selectOnDown;
            }
            else
            {
                navigation.selectOnDown = songButtons[i + songSelectorMaxColumns];
            }

            button.navigation = navigation;
            listIndex++;
        }

        // Button 0 is overwritten last: Left goes to button 1, Right wraps to the last button, and
        // Down goes to the first button of row two if there is one. It has no Up target, and
        // indexing button 1 expects at least two songs.
        Navigation templateNavigation = new Navigation();
        templateNavigation.mode = Navigation.Mode.Explicit;
        templateNavigation.selectOnLeft = songButtons[1];
        templateNavigation.selectOnRight = songButtons[listIndex - 1];
        if (songButtons.Count > songSelectorMaxColumns)
        {
            templateNavigation.selectOnDown = songButtons[songSelectorMaxColumns];
        }
        else
        {
            templateNavigation.selectOnDown = songButtonTemplate.navigation.selectOnDown;
        }
        songButtons[0].navigation = templateNavigation;
    }

    private void ChangeTrack(int track)
    {
        WGame.game.sound.music.PlaySong(track);
    }

    public void LoadSettings()
    {
        // The volume is read under the music player's own key.
        string pp = WGame.game.sound.music.pp_volume;
        if (PlayerPrefs.HasKey(pp))
        {
            bgmVolume.value = PlayerPrefs.GetFloat(pp);
        }

        List<WSong> playlist = WGame.game.sound.music.playlist.playlist;
        for (int i = 0; i < playlist.Count; i++)
        {
            // A locked song counts as unlocked when its adventure key stores 1. GetInt returns 0
            // for a missing key, which leaves the song locked.
            if (playlist[i].locked)
            {
                if (PlayerPrefs.GetInt(WQuatadexAdventure.S_SongGame(i)) == 1)
                {
                    playlist[i].unlocked = true;
                }
            }
        }
        // The slider is applied even when nothing was saved, so the music starts at the slider's
        // default value.
        ChangeVolume(bgmVolume);
        if (!WGame.game.debug.noMusic)
        {
            MakeSongButtons();
        }
    }

    public void SaveSettings()
    {

    }
}
