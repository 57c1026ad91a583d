/*
 * Holds a rider's audio sources and plays sound effects and loops from the sound library it
 * extends, chosen by index and by the current surface material. Play and Loop look up a clip set
 * with Get or GetLoop using material, which the Grind overloads set from a grind waypoint.
 * UpdateSource is for repeated volume and pitch fades and reapplies the pause flag each call,
 * while Pause turns the five sources on or off together.
 */
using UnityEngine;

/* IN THIS SCRIPT: Audio management for riders.
 * EMPLOYED IN: WRider */

[System.Serializable]
public class RiderAudioSources {
    public AudioSource body, body2, footL, footR, can;
}
[System.Serializable]
public class RiderAudioVoice {
    public AudioSource source;
    public RiderAudioVoiceClip jump, trick, damage, bigAir, bigCombo, tag, evade, caught, spotted, pet;
    
    /// <summary>
    /// Plays with chance clip.probability: a probability of 0.25 plays on about a quarter of calls.
    /// </summary>
    public void Voice(RiderAudioVoiceClip clip) {
        if (Random.Range(0f, 1f) < clip.probability) {
            WAudio.PlayInterruptible(clip.clip, source);
        }
    }
}

public class WRiderAudio : WSoundLibrary {
    // ~~~ PUBLIC VARIABLES ~~~
    public RiderAudioSources sources;
    public RiderAudioVoice voice;

    // ~~~ SOUND EFFECT INDICES ~~~
    public readonly int s_ride = 1;
    public readonly int s_dash = 2;
    public readonly int s_jump = 3;
    public readonly int s_land = 4;
    public readonly int s_spin = 5;
    public readonly int s_bonk = 6;
    public readonly int s_thud = 7;
    public readonly int s_whoosh1 = 8;
    public readonly int s_whoosh2 = 9;
    
    public readonly int s_step = 0;
    
    // ~~~ LOOPABLE INDICES ~~~
    public readonly int l_grind = 0;
    public readonly int l_wallride = 1;
    public readonly int l_brake = 2;
    public readonly int l_stairs = 3;

    // ~~~ MATERIAL INDICES ~~~
    public readonly int m_concrete = 0;
    public readonly int m_metal = 1;
    public readonly int m_dirt = 2;
    public readonly int m_water = 3;

    /// <summary>
    /// Surface material index used by every library lookup until the next grind sets it again.
    /// </summary>
    public int material;

    public bool pause;


    // ~~~ CONTROL FUNCTIONS ~~~
    public void Pause(bool p) {
        pause = p;
        sources.body.enabled = !pause;
        sources.body2.enabled = !pause;
        sources.footL.enabled = !pause;
        sources.footR.enabled = !pause;
        sources.can.enabled = !pause;
    }
    
    public void Grind(GrindableWaypoint wp, int footing, bool force = false) {
        material = (int)wp.material;
        Grind(footing, force);
    }
    public void GrindMaterialChange(GrindableWaypoint wp, int footing, bool force = false) {
        material = (int)wp.material;
        Grind(footing, force, true);
    }
    /// <summary>
    /// footing picks the feet: negative means left only, positive right only, zero both. A foot
    /// already playing is restarted only when forced, and change skips the intro so a material
    /// change swaps the loop seamlessly.
    /// </summary>
    public void Grind(int footing, bool force = false, bool change = false) {
        if (footing <= 0 && (!sources.footL.isPlaying | force)) Loop(l_grind, sources.footL, change);
        if (footing >= 0 && (!sources.footR.isPlaying | force)) Loop(l_grind, sources.footR, change);
    }
    public void Play(int s, AudioSource source = null) {
        Play(Get(s, material), source);
    }
    public void Play(WSoundEffect sound, AudioSource source = null, bool oneShot = false) {
        if (sound != null && sound.clips.Length > 0) {
            if (source == null) source = sources.body;

            // Volume and pitch are set for this shot and then restored, so settings belonging to a
            // loop on the same source come back.
            float oVol = source.volume;
            float oPit = source.pitch;
            source.volume = 1;
            source.pitch = sound.pitch;
            if (oneShot) {
                // Detached playback at the source's position, used by Loop for intros on spatial
                // sources.
                AudioSource.PlayClipAtPoint(sound.clips[Random.Range(0, sound.clips.Length)], source.transform.position, sound.volume);
            } else {
                source.PlayOneShot(sound.clips[Random.Range(0, sound.clips.Length)], sound.volume);
            }
            source.volume = oVol;
            source.pitch = oPit;
        }
    }
    public void Loop(int s, AudioSource source = null, bool noIntro = false) {
        Loop(GetLoop(s, material), source, noIntro);
    }
    public void Loop(WLoopable sound, AudioSource source = null, bool noIntro = false) {
        if (sound != null && sound.loop.clips.Length > 0) {
            if (source == null) source = sources.body;

            // Intro, loop volume and loop pitch are applied only with an intro, so a noIntro swap
            // keeps the current levels.
            if (!noIntro) Play(sound.intro, source, source.spatialBlend > 0);
            source.clip = sound.loop.clips[Random.Range(0, sound.loop.clips.Length)];
            if (!noIntro) source.volume = sound.loop.volume;
            if (!noIntro) source.pitch = sound.loop.pitch;
            source.loop = true;
            source.Play();
        }
    }
    public void Stop(AudioSource source = null) {
        if (source == null) source = sources.body;
        if (source != null && source.isPlaying)
            source.Stop();
    }
    /// <summary>
    /// delta is the Lerp step: 1 snaps to the target, 0.1 moves a tenth of the way each call.
    /// </summary>
    public void UpdateSource(AudioSource source, float volume, float pitch = 1, float delta = 1) {
        source.enabled = !pause;

        source.volume = Mathf.Lerp(source.volume, volume, delta);
        source.pitch = Mathf.Lerp(source.pitch, pitch, delta);
    }
    public void UpdateSource(AudioSource source, WLoopable sound, float volume, float pitch = 1, float delta = 1) {
        source.enabled = !pause;

        // The clip is only swapped for another loop's, as a new clip stops a playing source.
        if (System.Array.IndexOf(sound.loop.clips, source.clip) < 0) source.clip = sound.loop.clips[Random.Range(0, sound.loop.clips.Length)];
        source.volume = Mathf.Lerp(source.volume, volume, delta);
        source.pitch = Mathf.Lerp(source.pitch, pitch, delta);
    }
}
