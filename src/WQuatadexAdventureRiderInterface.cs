using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using TMPro;

//handles rider switching and rider stats display with UI icons
[System.Serializable]
public class WQuatadexAdventureRiderInterface
{
    //rider icon stuff
    public WQuatadexRiderData riderData; //this holds all the data, including rider stats, unlocks etc
    public WQuatadexRiderDataIcons riderIcons; //this is a copy of the data, but with instantiated UI
    public List<WQuatadexRiderDataRider> availableRiders;

    //icon loading
    public Coroutine loadingRider;

    public WMenu riderMenu;

    //cover
    public Animator hider;
    public Image hiderSymbol;

    public int selectedRider; //the rider's index in the list of ALL riders (not the wonly available)

    public WQuatadexStartPoint respawnPoint;

    /// <summary>
    /// Position in availableRiders, and also the index into riderData.icons.icons. It is kept apart
    /// from selectedRider, which indexes the full rider list.
    /// </summary>
    int touchRider = 0;

    //grabs the rider data and assigns the icons to it
    public void GetRiderData()
    {
        // Must run before GetRiders or ChangeRider, because both go through riderData.icons set
        // here.
        riderData = WGame.game.stuff.riderData;
        riderData.icons = riderIcons;
    }

    //enables the icons and returns every rider that is not locked (or has been unlocked)
    public List<WQuatadexRiderDataRider> GetRiders()
    {
        List<WQuatadexRiderDataRider> retRiders = new List<WQuatadexRiderDataRider>();

        riderData.EnableIcons();
        
        WQuatadexRiderDataRider rider;
        for (int i = 0; i < riderData.riders.Count; i++)
        {
            rider = riderData.riders[i];
            // A rider is available when it was never locked, or when it is locked but has since
            // been unlocked.
            if(rider.locked == false || rider.unlocked == true)
            {
                retRiders.Add(rider);
            }
        }

        return retRiders;
    }

    //changes the rider icon to the given rider
    public void ChangeRider(int r)
    {
        selectedRider = r;
        // r indexes riderData.riders, not availableRiders.
        touchRider = availableRiders.IndexOf(riderData.riders[r]);
        riderData.icons.ChangeRider(riderData.riders, riderData.riders[r]);
    }

    //changes to the previous (or next) available rider for the rider menu
    public void ChangeRider(bool prev)
    {
        if (prev == true)
        {
            touchRider -= 1;
        }
        else
        {
            touchRider += 1;
        }

        // Bounded to the available list, since icons are looked up by the same position.
        touchRider = WGameStuff.WraparoundClamp(touchRider, 0, availableRiders.Count-1);
        // Moves UI focus to the icon rather than calling ChangeRider directly.
        WMenu.eventSystem.SetSelectedGameObject(riderData.icons.icons[touchRider]);
    }

    public void Riders(bool enable)
    {
        riderData.icons.Enable(enable);
    }
}
