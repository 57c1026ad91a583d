/*
 * Plays a randomly chosen speech animation state on one Animator layer every updateRate seconds,
 * while Speak sets that layer's weight through WGameStuff.BoolFork.
 */
using UnityEngine;

public class WSpeechAnim : MonoBehaviour
{
    public Animator anim;
    public int speechLayer;
    public string[] speechStates;

    public float updateRate;
    float t;

    int state;

    private void Update()
    {
        t += Time.deltaTime;

        if(t >= updateRate)
        {
            // The timer is reset to 0 rather than reduced by updateRate, so any time past the
            // threshold is dropped.
            t = 0f;

            if(speechStates.Length > 0)
            {
                state = WGameStuff.RandomBut(0, speechStates.Length, state);
            }

            anim.Play(speechStates[state], speechLayer);
        }
    }

    public void Speak(bool enable)
    {
        anim.SetLayerWeight(speechLayer, WGameStuff.BoolFork(enable, 0f, 1f));
    }
}
