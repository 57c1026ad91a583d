/*
 * Holds the serialized UI pieces of an adventure mode: a mission list panel with eased scrolling
 * and clear-point tallies, a HUD that reacts to mission events, and references to menus and
 * dialogue. The list panel eases its scrollbar toward a target value on each Update call, and list
 * selection or a mouse drag sets that target. The HUD pairs an Animator trigger named "Triggers/"
 * plus an action with a sound chosen from sounds by index, and can point an arrow at a target
 * transform.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

#region Save
[System.Serializable]
public class WQuatadexAdventureMissions
{
    public int clearPoints;
    
    [Space]
    public GameObject missionListParent;
    public Scrollbar missionListScrollbar;
    public WQuatadexListMission listItemPrefab;

    [Space]
    public TextMeshProUGUI missionCounter;
    public TextMeshProUGUI clearPointCounter;
    public TextMeshProUGUI spotCounter;

    [Space]
    public List<WQuatadexListMission> listItems;
    
    private float targetScroll;
    public float scrollSpeed = 0.2f;
    public void Update()
    {
        // The owner must call Update every frame; a factor of 0.2 closes 20% of the remaining gap
        // per call, so moving from 0 toward 1 gives 0.2, then 0.36, then 0.488.
        missionListScrollbar.value = Mathf.Lerp(missionListScrollbar.value, targetScroll, scrollSpeed);
    }

    #region Functions
    public void OnSelectInList(int mission, int totalMissions)
    {
        // Maps a list index to a scroll value, e.g. mission 0 of 10 gives 1 and mission 5 gives
        // 0.5.
        targetScroll = 1f - (float) mission / totalMissions;
    }
    public void Scroll(float value)
    {
        Event e = Event.current;
        // The target changes only during a mouse drag in the current IMGUI event; with no current
        // event, nothing changes.
        if (e != null)
        {

            if (e.type == EventType.MouseDrag)
            {
                targetScroll = value;
            }
        }
    }
    public int GetTotalClearPoints(List<WQuatadexMission> missions, List<WGraffitiSpot> spots, bool includeLocked = false)
    {
        int clear = 0;
        foreach (WQuatadexMission m in missions)
        {
            // With includeLocked, every mission counts; otherwise only missions whose price is at
            // most the current clearPoints count.
            if (includeLocked || clearPoints >= m.price)
            {
                clear += m.clearPoints;
            }
        }

        foreach (WGraffitiSpot g in spots)
        {
            // Each spot adds a flat 10, so missions worth 30 and 50 plus 3 spots total 110 when
            // both missions count.
            clear += 10;
        }

        return clear;
    }
    public bool ClearPointCheck(List<WQuatadexMission> missions, List<WGraffitiSpot> spots)
    {
        // True once current points reach the full total from every mission, locked ones included,
        // plus all spots.
        return clearPoints >= GetTotalClearPoints(missions, spots, true);
    }
    public bool AllClearCheck(int clearedMissions, List<WQuatadexMission> missions)
    {
        return clearedMissions >= missions.Count;
    }
    /// <summary>
    /// Comparison for List.Sort: orders by ascending price, then ascending clearPoints, then name.
    /// </summary>
    public int ByPrice(WQuatadexMission m1, WQuatadexMission m2)
    {
        if (m1.price == m2.price)
        {
            if (m1.clearPoints == m2.clearPoints)
            {
                return m1.name.CompareTo(m2.name);
            }

            return m1.clearPoints.CompareTo(m2.clearPoints);
        }


        return m1.price.CompareTo(m2.price);
    }

    public WTranslatableField unlockAt;
    public WTranslatableField lockedString;
    #endregion
}

[System.Serializable]
public class WQuatadexAdventureHUD
{
    #region Data
    public Animator anim;
    
    [Space]
    public TextMeshProUGUI missionText;
    public Transform missionArrow;
    public Transform missionArrowTarget;
    public WTranslatableField joinedText;
    public TextMeshProUGUI joinedMessage;
    
    [Space]
    public TextMeshProUGUI missionTime;
    public TextMeshProUGUI spotCounter;

    [Space]
    public AudioSource audioSource;
    public WSoundEffect[] sounds;

    //Constants
    public const int s_missionStart = 0;
    public const int s_missionClear = 1;
    public const int s_missionFailed = 2;
    public const int s_newMissions = 3;
    public const int s_allClear = 4;
    #endregion

    #region Functions
    public void MissionStart()
    {
        PlaySound(s_missionStart);
    }
    public void MissionClear()
    {
        Action("OK");
        EnableArrow(false);
        PlaySound(s_missionClear);
    }
    public void MissionFailed()
    {
        Action("Failed");
        EnableArrow(false);
        PlaySound(s_missionFailed);
    }
    public void NewMissions()
    {
        Action("New Missions");
        PlaySound(s_newMissions);
    }

    /// <summary>
    /// Puts the rider's translated name into the joined message before firing the trigger, and
    /// reuses the new-missions sound.
    /// </summary>
    public void UnlockRider(WQuatadexRiderDataRider character)
    {
        WTranslations.TranslateFieldWithValue(joinedMessage, joinedText, character.charName.Translate());
        Action("Joined");
        PlaySound(s_newMissions);
    }

    public void EnableArrow(bool enable)
    {
        missionArrow.gameObject.SetActive(enable);
    }
    public void UpdateArrow()
    {
        // Each call turns the arrow's forward axis toward the target, but only while the arrow is
        // visible and has a target.
        if (missionArrow.gameObject.activeSelf && missionArrowTarget != null)
        {
            missionArrow.LookAt(missionArrowTarget);
        }
    }
    public void UpdateArrowTarget(Transform target)
    {
        // A null target hides the arrow and keeps the previous target instead of clearing it.
        if(target == null)
        {
            EnableArrow(false);
            return;
        }

        missionArrowTarget = target;
    }

    public void UpdateMissionTime(string time)
    {
        missionTime.text = time;
    }


    public void PlaySound(int sound)
    {
        // The s_ constants are indices into sounds, so the array needs at least five entries in
        // that order.
        WAudio.PlaySound(sounds[sound], audioSource);
    }
    public void Action(string action)
    {
        // The Animator must define trigger parameters with the prefix, e.g. "Triggers/OK".
        anim.SetTrigger("Triggers/" + action);
    }
    #endregion
}

[System.Serializable]
public class WQuatadexAdventureUI
{
    public WMenu pauseMenu;
    public WMenu missionsMenu;
    public WMenu saveMenu1;
    public WMenu saveMenu2;

    public WInGameDialogueWindow dialogueWindow;
    public WDialogueSequence intro;

    public Button saveButton;
}
#endregion
