/*
 * Replays a spawned effect and hands its lifetime to WGameStuff.Live, without destroying it. It
 * also plays indexed sounds through its own AudioSource.
 */
using UnityEngine;

public class WEffect : MonoBehaviour
{
    public float lifetime;
    public WSoundEffect[] sounds;
    public Animation anim;
    public ParticleSystem particles;
    public AudioSource audioSource;
    public WEffectProperties properties;

    public void Play()
    {
        LiveFor(lifetime);
        if (anim != null)
        {
            // Rewinding and stopping before playing restarts the animation and particles from the
            // beginning, even if they are still running.
            anim.Rewind();
            anim.Play();
        }
        if (particles != null)
        {
            particles.Stop();
            particles.Play();
        }
    }

    public void Sound(int sound)
    {
        // An index at or beyond the sound count is ignored.
        if (sound < sounds.Length)
        {
            WAudio.PlayInterruptible(sounds[sound], audioSource);
        }
    }

    void LiveFor(float lifetime, bool destroy = false)
    {
        StartCoroutine(WGameStuff.Live(gameObject, lifetime, destroy));
    }

}

[System.Serializable]
public class WEffectProperties
{
    public bool stick;
    public Vector3 offset;
}
