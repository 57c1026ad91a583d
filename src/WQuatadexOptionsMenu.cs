/*
 * Routes button strings and widget callbacks from the options screen to the graphical, input,
 * audio and misc panels, and opens their submenus through WMenu. Settings are saved either panel
 * by panel or all at once, each followed by Back. Rebinding runs as a coroutine that picks the
 * action asset from the action path prefix and suspends the UI pause action while a gameplay
 * system exists.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using TMPro;

public class WQuatadexOptionsMenu : MonoBehaviour
{
    public WGame game;
    public WMenu menu;
    public WQuatadexOptionsMenus menus;
    public WQuatadexSystem system;
    public bool optionsLoaded = false;

    public void Call(string call)
    {
        switch (call)
        {
            case "back":
                WMenu.Back();
                break;
            // Saves all four panels before returning.
            case "save":
                SaveSettings();
                WMenu.Back();
                break;
            case "sound":
                WMenu.ChangeMenu(menus.sound.menu);
                break;
            case "graphical":
                WMenu.ChangeMenu(menus.graphical.menu);
                break;
            case "credits":
                WMenu.ChangeMenu(menus.credits);
                break;
            case "bindings":
                WMenu.ChangeMenu(menus.bindings.menu);
                break;
            case "graphical_save":
                menus.graphical.SaveSettings();
                WMenu.Back();
                break;
            case "sound_save":
                menus.sound.SaveSettings();
                WMenu.Back();
                break;
            case "bindings_save":
                menus.bindings.SaveSettings(game.stuff.riderInput);
                WMenu.Back();
                break;
            case "sound1":
                game.sound.PlayUniversalSound(0);
                break;
            case "sound2":
                game.sound.PlayUniversalSound(1);
                break;
            case "sound3":
                game.sound.PlayUniversalSound(2);
                break;
            case "sound4":
                game.sound.PlayUniversalSound(3);
                break;
            // Accepted but does nothing.
            case "inputsChanged":
                break;
            default: break;
        }
    }

    public void ChangeVolume(Slider s)
    {
        menus.sound.ChangeVolume(s);
    }

    public void ChangeResScale(Slider s)
    {
        menus.graphical.ChangeResScale(s);
    }

    public void ChangeResolution(TMP_Dropdown d)
    {
        menus.graphical.ChangeResolution(d);
    }

    public void Fullscreen(Toggle t)
    {
        menus.graphical.Fullscreen(t);
    }

    public void VSync(Toggle t)
    {
        menus.graphical.VSync(t);
    }

    public void ChangeFramerate(TMP_Dropdown d)
    {
        menus.graphical.ChangeFramerate(d);
    }

    public void ChangeAA(TMP_Dropdown d)
    {
        menus.graphical.ChangeAA(d);
    }

    public void ChangeLanguage(TMP_Dropdown d)
    {
        // Runs the static language switch as a coroutine on this behaviour.
        StartCoroutine(WQuatadexOptionsMisc.ChangeLanguage(d));
    }

    public void ChangeBinding(string action)
    {
        StartCoroutine(DoChangeBinding(action));
    }

    /// <summary>
    /// A path containing "Music/" uses the music asset, "UI/" uses the UI asset, and anything else
    /// uses the rider asset. Pause stays disabled until the bindings panel's coroutine finishes, so
    /// pressing a pause key during rebinding is captured rather than pausing.
    /// </summary>
    IEnumerator DoChangeBinding(string action)
    {
        if (system != null)
        {
            WGame.game.stuff.uiInput["UI/Pause"].Disable(); //remove any pause functionality
        }
        InputActionAsset binds = game.stuff.riderInput;
        if (action.Contains("Music/"))
        {
            binds = game.sound.music.inputActions;
        }
        else if (action.Contains("UI/"))
        {
            binds = game.stuff.uiInput;
        }
        yield return StartCoroutine(menus.bindings.ChangeBinding(binds.FindAction(action)));
        if (system != null)
        {
            WGame.game.stuff.uiInput["UI/Pause"].Enable(); //enable any pause functionality
        }
    }

    public void SetBindingButton(Button button)
    {
        menus.bindings.currentlyBinding = button;
    }

    public void ResetBindings()
    {
        menus.bindings.ResetBindings(game.stuff.riderInput);
    }

    public void InvertCameraX(Toggle t)
    {
        menus.bindings.InvertCameraX(t.isOn);
    }

    public void InvertCameraY(Toggle t)
    {
        menus.bindings.InvertCameraY(t.isOn);
    }

    public void OldControls(Toggle t)
    {
        menus.bindings.SetOldControls(t.isOn);
    }

    public void EnableTouch(Toggle t)
    {
        // With no gamepad connected, touch is forced on regardless of the toggle.
        if (Gamepad.all.Count <= 0)
            t.isOn = true;
        menus.bindings.EnableTouch(t.isOn);
    }

    /// <summary>
    /// Panels load in the same order SaveSettings writes them.
    /// </summary>
    public void LoadSettings()
    {
        menus.graphical.LoadSettings();
        menus.sound.LoadSettings();
        menus.bindings.LoadSettings(game.stuff.riderInput);
        menus.misc.LoadSettings();
    }

    public void SaveSettings()
    {
        menus.graphical.SaveSettings();
        menus.sound.SaveSettings();
        menus.bindings.SaveSettings(game.stuff.riderInput);
        menus.misc.SaveSettings();
    }

    public void SelectCurrentSong()
    {
        StartCoroutine(WaitTilDoneSelecting());
    }

    /// <summary>
    /// EventSystem refuses a new selection while one is in progress, so this waits frame by frame
    /// before selecting the current song's button.
    /// </summary>
    IEnumerator WaitTilDoneSelecting()
    {
        while (WMenu.eventSystem.alreadySelecting)
        {
            yield return null;
        }
        WMenu.eventSystem.SetSelectedGameObject(menus.sound.songButtons[menus.sound.currentSong].gameObject);
    }

    public void NextSong() //use music's methods i guess
    {
        WGame.game.sound.music.PlayNext();
    }

    public void PreviousSong()
    {
        WGame.game.sound.music.PlayPrevious();
    }
}

[System.Serializable]
public class WQuatadexOptionsMenus
{
    public WQuatadexOptionsGraphical graphical;
    public WQuatadexOptionsInput bindings;
    public WQuatadexOptionsAudio sound;
    public WQuatadexOptionsMisc misc;
    public WMenu credits;
}
