/*
 * Animation-event step sounds: with no mook set they always play; otherwise they are muted while
 * the mook is tired.
 */
using UnityEngine;

public class WMookAnim : MonoBehaviour
{
    public WMook mook;
    public AudioSource audioSource;
    public WSoundEffect step1;
    public WSoundEffect step2;

    public void S_Step1()
    {
        if(mook == null)
        {
            WAudio.PlaySound(step1, audioSource);
        }
        else
        {
            if (!mook.tired)
            {
                WAudio.PlaySound(step1, audioSource);
            }
        }
    }

    public void S_Step2()
    {
        if (mook == null)
        {
            WAudio.PlaySound(step2, audioSource);
        }
        else
        {
            if (!mook.tired)
            {
                WAudio.PlaySound(step2, audioSource);
            }
        }
    }
}
