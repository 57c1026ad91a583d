/*
 * Holds a race track's start points and checkpoint triggers.
 */
using UnityEngine;

public class WQuatadexRaceTrack : MonoBehaviour
{
    public WQuatadexStartPoint[] startPoints;
    public WQuatadexMPRaceTrigger[] triggers;
}
