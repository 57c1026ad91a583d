using UnityEngine;

/// <summary>
/// One checkpoint of a multiplayer race track, in track order (the last one is the finish). It
/// holds one objective trigger per player slot, each with race.playerNum set to that slot, so every
/// player runs through their own copy; WRiderMP only counts the copy with its own number.
/// </summary>
public class WQuatadexMPRaceTrigger : MonoBehaviour
{
    public WObjectiveTrigger[] players;

    /// <summary>
    /// Every copy starts switched off; each player's WQuatadexMPSystem switches on only the one it
    /// is heading to.
    /// </summary>
    void Awake()
    {
        foreach (WObjectiveTrigger trig in players)
        {
            trig.Enable(false);
        }
    }

    /// <summary>
    /// The copy whose race.playerNum is player, or null when the track has none for that slot.
    /// </summary>
    public WObjectiveTrigger Player(int player)
    {
        foreach (WObjectiveTrigger trig in players)
        {
            if (trig != null && trig.race.playerNum == player)
                return trig;
        }
        return null;
    }
}
