/*
 * Holds a scene's scoreboard references and has no behaviour.
 */
using UnityEngine;

public class WQuatadexScoreboards : MonoBehaviour
{


    public WScoreboard[] scoreboards;
}
