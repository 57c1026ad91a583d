using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The game's sound (WGame.sound): the music, the universal UI sounds, the audio listener and
/// the muting of sound effects. Sound effects are muted through the listener's volume; the music
/// and universal sources ignore it, so they keep playing while effects are muted.
/// </summary>
public class WAudio : MonoBehaviour
{
    public WMusic music;
    /// <summary>
    /// The listener sits on its own object, which ReparentListener moves under the camera in use
    /// and back under this object while scenes change.
    /// </summary>
    public AudioListener listener;
    /// <summary>
    /// The menus' sounds, played by PlayUniversalSound(0..3), and the 2D source they play on. A
    /// sound played without a source of its own also plays there.
    /// </summary>
    public WSoundEffect[] universalSounds;
    public AudioSource universalSource;

    Coroutine sfxFade;

    void Awake()
    {
        // The saved music volume applies from the start, before the options menu shows it.
        if (PlayerPrefs.HasKey(music.pp_volume))
        {
            music.volume = PlayerPrefs.GetFloat(music.pp_volume);
        }
    }

    /// <summary>
    /// Hooks the "Music/Next" and "Music/Previous" actions to the playlist. The actions are enabled
    /// and disabled by the scene loads.
    /// </summary>
    public void InitMusicInput()
    {
        music.inputActions["Music/Next"].performed += context => music.PlayNext();
        music.inputActions["Music/Previous"].performed += context => music.PlayPrevious();
    }

    /// <summary>
    /// Plays one of the sound's clips, picked at random, as a one-shot on the source at the sound's
    /// volume and pitch. Without a source it plays on the universal source. A sound without clips
    /// plays nothing.
    /// </summary>
    public static void PlaySound(WSoundEffect sound, AudioSource source)
    {
        AudioClip clip = PickClip(sound);
        if (clip == null) return;
        if (source == null) source = DefaultSource();
        if (source == null) return;

        source.pitch = sound.pitch;
        source.PlayOneShot(clip, sound.volume);
    }

    /// <summary>
    /// Like PlaySound, but the clip replaces whatever the source is playing, and the next call on
    /// the same source cuts it off in turn (voices, yells).
    /// </summary>
    public static void PlayInterruptible(WSoundEffect sound, AudioSource source)
    {
        AudioClip clip = PickClip(sound);
        if (clip == null) return;
        if (source == null) source = DefaultSource();
        if (source == null) return;

        source.Stop();
        source.clip = clip;
        source.volume = sound.volume;
        source.pitch = sound.pitch;
        source.loop = false;
        source.Play();
    }

    static AudioClip PickClip(WSoundEffect sound)
    {
        if (sound == null || sound.clips == null || sound.clips.Length == 0) return null;
        return sound.clips[Random.Range(0, sound.clips.Length)];
    }

    static AudioSource DefaultSource()
    {
        return (WGame.game != null && WGame.game.sound != null) ? WGame.game.sound.universalSource : null;
    }

    /// <summary>
    /// Plays universal sound 0 to 3 (the menus' "sound1" to "sound4"); other numbers play nothing.
    /// </summary>
    public void PlayUniversalSound(int sound)
    {
        if (sound >= 0 && sound < universalSounds.Length)
        {
            PlaySound(universalSounds[sound], universalSource);
        }
    }

    /// <summary>
    /// Fades every sound effect out (mute) or back in over fade seconds of real time; 0 switches at
    /// once. A new call replaces a fade still running.
    /// </summary>
    public void MuteSFX(bool mute, float fade = 0f)
    {
        if (music.source != null) music.source.ignoreListenerVolume = true;
        if (universalSource != null) universalSource.ignoreListenerVolume = true;

        if (sfxFade != null)
        {
            StopCoroutine(sfxFade);
        }
        sfxFade = StartCoroutine(FadeSFX(mute ? 0f : 1f, fade));
    }

    IEnumerator FadeSFX(float target, float seconds)
    {
        float start = AudioListener.volume;
        for (float t = 0; t < seconds; t += Time.unscaledDeltaTime)
        {
            AudioListener.volume = Mathf.Lerp(start, target, t / seconds);
            yield return null;
        }
        AudioListener.volume = target;
        sfxFade = null;
    }

    /// <summary>
    /// Mutes or unmutes the sources of one multiplayer player: those under the player's system and
    /// under its rider. A player without a system is left alone.
    /// </summary>
    public void MuteSFX_MP(bool mute, int player)
    {
        WQuatadexMultiplayer mp = WGame.game.mpController;
        if (mp == null || mp.ui == null || mp.ui.systems == null || player < 0 || player >= mp.ui.systems.Length)
        {
            return;
        }

        WQuatadexSystem system = mp.ui.systems[player];
        if (system == null) return;

        MuteSources(system.gameObject, mute);
        if (system.rider != null)
        {
            MuteSources(system.rider.gameObject, mute);
        }
    }

    static void MuteSources(GameObject owner, bool mute)
    {
        foreach (AudioSource source in owner.GetComponentsInChildren<AudioSource>(true))
        {
            source.mute = mute;
        }
    }

    /// <summary>
    /// Puts the listener at the given transform (a camera, or this object while scenes change).
    /// </summary>
    public void ReparentListener(Transform parent)
    {
        if (listener == null) return;

        listener.transform.SetParent(parent, false);
        listener.transform.localPosition = Vector3.zero;
        listener.transform.localRotation = Quaternion.identity;
    }
}

