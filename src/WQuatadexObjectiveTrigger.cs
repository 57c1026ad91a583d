/*
 * Toggles an objective's trigger collider and marker together and plays its sound; WRaceTrigger
 * pairs a player number with a respawn point.
 */
using UnityEngine;

public class WObjectiveTrigger : MonoBehaviour
{
	public Collider trigger;
	public GameObject marker;
	public AudioSource sound;
	public WRaceTrigger race;

	public void Trigger()
	{
		sound.Play();
	}

	public void Enable(bool enable)
	{
		trigger.enabled = enable;
		marker.SetActive(enable);
	}
}

[System.Serializable]
public class WRaceTrigger
{
	public int playerNum;
	public WQuatadexStartPoint respawnPoint;
}
