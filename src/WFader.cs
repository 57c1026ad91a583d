/*
 * Fades the screen through an Animator trigger, scaling playback speed so the fade lasts the
 * requested time.
 */
using System.Collections;
using UnityEngine;

public class WFader : MonoBehaviour {
    public Animator anim;

    public void Fade(float seconds, bool fadeIn = false){
        StartCoroutine(DoFade(seconds, fadeIn));
    }

    public IEnumerator DoFade(float seconds, bool fadeIn = false){
        // With seconds = 0.5, speed becomes 2.
        anim.speed = 1/seconds;
        // fadeIn true fires "Fade/In", false fires "Fade/Out".
        Action("Fade/"+WGameStuff.BoolFork(fadeIn, "Out", "In"));
        // Uses real time, so callers that yield DoFade wait the full fade even while
        // Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(seconds);
    }

    public void Action(string action){
		anim.SetTrigger("Triggers/"+action);
	}
}
