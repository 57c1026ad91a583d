/*
 * Holds serializable data for a graffiti rhythm bar and the audio helper that goes with it.
 * GraffitiRhythmSegment and GBarPressValue are plain data, and GBarPressValue can be compared by
 * its value. GraffitiBarAudio switches the can source between a spray loop and a shake loop, and
 * plays one-shot effects on the bar source.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class GraffitiRhythmSegment
{
    public GraffitiRhythmPattern pattern;
    public RectTransform start;
    public RectTransform end;
    public List<GBarPressValue> pressValues;
    [HideInInspector] public float length;
    public float time = 1;
}

[Serializable]
public class GBarPressValue
{
    public float value;

    public GBarPressValue(float v)
    {
        value = v;
    }
    /// <summary>
    /// Only &gt; and &lt; are overloaded, so == between two GBarPressValue objects still compares
    /// references, not values.
    /// </summary>
    public static bool operator >(GBarPressValue a, GBarPressValue b)
    {
        return a.value > b.value;
    }
    public static bool operator <(GBarPressValue a, GBarPressValue b)
    {
        return a.value < b.value;
    }
}

[System.Serializable]
public class GraffitiBarAudio
{
    public AudioSource bar, can;
    [Space(10)]
    public WLoopable spray;

    /// <summary>
    /// Switching between spray and shake stops the can source first, because Loop only starts a
    /// sound on a source that is idle. The spraying flag stops repeated calls with the same state
    /// from cutting the running loop each frame.
    /// </summary>
    public void Spray(bool set, bool doShake = true)
    {
        if (set) {
            if (!spraying) {
                Stop(can);
                spraying = true;
            }
            Loop(spray, can);
        }
        else {
            if (spraying) {
                Stop(can);
                spraying = false;
            }
            if (doShake) Loop(shake, can);
        }
    }
    /// <summary>
    /// Does nothing for a null sound or one with no loop clips, and falls back to bar when no
    /// source is given. On an idle source it plays the intro through WAudio, then starts a random
    /// loop clip with the loop's volume and pitch.
    /// </summary>
    public void Loop(WLoopable sound, AudioSource source = null)
    {
        if (sound != null && sound.loop.clips.Length > 0) {
            if (source == null) {
                source = bar;
            }
            if (source.isActiveAndEnabled && !source.isPlaying) {
                WAudio.PlaySound(sound.intro, source);
                source.clip = sound.loop.clips[UnityEngine.Random.Range(0, sound.loop.clips.Length)];
                source.volume = sound.loop.volume;
                source.pitch = sound.loop.pitch;
                source.loop = true;
                source.Play();
            }
        }
    }
    public void Update(AudioSource source, float volume, float pitch = 1)
    {
        // Volume is scaled by Time.timeScale, so at timeScale 0 the source goes silent without
        // being stopped.
        source.volume = volume * Time.timeScale;
        source.pitch = pitch;
    }
    public void Stop(AudioSource source = null)
    {
        if (source == null) {
            source = bar;
        }
        if (source.isPlaying) {
            source.Stop();
        }
    }
    public WLoopable shake;
    bool spraying;
    public void LevelDone()
    {
        WAudio.PlaySound(levelDone, bar);
    }
    public void BarDone()
    {
        WAudio.PlaySound(barDone, bar);
    }
    [Space(10)]
    public WSoundEffect
        levelDone;
    public WSoundEffect
        barDone;
}