/// <summary>
/// The background music (WAudio.music). It plays the playlist's songs on source one after another,
/// wrapping at both ends and skipping songs still locked, and keeps the options menu's sound page
/// up to date: its currentSong, songTitle and songArtist, and its volume slider, whose value is
/// saved under pp_volume.
/// </summary>
[System.Serializable]
public class WMusic
{
    /// <summary>
    /// While true, a song that ends is followed by the next one. Stop and FadeOut clear it; playing
    /// a song sets it.
    /// </summary>
    public bool play = true;
    public WQuatadexPlaylist playlist;
    public AudioSource source;
    /// <summary>
    /// Holds the "Music/Next" and "Music/Previous" actions.
    /// </summary>
    public InputActionAsset inputActions;
    [Range(0, 1)]
    public float volume = 1;
    public string pp_volume = "Audio/Music Volume";

    int current;
    bool started;

    WQuatadexOptionsAudio Menu
    {
        get
        {
            if (WGame.game == null || WGame.game.stuff == null || WGame.game.stuff.optionsMenu == null) return null;
            return WGame.game.stuff.optionsMenu.menus.sound;
        }
    }

    /// <summary>
    /// Called each frame by WGame once start-up is over. While play is set and nothing plays, the
    /// current song starts if none has played yet, and otherwise the next one follows the song
    /// that ended.
    /// </summary>
    public void Update()
    {
        if (play && source != null && !source.isPlaying)
        {
            if (!started)
            {
                Restart();
            }
            else if (source.clip != null)
            {
                PlayNext();
            }
        }
    }

    public void Stop()
    {
        play = false;
        if (source != null)
        {
            source.Stop();
        }
    }

    /// <summary>
    /// Plays the current playlist song again from its start, which also ends a mission's own theme.
    /// </summary>
    public void Restart()
    {
        PlaySong(current);
    }

    /// <summary>
    /// Shows the saved volume on the options menu's slider and applies it.
    /// </summary>
    public void GetOptionsSlider()
    {
        if (PlayerPrefs.HasKey(pp_volume))
        {
            volume = PlayerPrefs.GetFloat(pp_volume);
        }

        WQuatadexOptionsAudio menu = Menu;
        if (menu != null && menu.bgmVolume != null)
        {
            menu.bgmVolume.value = volume;
        }
        if (source != null)
        {
            source.volume = volume;
        }
    }

    /// <summary>
    /// Lowers the music to silence over the given seconds of real time, then stops it. Playing a
    /// song in the meantime ends the fade.
    /// </summary>
    public IEnumerator FadeOut(float seconds)
    {
        play = false;
        if (source == null) yield break;

        float start = source.volume;
        for (float t = 0; t < seconds; t += Time.unscaledDeltaTime)
        {
            if (play) yield break;
            source.volume = Mathf.Lerp(start, 0, t / seconds);
            yield return null;
        }
        if (play) yield break;

        Stop();
        source.volume = volume;
    }

    /// <summary>
    /// Plays the playlist's song at this index and makes it the current song. An index outside the
    /// playlist does nothing.
    /// </summary>
    public void PlaySong(int track)
    {
        if (playlist == null || track < 0 || track >= playlist.playlist.Count) return;

        current = track;
        WQuatadexOptionsAudio menu = Menu;
        if (menu != null)
        {
            menu.currentSong = track;
        }
        PlaySong(playlist.playlist[track]);
    }

    /// <summary>
    /// Plays any song, in the playlist or not (a boss theme), from its start. The current song
    /// stays as it was, so Restart goes back to the playlist.
    /// </summary>
    public void PlaySong(WSong song)
    {
        play = true;
        started = true;
        if (source != null)
        {
            source.Stop();
            source.clip = song.clip;
            source.loop = false;
            source.volume = volume;
            if (song.clip != null)
            {
                source.Play();
            }
        }

        WQuatadexOptionsAudio menu = Menu;
        if (menu != null)
        {
            if (menu.songTitle != null) menu.songTitle.text = song.title;
            if (menu.songArtist != null) menu.songArtist.text = song.artist;
        }
    }

    public void PlayNext()
    {
        PlaySong(Step(1));
    }

    public void PlayPrevious()
    {
        PlaySong(Step(-1));
    }

    /// <summary>
    /// The nearest playable song from the current one in the given direction, wrapping around the
    /// playlist. If every other song is locked it comes back to the current one.
    /// </summary>
    int Step(int direction)
    {
        if (playlist == null || playlist.playlist.Count == 0) return -1;

        int track = current;
        for (int i = 0; i < playlist.playlist.Count; i++)
        {
            track = WGameStuff.WraparoundClamp(track + direction, 0, playlist.playlist.Count - 1);
            WSong song = playlist.playlist[track];
            if (!song.locked || song.unlocked)
            {
                break;
            }
        }
        return track;
    }

    /// <summary>
    /// Sets the music volume (0 to 1) and saves it under pp_volume.
    /// </summary>
    public void ChangeVolume(float v)
    {
        volume = Mathf.Clamp01(v);
        if (source != null)
        {
            source.volume = volume;
        }
        PlayerPrefs.SetFloat(pp_volume, volume);
    }
}
