/*
 * Models one adventure mission made of sequential sub-missions or a single boss, along with the
 * serialisable condition and property sets that configure it. Launch registers the mission with
 * the shared WQuatadexAdventure.adventure and starts either the boss or the current part. Each
 * part's clear calls SubMissionClear, which advances until Complete reports the clear and then
 * resets everything through Cancel. LockCheck and Enable decide whether the mission's interactable
 * and marker are offered.
 */
using System;
using UnityEngine;

[Serializable]
public class WQuatadexMissionConditions
{
	public int scoreThreshold;
	public int comboThreshold;

	public WObjectiveTrigger aiHits;
}

[Serializable]
public class WQuatadexMissionFailureConditions {
	public bool landed;
	public bool wasDamaged;
	public float timeLimit;
	public WObjectiveTrigger aiHits;
	[Tooltip("X = fail if too close, Y = fail if too far")]
	public Vector2 distanceFromFollowTarget = new Vector2(-1, -1);
}

[Serializable]
public class WQuatadexMissionProperties
{
	public float startCountdown;
	public bool displayOnlyNextTrigger;
	public bool anyObjectiveWins;
	public bool canSwitchCharacter;
	public bool[] canUseCharacters;
}

public class WQuatadexMission : MonoBehaviour
{
	public WQuatadexInteractable interactable;

	public bool locked;
	public bool cleared;
	public int price;

	public WQuatadexMission[] require;
	public int clearPoints;
	public bool launchAtStart;
	public bool previewable = true;

	public WQuatadexAdventure adventure;
	
	public GameObject marker;

	public WTranslatableField title;
	public WQuatadexSubMission[] parts;
	public WQuatadexBoss boss;
	/// <summary>
	/// Index of the part now running; Cancel, Undo and Complete each reset it to 0.
	/// </summary>
	int currentSubMission;

	public WDialogueSequence endDialogue;
	public string onClear;
	public WQuatadexListMission listEntry;


	public void Init()
	{
		foreach (var part in parts)
		{
			part.Init();
		}

		if (boss)
		{
			boss.Init();
		}
	}

	public void Cancel()
	{
		foreach (var part in parts)
		{
			part.Cancel();
		}
		currentSubMission = 0;
		WQuatadexAdventure.adventure.MissionCancel();
	}

	public void Undo()
	{
		foreach (var part in parts)
		{
			part.Undo();
		}
		currentSubMission = 0;
	}

	public void Launch()
	{
		WQuatadexAdventure.adventure.currentMission = this;
		WQuatadexAdventure.adventure.lastMission = this;
		// A boss takes precedence, so no part is launched when one is set; afterwards the
		// mission's own interactable and marker are hidden.
		if(boss != null)
		{
			boss.Launch();
		}
		else if(parts.Length > currentSubMission)
		{
			parts[currentSubMission].Launch();
		}
		Enable(false);
	}

	public void Complete()
	{
		// The adventure receives MissionClear first, then Cancel resets every part and also calls
		// MissionCancel on it.
		StopAllCoroutines();
		currentSubMission = 0;
		WQuatadexAdventure.adventure.MissionClear(this);
		if (listEntry != null)
		{
			listEntry.Clear(this);
		}
		Cancel();
		Enable(false);
	}

	public void SubMissionClear()
	{
		// With a boss, any clear ends the mission at once.
		if (boss != null)
		{
			Complete();
			return;
		}

		currentSubMission++;

		// With three parts, the third clear moves the index to 3 and completes; each earlier clear
		// launches the next part.
		if (currentSubMission >= parts.Length)
		{
			Complete();
		}
		else
		{
			parts[currentSubMission].Launch();
		}
	}

	public void Enable(bool enable)
	{
		if (interactable != null)
		{
			interactable.Enable(enable);
		}
		if (marker)
		{
			marker.SetActive(enable);
		}
	}

	public void LockCheck(int points, bool quiet = false)
	{
		// A cleared mission stays hidden whatever the points.
		if (cleared)
		{
			Enable(false);
			return;
		}

		// Unlocks only if points reach price and every required mission is cleared; with price 10,
		// 12 points and one uncleared requirement, the mission stays locked.
		bool shouldUnlock = points >= price;
		foreach (var m in require)
		{
			if (!m.cleared) { shouldUnlock = false; }
		}
		locked = !shouldUnlock;
		Enable(!locked);
	}
}
