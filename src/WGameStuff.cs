using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

/// <summary>
/// The game's shared references (WGame.stuff): event systems, input assets, translations, options,
/// rider data and the fader, the loads of the system prefab, riders and strings, and the switch
/// between UI and rider input. Its static half holds the helpers every script uses.
/// </summary>
public class WGameStuff : MonoBehaviour
{
    // Static references, set by WGame before Init.
    public static WGame game;
    public static WPoolManager pooling;

    /// <summary>
    /// The screen's resolution when the game started, before any option changed it.
    /// </summary>
    public static Resolution nativeRes;

    /// <summary>
    /// The "Cull Field" layer and its mask, for WCullable. Set by Init; until then they match
    /// nothing.
    /// </summary>
    public static int l_cullField = -1;
    public static int m_cullField = 0;

    // References
    public EventSystem eventSystem;
    public EventSystem touchEventSystem;
    /// <summary>
    /// The "UI/..." actions (Pause, Next Switch Point, Previous Switch Point and the menus').
    /// </summary>
    public InputActionAsset uiInput;
    /// <summary>
    /// The "Rider/..." actions (Move, Camera, Jump, Dash/Trick/Spray, Turn, Tag).
    /// </summary>
    public InputActionAsset riderInput;
    public WTranslations translations;
    public WQuatadexOptionsMenu optionsMenu;
    public WQuatadexRiderData riderData;
    public WFader fader;
    public WQuatadexSystem system;
    public WGameStuffResources resources;
    /// <summary>
    /// Shown while a rider loads (EnableCharLoader). May be left empty.
    /// </summary>
    public GameObject charLoader;

    // Loads
    [HideInInspector] public ResourceRequest controllerLoader;
    [HideInInspector] public ResourceRequest charLoadSP;
    ResourceRequest[] charLoadMP = new ResourceRequest[WQuatadexMultiplayer.maxPlayers];

    /// <summary>
    /// The language's own strings are Locales/(dir)/Game; a scene's are Locales/(dir)/(stringFile).
    /// </summary>
    const string gameStrings = "Game";


    //////INIT////////

    /// <summary>
    /// Called once by WGame.DoAwake, after game and pooling are set.
    /// </summary>
    public static void Init()
    {
        WMenu.Init();
        nativeRes = Screen.currentResolution;
        l_cullField = LayerMask.NameToLayer("Cull Field");
        m_cullField = LayerMask.GetMask("Cull Field");
    }


    //======================
    // LOADING ======
    //======================

    /// <summary>
    /// Starts loading a controller prefab (the system or the multiplayer one) by its Resources
    /// path. controllerLoader holds the request; its asset is the prefab's T.
    /// </summary>
    public void LoadController<T>(string prefab) where T : Object
    {
        controllerLoader = Resources.LoadAsync<T>(prefab);
    }

    public void LoadCharacter(WQuatadexRiderDataRider r, int player = -1)
    {
        LoadCharacter(r.prefab, player);
    }

    /// <summary>
    /// Starts loading a rider prefab by its Resources path. When it is loaded it becomes
    /// WGame.spCharacter for player -1 (charLoadSP holds the request), or the character of that
    /// multiplayer player's select window. A later load for the same player replaces an earlier
    /// one still running.
    /// </summary>
    public void LoadCharacter(string prefab, int player)
    {
        ResourceRequest request = Resources.LoadAsync<WRider>(prefab);
        EnableCharLoader(true);

        if (player < 0)
        {
            charLoadSP = request;
            request.completed += operation =>
            {
                if (charLoadSP == request)
                {
                    game.spCharacter = request.asset as WRider;
                }
                EnableCharLoader(!AreCharactersLoaded());
            };
        }
        else
        {
            // The window is taken now: the multiplayer list is compacted when the match starts.
            WQuatadexMPSelectWindow window = game.mpController.players[player];
            charLoadMP[player] = request;
            request.completed += operation =>
            {
                if (charLoadMP[player] == request)
                {
                    window.character = request.asset as WRider;
                }
                EnableCharLoader(!AreCharactersLoaded());
            };
        }
    }

    public void EnableCharLoader(bool enable)
    {
        if (charLoader != null)
        {
            charLoader.SetActive(enable);
        }
    }

    /// <summary>
    /// A load never started counts as done.
    /// </summary>
    static bool IsDone(AsyncOperation load)
    {
        return load == null || load.isDone;
    }

    bool AreCharactersLoaded()
    {
        if (!IsDone(charLoadSP)) return false;
        foreach (ResourceRequest load in charLoadMP)
        {
            if (!IsDone(load)) return false;
        }
        return true;
    }

    /// <summary>
    /// True when the riders, the controller and both string tables are loaded, or were never
    /// asked for.
    /// </summary>
    public bool IsEverythingLoaded()
    {
        return AreCharactersLoaded() && IsDone(controllerLoader) && AreStringsLoaded(false) && AreStringsLoaded(true);
    }

    public bool AreStringsLoaded(bool scene)
    {
        return translations.AreStringsLoaded(scene);
    }

    /// <summary>
    /// Loads a language's strings, and again the current scene's strings in it, if a scene has
    /// any.
    /// </summary>
    public IEnumerator GetLanguage(int language)
    {
        yield return translations.GetStrings(translations.translations[language].dir + "/" + gameStrings);

        if (!string.IsNullOrEmpty(translations.currentSceneFile))
        {
            yield return translations.GetStrings(translations.translations[language].dir + "/" + translations.currentSceneFile, true);
        }
    }

