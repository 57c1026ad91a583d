/*
 * Disables its object on Awake unless the current game mode is listed in appearIn; with no game
 * instance it is always disabled.
 */
using UnityEngine;

public class WModeTogglable : MonoBehaviour
{
    public WGame.WGameMode[] appearIn;

    void Awake()
    {
        bool to = false;

        if(WGame.game != null)
        {
            foreach (WGame.WGameMode mode in appearIn)
            {
                if (WGame.game.gameMode == mode)
                {
                    to = true;
                }
            }
        }
        
        if (!to)
        {
            gameObject.SetActive(false);
        }
    }
}
