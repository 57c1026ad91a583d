/*
 * Keeps a menu history for single play plus one per player for multiplayer. Open records the
 * current menu in the history, makes itself current and, for real menus, selects firstSelected
 * after a delay. Back closes the current menu and reopens the last recorded one with back set, so
 * it is not recorded again, then pops it. Init must run first: it fetches the shared event system
 * and creates the per-player history lists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

public class WMenu : MonoBehaviour
{
    /// <summary>
    /// Per-player arrays are indexed by player number and sized to the maximum player count.
    /// </summary>
    public static MultiplayerEventSystem[] mpEventSystems = new MultiplayerEventSystem[WQuatadexMultiplayer.maxPlayers];
    public GraphicRaycaster raycaster;
    public static EventSystem eventSystem;
    public GameObject firstSelected;

    public static WMenu currentMenu;
    public static List<WMenu> previousMenus;
    public static WMenu[] mpCurrentMenus = new WMenu[WQuatadexMultiplayer.maxPlayers];
    public static List<WMenu>[] mpPreviousMenus = new List<WMenu>[WQuatadexMultiplayer.maxPlayers];

    public float interactionDelay;

    public bool isMenu = true;
    public bool noAutoSelect;

    public WMenu[] subMenus;

    public static void Init()
    {
        eventSystem = WGame.game.stuff.eventSystem;
        for (int m = 0; m < mpPreviousMenus.Length; m++)
        {
            mpPreviousMenus[m] = new List<WMenu>();
        }
    }

    public static void Clear()
    {
        eventSystem.SetSelectedGameObject(null);
        for (int p = 0; p < mpEventSystems.Length; p++)
        {
            ClearMP(p);
        }
        
        currentMenu = null;
        previousMenus.Clear();
    }

    public static void ClearMP(int which)
    {
        // Bounds checks make an out-of-range player index a no-op.
        if (mpEventSystems.Length > which)
        {
            if (mpEventSystems[which] != null)
            {
                mpEventSystems[which].SetSelectedGameObject(null);
            }
        }
        if (mpCurrentMenus.Length > which)
        {
            mpCurrentMenus[which] = null;
        }
        if (mpPreviousMenus.Length > which)
        {
            mpPreviousMenus[which].Clear();
        }
    }

    /// <summary>
    /// Reselects firstSelected whenever nothing is selected, unless noAutoSelect is set, and
    /// forgets the current menu once its object is inactive in the hierarchy, e.g. when a parent is
    /// disabled.
    /// </summary>
    public static void MenuUpdate()
    {
        if (currentMenu != null)
        {
            if (!currentMenu.noAutoSelect && eventSystem.currentSelectedGameObject == null)
            {
                eventSystem.SetSelectedGameObject(currentMenu.firstSelected);
            }

            if (!currentMenu.gameObject.activeInHierarchy)
            {
                eventSystem.SetSelectedGameObject(null);
                currentMenu = null;
            }
        }
    }

    public void Open(bool back = false)
    {
        gameObject.SetActive(true);

        if (isMenu)
        {
            // Only menus get delayed selection and raycaster enabling; non-menu panels just become
            // active.
            StartCoroutine(OpenDelay(interactionDelay));
        }

        if (!back)
        {
            // Pushes null when nothing was open; Back then only closes this one.
            previousMenus.Add(currentMenu);
        }

        currentMenu = this;
    }

    public void OpenMP(int player, bool back = false)
    {
        gameObject.SetActive(true);

        if (isMenu)
        {
            StartCoroutine(OpenDelayMP(player, interactionDelay));
        }

        if (!back)
        {
            // Same as Open, but against the given player's own history and current menu.
            mpPreviousMenus[player].Add(mpCurrentMenus[player]);
        }
        mpCurrentMenus[player] = this;
    }

    IEnumerator OpenDelayMP(int player, float delay)
    {
        // Selection is cleared at once so nothing is usable during the delay.
        mpEventSystems[player].SetSelectedGameObject(null);

        // Realtime wait, so it still ends while the time scale is zero.
        yield return new WaitForSecondsRealtime(delay);

        // Setting a selection while the event system is mid-selection is rejected, so this waits
        // for it to finish.
        yield return new WaitUntil(() => !mpEventSystems[player].alreadySelecting);

        mpEventSystems[player].SetSelectedGameObject(firstSelected);

        if (raycaster != null)
        {
            raycaster.enabled = true;
        }
    }

    IEnumerator OpenDelay(float delay)
    {
        // Same sequence as OpenDelayMP, on the shared event system.
        eventSystem.SetSelectedGameObject(null);

        yield return new WaitForSecondsRealtime(delay);

        yield return new WaitUntil(() => !eventSystem.alreadySelecting);

        eventSystem.SetSelectedGameObject(firstSelected);

        if (raycaster != null)
        {
            raycaster.enabled = true;
        }
    }

    /// <summary>
    /// Closes sub-menus recursively before hiding itself; the raycaster is turned off only for
    /// menus.
    /// </summary>
    public void Close()
    {
        if (subMenus != null)
        {
            foreach (WMenu sub in subMenus)
            {
                sub.Close();
            }
        }

        gameObject.SetActive(false);

        if (isMenu)
        {
            if (raycaster != null)
            {
                raycaster.enabled = false;
            }
        }
    }

    /// <summary>
    /// Needs a current menu and a non-empty history; otherwise this throws. A null entry (nothing
    /// was open before) leaves no menu open.
    /// </summary>
    public static void Back()
    {
        currentMenu.Close();
        if (previousMenus[previousMenus.Count - 1] != null) previousMenus[previousMenus.Count - 1].Open(true);
        previousMenus.RemoveAt(previousMenus.Count - 1);
    }

    public static void BackMP(int player)
    {
        mpCurrentMenus[player].Close();
        // Same as Back for one player's stack; needs a current menu and a non-empty history for
        // that player.
        if (mpPreviousMenus[player][mpPreviousMenus[player].Count - 1] != null) mpPreviousMenus[player][mpPreviousMenus[player].Count - 1].Open(true);
        mpPreviousMenus[player].RemoveAt(mpPreviousMenus[player].Count - 1);
    }

    /// <summary>
    /// Because to.Open records the closed menu, a later Back returns to it.
    /// </summary>
    public static void ChangeMenu(WMenu to)
    {
        if (currentMenu != null)
	    {
            currentMenu.Close();
	    }
        to.Open();
    }
}
