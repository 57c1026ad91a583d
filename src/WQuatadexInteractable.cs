/*
 * A trigger object that the rider interacts with. Interact checks each optional reference and
 * handles every one that is set, so one object can combine actions. Mission, boss, rider-switch
 * and dialogue actions first remove the object from the rider's interactables. Graffiti, spray,
 * petting and hints leave it there. Enter and Exit show or hide a mission's details while the
 * rider has an adventure. Icon toggles the particle marker and tints it. Enable toggles the
 * collider.
 */
using UnityEngine;

public class WQuatadexInteractable : MonoBehaviour
{
    public ParticleSystem icon;

    public BoxCollider collider;

    //options

    public WGraffitiSpot graffitiSpot;
    public WQuatadexMission mission;
    public WQuatadexMission boss;
    public WQuatadexSwitchPoint switchPoint;
    public WDialogueSequence dialogue;
    public WSprayable sprayable;
    public WPedAnimal pettable;
    public WQuatadexTutorialHint hint;

    public bool autoInteract;


    public void Icon(bool activate, Color colour)
    {
        icon.gameObject.SetActive(activate);
        // The main module accessor writes through to the particle system, so setting startColor on
        // m changes the icon.
        var m = icon.main;
        m.startColor = colour;

    }

    public void Enter(WRider rider)
    {
        if(mission != null && rider.system.adventure != null) {
            rider.system.adventure.DisplayMission(mission, true);
        }
    }

    public void Exit(WRider rider)
    {
        if(mission != null && rider.system.adventure != null)
        {
            rider.system.adventure.DisplayMission(mission, false);
        }
    }

    public void Enable(bool enable)
    {
        if (collider != null)
        {
            collider.enabled = enable;
        }
    }
    //interact thats called

    public bool grounded = true;

    public void Interact(WRider interactor)
    {
        if(graffitiSpot != null)
        {
            //if graffing
            interactor.Graffiti(graffitiSpot);
        }
        if (mission != null)
        {
            //if mission
            interactor.RemoveInteractable(this);
            interactor.system.adventure.LaunchMission(mission);
        }
        if (boss != null)
        {
            //if boss mission
            interactor.RemoveInteractable(this);
            interactor.system.adventure.LaunchMission(boss);
        }
        if (switchPoint != null)
        {
            //if rider switch
            interactor.RemoveInteractable(this);
            interactor.system.adventure.OpenRiderMenu(switchPoint);
        }
        if (dialogue != null)
        {
            //if dialogue
            interactor.RemoveInteractable(this);
            interactor.system.adventure.PlayDialogue(dialogue);
        }
        if(sprayable != null)
        {
            //if wall spray
            interactor.Spray(true, sprayable, this);
        }
        if(pettable != null)
        {
            //face each other for interaction (petting cutscene)
            Vector3 dir = pettable.transform.position - interactor.transform.position;
            // The direction is flattened so both the rider and the animal turn only around the
            // vertical axis.
            dir.y = 0;
            interactor.transform.forward = dir;
            pettable.transform.forward = -dir;
            // The animal now faces back toward the rider's side, so the rider is placed 4 units in
            // front of it.
            interactor.transform.position = pettable.transform.position + (pettable.transform.forward*4);

            interactor.Pet(this);
            pettable.Pet();
        }
        if(hint != null)
        {
            hint.Hint();
        }
    }
}
