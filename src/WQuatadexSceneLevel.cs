/*
 * Holds a level's start, spawn and switch points, its missions and its song pickups. Awake stores
 * the instance in the static level field, so the last instance to awaken replaces any earlier one.
 */
using UnityEngine;

public class WQuatadexSceneLevel : MonoBehaviour
{
    public WQuatadexStartPoint spStartPoint;
    public WQuatadexStartPoint[] mpSpawnPoints;
    public WQuatadexStartPoint[] mpStartPoints;

    public WQuatadexSwitchPoint[] switchPoints;

    public WQuatadexRiderAIPath aiDebugPath;

    public static WQuatadexSceneLevel level;

    public WQuatadexMission[] missions;
    public WQuatadexMission bossMission;

    public WQuatadexSongPickup[] songs;

    private void Awake()
    {
        level = this;
    }

    public void SongCheck()
    {
        foreach (WQuatadexSongPickup song in songs)
        {
            song.UnlockCheck();
        }
    }
}
