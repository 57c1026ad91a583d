/*
 * Handles a rider's multiplayer trigger contacts, only while playing. Entering an objective
 * reports it to the system only when it belongs to this player's race; in tag mode, touching the
 * player who is currently the mouse tags this player, and when the mouse leaves a contact its
 * tagging flag is cleared.
 */
using UnityEngine;

/* IN THIS SCRIPT: Stores multiplayer information in the rider field.
 * EMPLOYED IN: WRider */

public class WRiderMP : MonoBehaviour
{
    public int playerNum;
    public WRider player;
    public WQuatadexMPSystem system;
    public bool playing;

    public void OnTriggerEnter(Collider other)
    {
        if (playing)
        {
            switch (other.tag)
            {
                case "Objective":
                    WObjectiveTrigger tr = other.GetComponent<WObjectiveTrigger>();
                    // Objectives of other players' races are ignored.
                    if (tr != null && tr.race.playerNum == playerNum)
                        system.Trigger(tr);
                    break;
                case "Player":
                    if (system.mpController.gameMode == WGame.WGameMode.mpTag)
                    {
                        Rigidbody rb = other.attachedRigidbody;
                        if (rb != null)
                        {
                            int mouse = system.mpController.inGame.tagMouse;
                            // The mouse touching another player does nothing here; the chaser's
                            // own trigger reports the tag.
                            if (mouse != playerNum)
                            {
                                WRiderMP mp = rb.GetComponent<WRiderMP>();
                                if (mp != null && mp.playerNum == mouse)
                                {
                                    system.TagPlayer(playerNum);
                                }
                            }
                        }
                    }
                    break;
            }
        }
    }

    public void OnTriggerExit(Collider other)
    {
        if (playing)
        {
            switch (other.tag)
            {
                case "Player":
                    if (system.mpController.gameMode == WGame.WGameMode.mpTag)
                    {
                        // Only the mouse's own exit clears tagging.
                        if (system.mpController.inGame.tagMouse == playerNum)
                            system.mpController.inGame.tagging = false;
                    }
                    break;
            }
        }
    }
}
