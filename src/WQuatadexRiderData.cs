/*
 * Shows the icon and model in slot i for each rider that is not locked or has been unlocked.
 * icons.icons and icons.models are indexed by rider position, so each needs at least as many
 * entries as riders.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class WQuatadexRiderData : MonoBehaviour
{
    public WTranslatableField lockedString;
    public List<WQuatadexRiderDataRider> riders;
    public WQuatadexRiderDataIcons icons;
    public void EnableIcons()
    {
        for (int i = 0; i < riders.Count; i++)
        {
            WQuatadexRiderDataRider riderdata = riders[i];
            icons.icons[i].SetActive(!riderdata.locked || riderdata.unlocked);
        }
    }

    public void EnableModels()
    {
        for (int i = 0; i < riders.Count; i++)
        {
            WQuatadexRiderDataRider riderdata = riders[i];
            icons.models[i].SetActive(!riderdata.locked || riderdata.unlocked);
        }
    }
}
