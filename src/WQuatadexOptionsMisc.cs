/*
 * Holds the language dropdown and translatables for the options screen. LoadSettings fills the
 * dropdown with each translation's display name and restores the saved index from PlayerPrefs,
 * while SaveSettings stores the current game language.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

[System.Serializable]
public class WQuatadexOptionsMisc
{
    public TMP_Dropdown language;
    public static string pp_language = "Options/Language";

    public WTranslatables translatables;

    /// <summary>
    /// Leaves UI mode, sets the language and waits for its data to load. It then retranslates every
    /// translatable with translateOnEnable, the options panel and, in game, the system's
    /// translatables and adventure text, before returning to UI mode.
    /// </summary>
    public static IEnumerator ChangeLanguage(TMP_Dropdown l)
    {
        WGame.game.stuff.SwitchToUI(false, true);
        WLanguage.gameLanguage = l.value;

        yield return WGame.game.StartCoroutine(WGame.game.stuff.GetLanguage(l.value));
        WTranslatables[] translatables = Object.FindObjectsOfType<WTranslatables>();
        foreach (var trans in translatables)
        {
            if (trans.translateOnEnable)
            {
                WTranslations.TranslateAll(trans, language: l.value); //reset all of the other translatables with new language
            }
        }
        WTranslations.TranslateAll(WGame.game.stuff.optionsMenu.menus.misc.translatables, language: l.value); //change language this way;
        if (WGame.game.stuff.system != null)
        {
            WTranslations.TranslateAll(WGame.game.stuff.system.translatables, language: l.value); //change language this way;
            if (WQuatadexAdventure.adventure != null)
                WQuatadexAdventure.adventure.ChangeLanguage();
        }
        WGame.game.stuff.EnableCharLoader(false);

        WGame.game.stuff.SwitchToUI(true, true);
    }

    public void LoadSettings()
    {
        MakeLanguages();
        if (PlayerPrefs.HasKey(pp_language))
        {
            // The saved value is a dropdown index, so it relies on MakeLanguages listing
            // translations in the same order.
            language.value = PlayerPrefs.GetInt(pp_language);
        }
    }

    public void SaveSettings()
    {
        PlayerPrefs.SetInt(pp_language, WLanguage.gameLanguage);
    }

    public void MakeLanguages()
    {
        language.ClearOptions();
        string[] langs = new string[WTranslations.game.translations.Length];
        for (int i = 0; i < langs.Length; i++)
        {
            langs[i] = WTranslations.TranslateText(WTranslations.game.translations[i].displayName);
        }
        language.AddOptions(new List<string>(langs));
    }
}
