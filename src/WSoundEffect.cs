using UnityEngine;

public class WSoundLibrary : MonoBehaviour
{
    public WSoundBank[] sfx;
    public WLoopableBank[] loops;

    /// <summary>
    /// An out-of-range bank gives a new empty sound. An out-of-range index falls back to the bank's
    /// first entry, so each bank needs at least one sound.
    /// </summary>
    public WSoundEffect Get(int x, int y)
    {
        WSoundEffect returnSound = new WSoundEffect();

        if (x < sfx.Length)
        {
            if (y < sfx[x].sounds.Length)
            {
                returnSound = sfx[x].sounds[y];
            }
            else
            {
                returnSound = sfx[x].sounds[0];
            }
        }

        return returnSound;
    }

    public WLoopable GetLoop(int x, int y)
    {
        WLoopable returnLoop = new WLoopable();

        if (x < loops.Length)
        {
            if (y < loops[x].loops.Length)
            {
                returnLoop = loops[x].loops[y];
            }
            else
            {
                returnLoop = loops[x].loops[0];
            }
        }

        return returnLoop;
    }
}

[System.Serializable]
public class WSoundBank
{
    public string name;
    public WSoundEffect[] sounds;
}

[System.Serializable]
public class WLoopableBank
{
    public string name;
    public WLoopable[] loops;
}

/// <summary>
/// One sound with its variants: a random clip of clips plays at volume and pitch. A new sound has
/// no clips, and the players skip a sound without clips.
/// </summary>
[System.Serializable]
public class WSoundEffect
{
    public AudioClip[] clips = new AudioClip[0];
    [Range(0, 1)]
    public float volume = 1;
    public float pitch = 1;
}

/// <summary>
/// A looped sound: intro plays once as it starts, then one of loop's clips repeats.
/// </summary>
[System.Serializable]
public class WLoopable
{
    public WSoundEffect intro = new WSoundEffect();
    public WSoundEffect loop = new WSoundEffect();
}
