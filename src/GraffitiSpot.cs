/*
 * Manages one paintable graffiti spot. Its progress, pattern.value from 0 to 3, is shown by
 * crossfading two layers between consecutive images from stages, on both the sprite renderers and
 * the decal meshes. Awake clones the decal materials so that tinting one spot leaves other spots
 * unchanged. It also turns the spots in linkedTo into passive children, which receive this spot's
 * stages and value on each visual update. Done and Undo set whether the spot can still be hit, and
 * GraffitiSpotBar holds the progress and can fill segments with random press timings.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class WGraffitiSpot : MonoBehaviour
{
    void Awake()
    {
        // The fade writes to decals[0] and decals[1], so with fewer than two decals the object is
        // deactivated and the rest of Awake is skipped.
        if (decals.Length < 2) {
            Debug.Log(name + " needs two sprite components for fading. Disabling.");
            gameObject.SetActive(false);
            return;
        }

        // Each linked spot becomes a child. This spot is removed from the child's list, so updates
        // flow one way and two spots listing each other do not recurse through VisualUpdate. The
        // child's colliders and markers are turned off.
        foreach (WGraffitiSpot spot in linkedTo)
        {
            if (spot.linkedTo.Contains(this))
            {
                spot.linkedTo.Remove(this);
            }
            spot.ChildTo();
        }

        markers[0].gameObject.SetActive(false);

        // Create material instances
        Material a= new Material(decals[0].material), b = new Material(decals[1].material);
        a.name += " (Instance)";
        b.name += " (Instance)";

        // The copies take the spot's colour; the update methods later change only the alpha of
        // this colour.
        a.color = colour;
        b.color = colour;
        decals[0].material = a;
        decals[1].material = b;

        // With markManually set, marker rotation and particle size are kept as placed in the
        // scene.
        if (!markManually) {
            RotInit();
        }
        lockPoint.gameObject.SetActive(false);
        pattern.Init();
    }
    // Settings
    public Color colour = Color.white;

    // Child splashes to a parent
    public void ChildTo()
    {
        foreach(Collider c in gameObject.GetComponents<Collider>()) {
            c.enabled = false;
        }
        Marker(false);
        done = true;
    }
    // Rotates splashes slightly towards surface normal
    void RotInit()
    {
        // The more markers[2] faces up or down (|forward.y| from 0 to 1), the further markers[1]
        // turns around it, up to 45 degrees, and the closer lockPoint turns to markers[2].up. For
        // example, forward.y of -0.5 gives a 22.5 degree turn and a halfway lerp.
        Transform m = markers[2], n = markers[1];
        float zrot = Mathf.Abs(m.forward.y);
        n.RotateAround(m.position, n.forward, zrot * 45);
        lockPoint.forward = Vector3.Lerp(lockPoint.forward, m.up, zrot);
        // Particle scale
        Vector2 scale = transform.localScale;
        var main = markers[2].gameObject.GetComponent<ParticleSystem>().main;
        // Particle size grows with the length of the spot's x/y scale, so a scale of (1,1)
        // multiplies the start size by about 1.41.
        float pScale = main.startSizeMultiplier * scale.magnitude;
        main.startSizeMultiplier = pScale;
    }
    // Components
    public SpriteRenderer[] sprites;
    public MeshRenderer[] decals;
    public Transform[] markers;
    public Collider hitbox;
    public WQuatadexInteractable interactable;
    public bool markManually;
    public Texture2D alphaMask;
    public GraffitiSpotBar pattern;
    public Transform lockPoint;
    public bool overrideSprites;
    public Sprite[] stages;
    public void DecalUpdate()
    {
        var max = stages.Length-1;
        // Maps value 0..3 onto the stage indices. For 5 stages, value 1.2 gives stagePos 1.6: frame 1
        // at 40% alpha with stage 2 over it at 60%.
        float stagePos = pattern.value / 3f * max;

        // What frame to display
        int frame = Mathf.FloorToInt(stagePos);
        float blend = 0;
        Vector3 scale;
        if (stages[frame] != null) {
            var s = stages[frame];
            // Decal size is texture pixels over pixelsPerUnit on x and z: a 512x256 texture at 100
            // pixels per unit gives 5.12 by 2.56. The y term is multiplied and then divided back,
            // so the current thickness is kept.
            scale = new Vector3(s.texture.width, decals[0].transform.localScale.y*s.pixelsPerUnit, s.texture.height);
            decals[0].material.mainTexture = s.texture;
            decals[0].transform.localScale = scale / s.pixelsPerUnit;
        }
        // At value 3 the frame is the last stage, so blend stays 0 and the second layer is fully
        // transparent; so it does when the next stage is null.
        if (frame < max && stages[frame+1] != null) {
            var s = stages[frame+1];
            scale = new Vector3(s.texture.width, decals[0].transform.localScale.y*s.pixelsPerUnit, s.texture.height);
            decals[1].material.mainTexture = s.texture;
            decals[1].transform.localScale = scale / s.pixelsPerUnit;
            blend = Mathf.Repeat(stagePos, 1);
        }

        // alphaColour is shared by both layers, so it is reset to colour before each alpha change.
        alphaColour = colour;
        alphaColour.a *= blend;
        decals[1].material.color = alphaColour;
        
        alphaColour = colour;
        alphaColour.a *= 1 - blend;
        decals[0].material.color = alphaColour;
        // Linked children take this spot's stages and value and redraw. Because Awake removed this
        // spot from their lists, the update does not come back here.
        foreach (WGraffitiSpot spot in linkedTo) {
            spot.stages = stages;
            spot.pattern.value = pattern.value;
            spot.VisualUpdate();
        }
    }
    /// <summary>
    /// Uses the same stage mapping as DecalUpdate, but on the two sprite renderers, and assigns a
    /// null stage as it is. At value 3 the frame equals max, so sprites[1] keeps its previous
    /// sprite at alpha 0.
    /// </summary>
    public void SpriteUpdate()
    {
        var max = stages.Length-1;
        float stagePos = pattern.value / 3f * max;
        int frame = Mathf.FloorToInt(stagePos);
        float blend = 0;

        sprites[0].sprite = stages[frame];
        
        if (frame < max) {
            sprites[1].sprite = stages[frame+1];
            blend = Mathf.Repeat(stagePos, 1);
        }
        alphaColour = colour;
        alphaColour.a *= blend;
        sprites[1].color = alphaColour;
        alphaColour = colour;
        alphaColour.a *= 1 - blend;
        sprites[0].color = alphaColour;
        foreach (WGraffitiSpot spot in linkedTo) {
            spot.stages = stages;
            spot.pattern.value = pattern.value;
            spot.VisualUpdate();
        }
    }
    void EnableDecals(bool enable)
    {
        decals[0].gameObject.SetActive(enable);
        decals[1].gameObject.SetActive(enable);
        sprites[0].gameObject.SetActive(enable);
        sprites[1].gameObject.SetActive(enable);
    }
    /// <summary>
    /// Only markers[1] and markers[2] are toggled; Awake hides markers[0] once.
    /// </summary>
    public void Marker(bool marker)
    {
        markers[1].gameObject.SetActive(marker);
        markers[2].gameObject.SetActive(marker);
    }
    public void Done()
    {
        done = true;
        Marker(false);
        hitbox.enabled = false;
    }
    /// <summary>
    /// Reverses Done and clears progress to 0, so VisualUpdate hides both layers.
    /// </summary>
    public void Undo()
    {
        done = false;
        Marker(true);
        pattern.value = 0;
        hitbox.enabled = true;
        VisualUpdate();
        
    }
    public void VisualUpdate()
    {
        // A blank spot at value 0 shows no layers, but both update paths still run, so linked
        // spots are refreshed.
        EnableDecals(pattern.value > 0);
        SpriteUpdate();
        DecalUpdate();
    }
    // User data
    public List<WGraffitiSpot> linkedTo;

    public int taggedBy = 0;
    public bool done;
    Color alphaColour;
}
[Serializable]
public class GraffitiSpotBar
{
    public enum GraffitiState {
        blank, tag, throwup, piece, unfinished
    }

    /// <summary>
    /// Spot progress; the stage mapping divides it by 3.
    /// </summary>
    [Range(0, 3)] public float value;
    public bool random;
    [Range(1, 8)]
    public int randomDensity = 3;
    public GraffitiSpotSegment[] segments;
    public GraffitiSpotBar.GraffitiState state;

    public void Init()
    {
        // With random set, each segment's presses are replaced by generated ones. t walks from 0
        // to 1 in random steps divided by segment.time, so a longer time gives shorter steps and
        // more chances to press. A successful roll opens a press or closes the open one.
        if (random) 
        {
            foreach (GraffitiSpotSegment segment in segments)
            {
                bool longPress = false;
                segment.pattern.presses = new List<GraffitiRhythmPress>();
                float pressStart = 0, pressEnd = 0;
                bool pressing = false;
                for (float t = 0; t < 1; )
                {
                    // The lower bound rises with t, so hits become likelier later. With density 1
                    // the roll must beat 6: that is a 2/3 chance at t=0.25, and near certain from
                    // t=0.5.
                    if (UnityEngine.Random.Range(4 + t*4, 8) > 7 - randomDensity)
                    {
                        // Inside the loop t is below 1, so a press closes only when one is open. A
                        // press still open when t passes 1 is not added.
                        if (t >= 1 || pressing)
                        {
                            pressEnd = Mathf.Clamp(t, 0, 0.99f);
                            // Add press timing
                            segment.pattern.presses.Add(new GraffitiRhythmPress(pressStart, pressEnd, longPress));
                            pressing = false;
                        }
                        else {
                            pressStart = t;
                            pressing = true;
                        }
                    }
                    // While a press is open, steps are 0.15 to 0.3, otherwise 0.3 to 0.75, before
                    // dividing by time; at time 2 an open press spans at least 0.075.
                    t += UnityEngine.Random.Range(pressing ? 0.15f : 0.3f, pressing ? 0.3f : 0.75f) / segment.time;
                };
            }
        }
    }
}

[Serializable]
public class GraffitiSpotSegment
{
    public GraffitiSpotPattern pattern;
    public float time = 1;
}

[Serializable]
public class GraffitiSpotPattern
{
    public List<GraffitiRhythmPress> presses;
}
