/*
 * Starts a dialogue sequence when the scene loads. If a game instance exists, the audio listener
 * is first moved onto the dialogue camera and the game switches to UI. Playback is then held off
 * until translations exist and the scene strings are loaded, checking again at the end of each
 * frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;

public class WCutscene : MonoBehaviour {
    public WDialogueWindow dialogueWindow;

    public WDialogueSequence dialogue;

    private void Start() {
        if (WGame.game != null) {
            WGame.game.sound.ReparentListener(dialogueWindow.cam.transform);
            WGame.game.stuff.SwitchToUI();
        }
        if (WTranslations.game == null || WTranslations.game.sceneStrings.strings.Length == 0)
		{
			StartCoroutine(WaitThenStart());
            return;
		}
		else
        dialogueWindow.Play(dialogue);
    }
    
    private IEnumerator WaitThenStart()
	{
		// Polls at the end of each frame until the same condition Start checked becomes false.
		while (WTranslations.game == null || WTranslations.game.sceneStrings.strings.Length == 0)
		{
			yield return new WaitForEndOfFrame();
		}
        dialogueWindow.Play(dialogue);
	}
}
