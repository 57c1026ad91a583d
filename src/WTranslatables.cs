/*
 * Translates a group of WTranslatable components on enable, each looked up in the global,
 * non-scene table.
 */
using UnityEngine;
using TMPro;

public class WTranslatables : MonoBehaviour
{
    public WTranslatable[] translatables;
    public bool translateOnEnable;

    public void OnEnable()
    {
        if (translateOnEnable)
        {
            foreach (var t in translatables)
            {
                WTranslations.TranslateField(t);
            }
        }
    }
}
