/*
 * Holds character name strings with entry points for picking one per player and starting.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Users;

public class WQuatadexMPCharSelect : MonoBehaviour
{
    public string[] characters;

    public void SelectCharacter(string which, int player)
    {

    }

    public void StartGame()
    {

    }
}
