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
