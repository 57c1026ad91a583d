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
    /// The language argument is resolved but never used; the text always comes from whichever table
    /// is currently loaded.
    /// </summary>
    public static string Translate(WTranslatable t, bool scene = false, int language = -1)
    {
        if (language == -1) language = WLanguage.gameLanguage;

        string newString = "";
        var stringHolder = scene ? WTranslations.game.sceneStrings : WTranslations.game.strings;
        // Unlike TranslateText, this does no existence check: a key missing from the table gives
        // IndexOf -1 and an out-of-range exception.
        newString = stringHolder.strings[stringHolder.keys.IndexOf(t.stringKey)];
        return newString;
    }

    public void OnEnable()
    {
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
        // A missing key makes IndexOf return -1, so this indexing throws instead of returning an
        // empty string.
        newString = stringHolder.strings[stringHolder.keys.IndexOf(stringKey)];
        return newString;
    }
}