    /// <summary>
    /// Loads a scene's strings in the game's language, and remembers the file for language changes.
    /// </summary>
    public IEnumerator GetSceneStrings(string file)
    {
        translations.currentSceneFile = file;
        yield return translations.GetStrings(translations.translations[WLanguage.gameLanguage].dir + "/" + file, true);
    }


    //======================
    // INPUT ======
    //======================

    /// <summary>
    /// ui true turns the UI input on and the rider input off; false turns the rider input on and
    /// the UI input off except for UI/Pause, which stays on while riding. With second set only the
    /// UI input is switched and the rider input is left as it is (the language change holds off
    /// the UI while it loads, even in the pause menu).
    /// </summary>
    public void SwitchToUI(bool ui = true, bool second = false)
    {
        if (ui)
        {
            uiInput.Enable();
            if (!second) riderInput.Disable();
        }
        else
        {
            uiInput.Disable();
            if (!second)
            {
                riderInput.Enable();
                uiInput["UI/Pause"].Enable();
            }
        }
    }

    public static void EnableMouse(bool enable)
    {
        Cursor.visible = enable;
        Cursor.lockState = enable ? CursorLockMode.None : CursorLockMode.Locked;
    }


    //======================
    // HELPERS ======
    //======================

    /// <summary>
    /// ifTrue when c is true, ifFalse otherwise. For example BoolFork(on, 0, 1) gives 1 for on.
    /// </summary>
    public static float BoolFork(bool c, float ifFalse, float ifTrue)
    {
        return c ? ifTrue : ifFalse;
    }

    public static string BoolFork(bool c, string ifFalse, string ifTrue)
    {
        return c ? ifTrue : ifFalse;
    }

    /// <summary>
    /// Moves v toward 0 by one fixed step's share of the given seconds, and stops at 0: a value of
    /// 1 reaches 0 after that many seconds of fixed steps.
    /// </summary>
    public static float Countdown(float v, float seconds)
    {
        float step = Time.fixedDeltaTime / seconds;
        if (v > 0) return Mathf.Max(0, v - step);
        if (v < 0) return Mathf.Min(0, v + step);
        return 0;
    }

    /// <summary>
    /// Real frame time in 60ths of a second, so per-frame amounts tuned at 60 fps hold at any
    /// frame rate and time scale.
    /// </summary>
    public static float UnscaledDeltaTimesSixty()
    {
        return Time.unscaledDeltaTime * 60f;
    }

    /// <summary>
    /// Brings an angle from 0..360 (as eulerAngles gives) into -180..180, then clamps it.
    /// </summary>
    public static float ClampAngle(float angle, float min, float max)
    {
        angle = Mathf.Repeat(angle + 180f, 360f) - 180f;
        return Mathf.Clamp(angle, min, max);
    }

    /// <summary>
    /// The vector with its height removed (y = 0).
    /// </summary>
    public static Vector3 Flatten(Vector3 v)
    {
        return new Vector3(v.x, 0, v.z);
    }

    /// <summary>
    /// The vector with its part along the transform's up removed.
    /// </summary>
    public static Vector3 Flatten(Vector3 v, Transform tf)
    {
        return Vector3.ProjectOnPlane(v, tf.up);
    }

    /// <summary>
    /// A stick's (x, y) on the ground plane: (x, 0, y).
    /// </summary>
    public static Vector3 SwapYZ(Vector2 v)
    {
        return new Vector3(v.x, 0, v.y);
    }

    /// <summary>
    /// A stick's (x, y) as camera turn degrees: y turns the pitch (x), x the yaw (y).
    /// </summary>
    public static Vector3 TurnXY(Vector2 v)
    {
        return new Vector3(v.y, v.x, 0);
    }

    public static bool IsInLayerMask(int layer, LayerMask mask)
    {
        return layer >= 0 && layer < 32 && (mask.value & (1 << layer)) != 0;
    }

    /// <summary>
    /// Wraps v into min..max, both included: max + 1 gives min and min - 1 gives max.
    /// </summary>
    public static int WraparoundClamp(int v, int min, int max)
    {
        if (max < min) return min;
        int range = max - min + 1;
        return ((v - min) % range + range) % range + min;
    }

    /// <summary>
    /// Seconds as "m:ss.cc", for example 83.456 gives "1:23.45". Negative times show as 0.
    /// </summary>
    public static string ToMinutes(float seconds)
    {
        int hundredths = Mathf.FloorToInt(Mathf.Max(0, seconds) * 100f);
        int minutes = hundredths / 6000;
        int secs = (hundredths / 100) % 60;
        int rest = hundredths % 100;
        return minutes.ToString() + ":" + secs.ToString("00") + "." + rest.ToString("00");
    }

    /// <summary>
    /// A random int in min..max-1 other than except (unless it is the only one).
    /// </summary>
    public static int RandomBut(int min, int max, int except)
    {
        return RandomBut(min, max, new List<int> { except });
    }

    /// <summary>
    /// A random int in min..max-1 that is not in except; when every one is excluded, any of them.
    /// </summary>
    public static int RandomBut(int min, int max, List<int> except)
    {
        List<int> allowed = new List<int>();
        for (int i = min; i < max; i++)
        {
            if (!except.Contains(i)) allowed.Add(i);
        }
        if (allowed.Count == 0) return Random.Range(min, max);
        return allowed[Random.Range(0, allowed.Count)];
    }

    /// <summary>
    /// Waits the lifetime, then destroys the object, or hands it back to the pool to be reused.
    /// </summary>
    public static IEnumerator Live(GameObject g, float lifetime, bool destroy)
    {
        yield return new WaitForSeconds(lifetime);
        if (destroy)
        {
            Destroy(g);
        }
        else
        {
            pooling.Pool(g);
        }
    }
}
