/*
 * Wraps the menu Animator. Rider and level choices become integer parameters, named actions become
 * triggers with a "Triggers/" prefix, and layer weights switch the level and multiplayer overlays
 * on or off or blend them over time.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class WQuatadexMainMenuAnim
{
    public Camera               camera;
    public Animator             animator;

    public void ChangeRider(List<WQuatadexRiderDataRider> riders, WQuatadexRiderDataRider rider)
    {
        animator.SetInteger("Rider", riders.IndexOf(rider));
        Animate("Riders");
    }

    public void ChangeLevel(int r) => animator.SetInteger("Level", r);

    public void Animate(string trig) => animator.SetTrigger("Triggers/" + trig);

    public IEnumerator WeightLerp(int layer, float weight, float t)
    {
        float bWeight = animator.GetLayerWeight(layer);
        // Moves in fixed-timestep increments, one per WaitForFixedUpdate; with t = 0.5 and a 0.02
        // step that is about 26 steps, and the last line sets the exact target.
        for (float i = 0f; i <= t; i += Time.fixedDeltaTime)
        {
            animator.SetLayerWeight(layer, Mathf.Lerp(bWeight, weight, i / t));
            yield return new WaitForFixedUpdate();
        }
        animator.SetLayerWeight(layer, weight);
    }

    public void Levels(bool enable)
    {
        if(enable)
            Animate("Levels");
        animator.SetLayerWeight(1, enable ? 1 : 0);
    }

    public void MP(bool enable)
    {
        if(enable)
            Animate("Race");
        animator.SetLayerWeight(animator.GetLayerIndex("MP"), enable ? 1 : 0);
    }
}
