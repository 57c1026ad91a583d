/*
 * Turns the game view into a dialogue view and back. Open saves the camera's position, rotation
 * and field of view, then hides the HUD and rider and disables the game camera, pausing and touch
 * input. PlaySequence shows the sequence's helper objects, plays its dialogue objects and then its
 * plain dialogue one at a time, skipping entries meant for another rider, and finally calls End.
 * End reverses what Open did and restores the saved camera pose, so Open must run first.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class WInGameDialogueWindow : WDialogueWindow
{
    public WQuatadexSystem system;
    public WCam gameCam;
    Vector3 camPos;
    Quaternion camRot;
    float camFOV;

    public override void Open()
    {
        // Captured before the camera is disabled so End can put it back exactly.
        camPos = gameCam.transform.position;
        camRot = gameCam.transform.rotation;
        camFOV = gameCam.cam.fieldOfView;

        gameObject.SetActive(true);
        system.Hud(false);
        system.rider.gameObject.SetActive(false);
        gameCam.enabled = false;
        system.state.canPause = false;
        system.EnableTouchInput(false);
        WGame.game.stuff.SwitchToUI(true);
        raycaster.enabled = true;
    }

    public override IEnumerator PlaySequence(WDialogueSequence sequence)
    {
        sequence.Icon(false);
        foreach (GameObject g in sequence.enableDuring)
        {
            g.SetActive(true);
        }

        foreach (WDialogueObject d in sequence.dialogueObjects)
        {
            // An empty onlyIf plays for every rider; otherwise the entry plays only when it equals
            // the rider's object name with "(Clone)" removed, e.g. "Rider(Clone)" matches "Rider".
            if (d.dialogue.onlyIf != "")
            {
                if (d.dialogue.onlyIf == system.rider.name.Replace("(Clone)", ""))
                {
                    // Waiting on the nested coroutine keeps the dialogue entries strictly
                    // sequential.
                    yield return StartCoroutine(Play(d.dialogue, true));
                }
            }
            else
            {
                yield return StartCoroutine(Play(d.dialogue, true));
            }
        }
        foreach (WDialogue d in sequence.dialogue)
        {
            if (d.onlyIf != "")
            {
                if (d.onlyIf == system.rider.name.Replace("(Clone)", ""))
                {
                    yield return StartCoroutine(Play(d, true));
                }
            }
            else
            {
                yield return StartCoroutine(Play(d, true));
            }
        }

        foreach (GameObject g in sequence.enableDuring)
        {
            g.SetActive(false);
        }

        // The window is closed before the icon is handled: repeatable sequences show their icon
        // again, others are disabled.
        End();
        if (sequence.repeatable)
        {
            sequence.Icon(true);
        }
        else
        {
            sequence.Enable(false);
        }
    }

    public override void End()
    {
        WMenu.eventSystem.SetSelectedGameObject(null);
        WGameStuff.EnableMouse(false);
        next = false;
        system.rider.gameObject.SetActive(true);
        gameCam.enabled = true;
        gameObject.SetActive(false);
        system.Hud(true);
        system.state.canPause = true;
        system.EnableTouchInput(true);
        raycaster.enabled = false;
        WGame.game.stuff.SwitchToUI(false);
        // Runs after the camera is re-enabled so the restored pose and field of view are not
        // overwritten by the saved values being stale.
        CamOrbit.Teleport(gameCam, camPos, camRot, false);
        gameCam.cam.fieldOfView = camFOV;
    }
}
