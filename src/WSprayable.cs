/*
 * A spot that can be tagged with spray. Spray records the tagger, marks the spot done, disables
 * its colliders, sets the material's sprayed amount to full in the tagger's colour, messages an
 * optional user object and tags linked spots. Undo reverses this state.
 */
using UnityEngine;

public class WSprayable : MonoBehaviour
{
    public MeshRenderer mesh;
    public int matIndex;
    public Collider[] colliders;
    [Range(0f, 1f)]
    public float sprayRate;
    [Range(0.05f, 30f)]
    public float sprayTime = 1.0f;
    public Color sprayColour;

    public bool done;

    public WRider taggedBy;
    public WSprayable[] linkedTo;

    public GameObject user;

    /// <summary>
    /// Tagging also tags every linked one not yet done, so two linked to each other are each tagged
    /// once.
    /// </summary>
    public void Spray(WRider by)
    {
        taggedBy = by;
        // taggedBy is set before Done, so the adventure sub-mission check inside Done sees who
        // tagged the spot.
        Done();

        MatUpdate(1f);

        if (user != null)
        {
            user.SendMessage("DoSpray");
        }

        foreach (WSprayable linkedSpot in linkedTo)
        {
            if (!linkedSpot.done) linkedSpot.Spray(by);
        }
    }

    void MatUpdate(float rate)
    {
        Material mat = mesh.materials[matIndex];

        mat.SetFloat("_Sprayed", rate);

        // With no tagger, the colour set in the inspector is used.
        if (taggedBy)
        {
            sprayColour =  taggedBy.handling.tagging.sprayColour;
        }

        mat.SetColor("_SprayColor", sprayColour);
    }

    void Done(bool d = true)
    {
        done = d;

        foreach(Collider coll in colliders)
        {
            // Colliders are off while the spot is done and back on after Undo.
            coll.enabled = !d;
        }

        //QUATADEX
        if (taggedBy != null && WGame.game.gameMode == WGame.WGameMode.adventure && WQuatadexAdventure.adventure.currentSubMission != null)
        {
            WQuatadexAdventure.adventure.currentSubMission.Clear(this);
        }
    }

    public void Undo()
    {
        Done(false);
        // sprayRate is cleared here; the shader's sprayed amount is reset separately by
        // MatUpdate(0).
        sprayRate = 0f;
        MatUpdate(0f);
        taggedBy = null;
    }
}
