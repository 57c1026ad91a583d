/*
 * Holds one WDialogue on a scene object so a sequence can list it.
 */
using UnityEngine;

[System.Serializable]
public class WDialogueObject : MonoBehaviour{
    public WDialogue dialogue;
}
