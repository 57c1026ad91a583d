// A plain stand-in for Unity's audio (not Unity itself): sources keep their settings and their play
// state only (playing, paused, time within the clip); no sound is mixed or output.
using System.Collections.Generic;

namespace UnityEngine
{
  /// <summary>Sound data: a name and a length. Made by the host with Create, as Unity makes one.</summary>
  public class AudioClip : Object
  {
    [SerializeField] int lengthSamples, clipChannels = 1, clipFrequency = 44100;

    public int samples => lengthSamples;
    public int channels => clipChannels;
    public int frequency => clipFrequency;
    /// <summary>The length in seconds: samples / frequency.</summary>
    public float length => clipFrequency > 0 ? (float)lengthSamples / clipFrequency : 0f;

    public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
    {
      return new AudioClip { name = name, lengthSamples = lengthSamples, clipChannels = channels, clipFrequency = frequency };
    }
  }

  /// <summary>Plays clips: keeps its settings and play state, advancing the clip time in real time scaled by pitch.</summary>
  public class AudioSource : Behaviour
  {
    public AudioClip clip;
    public float volume = 1f;
    public float pitch = 1f;
    public bool loop;
    public bool mute;
    public bool playOnAwake = true;
    public float spatialBlend;
    /// <summary>Whether AudioListener.volume leaves this source alone (kept; nothing is mixed).</summary>
    public bool ignoreListenerVolume;

    bool playing, paused, wasLive, touched;
    float clipTime;
    readonly List<float> oneShots = new List<float>();

    /// <summary>True while the clip or a one-shot plays (not while paused).</summary>
    public bool isPlaying => (playing || oneShots.Count > 0) && !paused && enabled && gameObject.activeInHierarchy;
    /// <summary>The playback position in seconds.</summary>
    public float time { get => clipTime; set => clipTime = clip == null ? 0f : Mathf.Clamp(value, 0f, clip.length); }

    public void Play()
    {
      touched = true;
      if (clip == null || !CanPlay()) return;
      playing = true;
      paused = false;
      clipTime = 0f;
    }
    public void Stop() { touched = true; playing = false; paused = false; clipTime = 0f; oneShots.Clear(); }
    public void Pause() { touched = true; if (playing || oneShots.Count > 0) paused = true; }

    /// <summary>Plays the clip once beside the source's own clip.</summary>
    public void PlayOneShot(AudioClip clip, float volumeScale = 1f)
    {
      touched = true;
      if (clip == null || !CanPlay()) return;
      oneShots.Add(clip.length);
      paused = false;
    }

    bool CanPlay()
    {
      if (enabled && gameObject.activeInHierarchy) return true;
      Debug.LogWarning("Can not play a disabled audio source");
      return false;
    }

    /// <summary>Plays the clip at a point from a new object, destroyed once the clip is over (as Unity does).</summary>
    public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume = 1f)
    {
      if (clip == null) return;
      GameObject go = new GameObject("One shot audio");
      go.transform.position = position;
      AudioSource s = go.AddComponent<AudioSource>();
      s.clip = clip;
      s.spatialBlend = 1f;
      s.volume = volume;
      s.Play();
      Destroy(go, clip.length * (Time.timeScale < 0.01f ? 0.01f : Time.timeScale));
    }

    void Step(float dt)
    {
      bool live = enabled && gameObject.activeInHierarchy;
      // Unity plays on enable, and stops a source that is disabled; a Play or Stop since then wins.
      if (live && !wasLive && playOnAwake && clip != null && !touched) Play();
      if (!live && wasLive) Stop();
      wasLive = live;
      touched = false;
      if (!live || paused || AudioListener.pause) return;
      float d = dt * Mathf.Abs(pitch);
      for (int i = oneShots.Count - 1; i >= 0; i--)
        if ((oneShots[i] -= d) <= 0f) oneShots.RemoveAt(i);
      if (!playing || clip == null) return;
      clipTime += d;
      if (clipTime < clip.length) return;
      if (loop && clip.length > 0f) clipTime %= clip.length;
      else { playing = false; clipTime = 0f; }
    }

    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void Hook() { Engine.AfterUpdate += StepAll; UnityHost.ResetParts += AudioListener.Clear; }

    static void StepAll()
    {
      foreach (Component c in Engine.components.ToArray())
        if (c is AudioSource s && !IsNull(s) && !s.gameObject.isAsset) s.Step(Time.unscaledDeltaTime);
    }
  }

  /// <summary>The listener; its static volume and pause are kept (pause holds every source's time).</summary>
  public class AudioListener : Behaviour
  {
    public static float volume { get; set; } = 1f;
    public static bool pause { get; set; }
    internal static void Clear() { volume = 1f; pause = false; }
  }
}
