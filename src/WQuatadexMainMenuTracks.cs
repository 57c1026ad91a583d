/*
 * Holds the selectable race tracks, each a translatable name paired with its track prefab.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

[System.Serializable]
public class WQuatadexMainMenuTrack
{
	public WTranslatableField name;
	public WQuatadexRaceTrack trackPrefab;
}

public class WQuatadexMainMenuTracks : MonoBehaviour
{
	public WQuatadexMainMenuTrack[] tracks;
}
