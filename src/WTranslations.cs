/*
 * Loads localized strings from Resources text assets into parallel key and text tables, and offers
 * static helpers that look up a key and write the result into TextMeshPro fields. Init sets the
 * static game instance, restores the saved language index from PlayerPrefs (0 if none) and then
 * waits on WGame's GetLanguage coroutine. GetStrings fills either the global table or the scene
 * table. Each table has its own loader, whose loading flag AreStringsLoaded reports. Static
 * lookups read game, so Init must run first.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.SceneManagement;
using System;

public class WTranslations : MonoBehaviour
{
    /// <summary>
    /// Splits each entry into its key and its text.
    /// </summary>
    public static string separator = "###";

    /// <summary>
    /// One loader per table, so a scene load and a global load report their progress separately.
    /// </summary>
    WLocaleLoader localeLoader = new WLocaleLoader();
    WLocaleLoader sceneLocaleLoader = new WLocaleLoader();

    public WTranslation[] translations;

    /// <summary>
    /// Shared instance read by every static lookup.
    /// </summary>
    public static WTranslations game;
    public WLanguageStrings strings;

    public string currentSceneFile;

    public WLanguageStrings sceneStrings;

    public static IEnumerator Init()
    {
        game = WGame.game.stuff.translations;

        if (PlayerPrefs.HasKey(WQuatadexOptionsMisc.pp_language))
        {
            WLanguage.gameLanguage = PlayerPrefs.GetInt(WQuatadexOptionsMisc.pp_language);
        }
        else
        {
            WLanguage.gameLanguage = 0;
        }
        
        yield return WGame.game.StartCoroutine(WGame.game.stuff.GetLanguage(WLanguage.gameLanguage));
    }

    /// <summary>
    /// Skips null components and components without a text field, since TranslateField writes to
    /// t.textField directly.
    /// </summary>
    public static void TranslateAll(WTranslatables ts, bool scene = false, int language = -1)
    {
        if (language == -1) language = WLanguage.gameLanguage;

        foreach (var t in ts.translatables)
        {
            if (t != null && t.textField != null)
            {
                TranslateField(t, scene, language);
            }
        }
    }

    public static void TranslateField(WTranslatable t, bool scene = false, int language = -1)
    {
        t.textField.text = TranslateText(t, scene, language);
    }

    public static void TranslateField(TextMeshProUGUI field, WTranslatableField t, bool scene = false, int language = -1)
    {
        field.text = TranslateText(t, scene, language);
    }

    public static string TranslateText(WTranslatableField t, bool scene = false, int language = -1)
    {
        if (language == -1) language = WLanguage.gameLanguage;

        string newString = "";
        var stringHolder = scene ? game.sceneStrings : game.strings;
        int index = stringHolder.keys.IndexOf(t.stringKey);
        if (index > -1) //make sure the string exists
        {
            newString = stringHolder.strings[index];
        }
        return newString;
    }

    public static string TranslateText(WTranslatable t, bool scene = false, int language = -1)
    {
        if (language == -1) language = WLanguage.gameLanguage;

        string newString = "";
        var stringHolder = scene ? game.sceneStrings : game.strings;
        int index = stringHolder.keys.IndexOf(t.stringKey);
        if (index > -1) //make sure the string exists
        {
            newString = stringHolder.strings[index];
        }
        return newString;
    }

    /// <summary>
    /// Replaces every "XXXX" in the translated text, e.g. "Level XXXX" with value "3" gives "Level
    /// 3". A missing key leaves the field empty.
    /// </summary>
    public static void TranslateFieldWithValue(TextMeshProUGUI field, WTranslatableField t, string value, bool scene = false, int language = -1)
    {
        if (language == -1) language = WLanguage.gameLanguage;

        TranslateField(field, t, scene, language);

        field.text = field.text.Replace("XXXX", value);
    }

    public static void TranslateFieldWithValue(WTranslatable t, string value, bool scene = false, int language = -1)
    {
        if (language == -1) language = WLanguage.gameLanguage;

        TranslateField(t, scene, language);

        t.textField.text = t.textField.text.Replace("XXXX", value);
    }

    /// <summary>
    /// Same lookup as TranslateText, returning an empty string when the key is absent.
    /// </summary>
    public static string FindString(WTranslatableField t, bool scene = false, int language = -1)
    {
        if (language == -1) language = WLanguage.gameLanguage;

        var stringHolder = scene ? game.sceneStrings : game.strings;
        int index = stringHolder.keys.IndexOf(t.stringKey);
        if (index > -1) //make sure the string exists
        {
            return stringHolder.strings[index];
        }
        return "";
    }

    public IEnumerator GetStrings(string asset, bool scene = false)
    {
        // Clearing first means scene lookups find nothing until the new scene table is built.
        if (scene) ClearSceneStrings();

        //load from file
        var loader = scene ? sceneLocaleLoader : localeLoader;
        loader.loading = true;
        loader.loader = Resources.LoadAsync("Locales/" + asset);

        // Yields each frame until the asynchronous Resources load finishes.
        yield return new WaitUntil(() => loader.loader.isDone);

        TextAsset textAsset = (TextAsset)loader.loader.asset;

        // With no asset found, the table keeps its previous contents, or stays cleared for a scene
        // load, and the loading flag is still reset below.
        if (textAsset != null)
        {
            char c = char.Parse("§");

            // Each entry starts after a § mark, so the piece before the first mark is skipped.
            // This is why the loop starts at 1 and the array holds Length-1 items. For example,
            // "x§a###Hi§b###Bye" gives keys [a, b] and texts [Hi, Bye].
            string[] txts = textAsset.text.Split(c);

            var newStrings = new string[txts.Length - 1];

            var keys = new List<string>();

            for (int i = 1; i < txts.Length; i++)
            {
                // Entry format is key###text. Empty pieces are dropped, so an entry of one piece gets
                // an empty text (an empty entry an empty key too); a text containing ### keeps only
                // its first piece.
                var x = txts[i].Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries);
                keys.Add(x.Length > 0 ? x[0].Trim() : "");
                newStrings[i - 1] = x.Length > 1 ? x[1].Trim() : "";
            }

            if (scene)
            {
                // A new object replaces the table, so keys and strings always stay the same
                // length.
                sceneStrings = new WLanguageStrings(keys, newStrings);
            }
            else
            {
                strings = new WLanguageStrings(keys, newStrings);
            }
        }

        loader.loading = false;
    }

    public void ClearSceneStrings()
    {
        // Leaves an empty scene table, so HasStrings returns false until a reload.
        sceneStrings.keys.Clear();
        sceneStrings.strings = new string[0];
    }

    public bool AreStringsLoaded(bool scene)
    {
        // Also true before any load has started, because loading starts as false.
        return !(scene ? sceneLocaleLoader : localeLoader).loading;
    }
}

[System.Serializable]
public class WTranslation
{
    public string name;
    public WTranslatableField displayName;
    public string dir;
}

[System.Serializable]
public class WLanguageStrings
{
    public List<string> keys;
    public string[] strings;

    public WLanguageStrings(List<string> k, string[] s)
    {
        keys = k;
        strings = s;
    }

    public bool HasStrings()
    {
        return keys.Count > 0;
    }
}

[System.Serializable]
public class WLanguage
{
    public string name;
    [TextArea]public string text;
    /// <summary>
    /// Index of the selected language, shared by all lookups and set in Init.
    /// </summary>
    public static int gameLanguage;
}

[System.Serializable]
public class WTextLanguage
{
    public string name;
    [TextArea] public string text;
}

/// <summary>
/// Per-table load state; loading stays true only while GetStrings waits on its request.
/// </summary>
public class WLocaleLoader
{
    public ResourceRequest loader;
    public Coroutine coroutine;
    public bool loading;
}
