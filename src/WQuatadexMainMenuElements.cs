/*
 * Groups the title, mode, rider and multiplayer menus and the save slot entries.
 */
using UnityEngine;

[System.Serializable]
public class WQuatadexMainMenuElements
{
    public WMenu title;
    public WMenu adventure;
    public WMenu challenge;
    public WQuatadexMainMenuMultiplayer multiplayer;
    public WMenu riders;
    public WQuatadexFile[] files;
}
