/*
 * Shows one credits entry by translating its title and credits into two text elements.
 */
using UnityEngine;
using TMPro;

[System.Serializable]
public class WQuatadexCreditsCard : MonoBehaviour
{
    //card stuff
    public TextMeshProUGUI title;
    public TextMeshProUGUI credits;


    public void Display(WQuatadexCreditsCardData data)
    {
        WTranslations.TranslateField(title, data.title, true, -1);
        WTranslations.TranslateField(credits, data.credits, true, -1);
    }
}
