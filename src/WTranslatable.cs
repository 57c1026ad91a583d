/*
 * Maps a key to a localized string by looking it up in the shared WTranslations.game tables,
 * either the global table or the scene table. WTranslatable holds a TextMeshPro field and can fill
 * it when enabled through WTranslations.TranslateField. WTranslatableField only holds a key and
 * returns the text. Lookups need WTranslations.game set by Init and a loaded table.
 */
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;

public class WTranslatable : MonoBehaviour
{
    public TextMeshProUGUI textField;
    public string stringKey;
    public bool useSceneStrings;
    public bool translateOnEnable;

    /// <summary>
    /// The key's position in the keys list selects the entry at the same position in the strings
    /// array, since GetStrings builds both in parallel.
    /// </summary>
    public static string Translate(WTranslatable t, bool scene = false, int language = -1)
    {
        if (language == -1) language = WLanguage.gameLanguage;

        string newString = "";
        var stringHolder = scene ? WTranslations.game.sceneStrings : WTranslations.game.strings;
        // A key missing from the table gives an empty string.
        int index = stringHolder.keys.IndexOf(t.stringKey);
        if (index > -1) newString = stringHolder.strings[index];
        return newString;
    }

    public void OnEnable()
    {
        // Fills the field only when both the flag is set and a field is assigned.
        if (translateOnEnable && textField != null) WTranslations.TranslateField(this, useSceneStrings);
    }
}

[System.Serializable]
public class WTranslatableField
{
    public string stringKey;

    public string Translate(bool scene = false, int language = -1)
    {
        if (language == -1) language = WLanguage.gameLanguage;

        string newString = "";
        var stringHolder = scene ? WTranslations.game.sceneStrings : WTranslations.game.strings;
        // A missing key gives an empty string.
        int index = stringHolder.keys.IndexOf(stringKey);
        if (index > -1) newString = stringHolder.strings[index];
        return newString;
    }
}
