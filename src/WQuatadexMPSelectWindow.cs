using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using TMPro;

/// <summary>
/// One player's slot in the multiplayer lobby: its three menus (waiting for a device, rider
/// select, ready), its own event system and UI input module, and the rider it chose. The
/// controller fills playerInput when a device joins, charData and (through
/// WGameStuff.LoadCharacter) character when the rider is selected, and player when the match
/// spawns it.
/// </summary>
public class WQuatadexMPSelectWindow : MonoBehaviour
{
    public MultiplayerEventSystem eventSystem;
    public InputSystemUIInputModule inputModule;
    public PlayerInput playerInput;

    public WMenu deviceSelect;
    public WMenu characterSelect;
    public WMenu ready;

    /// <summary>
    /// One button per rider, in the order of riderData.riders.
    /// </summary>
    public Button[] charButtons;
    public TextMeshProUGUI charName;
    public TextMeshProUGUI charSpecialty;

    public WQuatadexRiderDataRider charData;
    /// <summary>
    /// The loaded rider prefab; null until the selected rider has loaded.
    /// </summary>
    public WRider character;
    public WQuatadexMPSystem player;

    public WQuatadexMPAudioGroup audioGroup;
}

/// <summary>
/// The sound sources of one player of a split-screen match, so that player's effects can be muted
/// apart from the others'. The player's system fills it with its own and its rider's sources.
/// </summary>
[System.Serializable]
public class WQuatadexMPAudioGroup
{
    public List<AudioSource> sources;
    public bool muted = false;

    /// <summary>
    /// Adds every sound source under root; a source already in the group is not added twice, and a
    /// muted group mutes the new ones too.
    /// </summary>
    public void Collect(GameObject root)
    {
        foreach (AudioSource source in root.GetComponentsInChildren<AudioSource>(true))
        {
            if (!sources.Contains(source))
            {
                sources.Add(source);
                source.mute = muted;
            }
        }
    }

    public void Mute(bool mute)
    {
        muted = mute;
        // Sources destroyed with their rider or system are dropped on the way.
        sources.RemoveAll(s => s == null);
        foreach (AudioSource source in sources)
        {
            source.mute = mute;
        }
    }
}
