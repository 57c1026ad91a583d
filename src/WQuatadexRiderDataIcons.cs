/*
 * Shows a chosen rider's details in a panel. ChangeRider fills the name, specialty, colour, symbol
 * and four stat bars from a WQuatadexRiderDataRider, fires an animator trigger, and sends "sound1"
 * through Call to the main menu and to the adventure, whichever are assigned.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class WQuatadexRiderDataIcons : MonoBehaviour
{
    public WQuatadexMainMenu mainMenu;
    public WQuatadexAdventure adventure;
    public GameObject[] icons;
    public GameObject[] models;
    public AudioSource[] audioSources;
    public WQuatadexRiderDataAnim details;
    public Animator animator;

    public void Call(string call)
    {
        if (mainMenu != null)
        {
            mainMenu.Call(call);
        }
        if (adventure != null)
        {
            adventure.Call(call);
        }
    }

    public void ChangeRider(List<WQuatadexRiderDataRider> riders, WQuatadexRiderDataRider rider)
    {
        Animate("Rider Name");
        WTranslations.TranslateField(details.name, rider.charName, false, -1);

        WTranslations.TranslateField(details.specialty, rider.specialty, false, -1);
        details.name.color = rider.colour;

        details.symbol.sprite = rider.symbol;
        // The symbol is drawn at half its texture-rect size. For example, a 128x64 sprite rect
        // gives a 64x32 image.
        details.symbol.rectTransform.sizeDelta = rider.symbol.textureRect.size * 0.5f;

        details.symbol.color = rider.colour;

        details.speed.fillAmount = rider.speed;
        details.power.fillAmount = rider.power;
        details.tricks.fillAmount = rider.tricks;
        details.graffiti.fillAmount = rider.graffiti;

        Call("sound1");
    }

    public void Animate(string trig)
    {
        // The trigger name gets a "Triggers/" prefix, so "Rider Name" becomes "Triggers/Rider
        // Name".
        animator.SetTrigger("Triggers/" + trig);
    }

    public void Enable(bool enable)
    {
        details.parent.SetActive(enable);
    }
}
