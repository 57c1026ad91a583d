using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;


[System.Serializable]
public class WQuatadexGameScenes
{
  [HideInInspector]public WQuatadexScene current;
  public WQuatadexScene start;
  public WQuatadexScene loading;
  public WQuatadexScene intro;
  public WQuatadexScene mainMenu;
  public WQuatadexScene level;
  public WQuatadexScene ending;
  public WQuatadexScene[] additional;
}


public class WGame : MonoBehaviour
{
  public enum WGameMode
  {
    arcade,        
    free,
    adventure,
    challenge,

    race,
    mpFree,
    mpRace,
    mpTag,
    mpSurvival
  }

  // References
  public WPoolManager poolManager;
  public WAudio sound;
  public WQuatadexGameScenes scenes;
  public WQuatadexRiderDataRider spCharacterAsset;
  public WRider spCharacter;
  public WQuatadexMultiplayer mpController;
  public static WGame game;
  public WGameStuff stuff;    

  // Flags
  public WGameMode gameMode;
  public bool startup;

  //Debugging
  public WDebug debug;

  //Demo Bool
  public bool demo;

  //Other
  public Coroutine sceneLoad;
  public AsyncOperation sceneLoader;
  public WQuatadexSystem systemPrefab;
  public WQuatadexMultiplayer mpPrefab;
  public WQuatadexSceneLevel sceneController;
  public bool multiplayer;
  public bool loading;



  //////INIT////////


  void Awake()
  {
    //first game it gets created, the others are destroyed, they have to be singletons, meaning there can only be one event system
    // in the game and sp and mp having different versions is a problem, specially for UI. so it's needed to create all SP, keep it
    // switched off (which is what we want) and then switch the correct one on when needed, in this case, so this

    if (game == null)
    {
      DoAwake();
    }
    else
    {
      // Only the first instance survives; later copies brought in by other scenes remove
      // themselves.
      Destroy(gameObject);
    }
  }


  void DoAwake()
  {
    // The static reference is set before anything else so later calls through game and WGameStuff
    // find this instance.
    game = this;
    WGameStuff.game = this;
    WGameStuff.pooling = poolManager;
    WGameStuff.Init();

    sound.InitMusicInput();
    
    ///were multitouch is disabled by default on iOS.
    Input.simulateMouseWithTouches = false;
    Input.multiTouchEnabled = true;
    Screen.sleepTimeout = SleepTimeout.NeverSleep;

    WMenu.previousMenus = new List<WMenu>();
    

    //Debug mode, we load everything that we need
    if (debug.debugMode)
    {
      WQuatadexAdventure.gameFile = debug.gameFile;
      if (debug.loadNow)
      {        
        if (gameMode == WGameMode.adventure) {WQuatadexAdventure.newGame = debug.newGame;}
        StartCoroutine(GetSceneStrings());
        if (debug.startPoint != null)
        {
          RiderInit(debug.startPoint);
        }
        else
        {
          WQuatadexStartPoint startPoint = FindObjectOfType<WQuatadexStartPoint>();
          if (startPoint != null)
          {
            RiderInit(startPoint);
          }   
          else
          {
            Debug.LogError("No start points.");
          }        
        }
      }

      if (!debug.sceneSpecific)
      {
        // A scene-specific debug setup lets this object die with its scene; otherwise it persists
        // across loads.
        DontDestroyOnLoad(gameObject);
      }

      if (debug.noMusic)
      {
        sound.music.play = false;
      }

      game.stuff.optionsMenu.menus.sound.MakeSongButtons();
    }

    //To avoid destroying the same playlist that the level uses
    sound.music.playlist = Instantiate(sound.music.playlist);
    // Parenting the copy here keeps it alive across scene loads together with this object.
    sound.music.playlist.transform.SetParent(transform);
    
    if (startup)
    {
      LoadScene(scenes.mainMenu);
    }
  }


  IEnumerator GetSceneStrings()
  {
    //We need to load the translations, if any
    yield return StartCoroutine(WTranslations.Init());

    //And then the strings for the current scene
    if (debug.scene.stringFile != "")
    {
      yield return StartCoroutine(game.stuff.GetSceneStrings(debug.scene.stringFile));
    }
  }


  public void GetSceneLevel(WQuatadexSceneLevel level)
  {
    game.sceneController = level;

    if (multiplayer)
    {
      // In debug mode a level can be opened directly without passing through DoLoadScene, so the
      // multiplayer controller may not exist yet and has to be loaded first.
      if (debug.debugMode && mpController == null)
      {
        StartCoroutine(MPInit());
      }
      else
      {
        mpController.sceneLevel = level;
        mpController.gameMode = gameMode;
        mpController.OnLoaded();
      }
    }
    else
    {
      // The scene's own start point is the default; a debug start point overrides it only in debug
      // mode.
      WQuatadexStartPoint startPoint = sceneController.spStartPoint;

      sound.MuteSFX(false, 0.25f);

      if (debug.debugMode && debug.startPoint != null)
      {
        startPoint = debug.startPoint;
      }

      if (startPoint)
      {
        RiderInit(startPoint);
      }
      else
      {
        Debug.LogError("Couldn't find a start point.");
      }
    }
  }


  public IEnumerator MPInit()
  {
    //Because we won't do it when loading a scene, but when accesing this scene as the debug
    StartCoroutine(LoadMP());
    // The controller is only configured after every shared resource reports loaded, so sceneLevel
    // and gameMode are never set on a missing instance.
    yield return new WaitUntil(() => game.stuff.IsEverythingLoaded()); //wait for the resources to be ok

    mpController.sceneLevel = game.sceneController;
    mpController.gameMode = gameMode;
    mpController.OnLoaded();
  }


  //This event will be launched when the scene level is ready, and it's called from the controller of the scene
  public void RiderInit(WQuatadexStartPoint startPoint = null)
  {
    // Without a system prefab nothing can be spawned, so the SP resources are loaded first and
    // this method is called again with the same start point.
    if (systemPrefab == null)
    {
      StartCoroutine(LoadSPThenInit(startPoint));
      return;
    }

    if (startPoint)
    {
      WQuatadexSystem system = Instantiate(systemPrefab, startPoint.transform.position, startPoint.transform.rotation);
      game.stuff.system = system;

      //Time trial mode
      if (game.gameMode == WGameMode.free || game.gameMode == WGameMode.adventure)
      {
        // A time of -1 is how free and adventure modes are marked as having no time trial.
        system.time = -1;
      }

      //We instantiate the main character, as a prefab, so it's the current sp character  
      system.rider = Instantiate(spCharacter, startPoint.transform.position, startPoint.transform.rotation);
      system.PreInit();

      //We launch the player
      system.PlayerInit(startPoint, 0);
    }
  }


  IEnumerator LoadSPThenInit(WQuatadexStartPoint startPoint = null)
  {
    //Og game it's loaded, but not this one
    StartCoroutine(LoadSP());
    game.stuff.LoadCharacter(spCharacterAsset, -1);
    yield return new WaitUntil(() => (game.stuff.IsEverythingLoaded())); //wait for the resources to be ok
    RiderInit(startPoint);
  }


  void Update()
  {
    WMenu.MenuUpdate();

    // Music is not updated during the first startup load.
    if (!startup)
    {
      sound.music.Update();
    }    
  }


  void FixedUpdate()
  {
    
  }




  //======================
  // SCENES ======
  //======================

  public void LaunchIntro()
  {
    LoadScene(scenes.intro, false);
  }


  public void LoadLevel(WQuatadexScene level, bool mp = false, bool music = true)
  {
    if (level.level.forceMode) gameMode = level.level.mode;
    sceneLoad = StartCoroutine(DoLoadScene(level, music, mp));
  }


  public void LoadScene(WQuatadexScene scene, bool music = true)
  {
    sceneLoad = StartCoroutine(DoLoadScene(scene, music, false)); 
  }


  /// <summary>
  /// Order matters: inputs off, loading screen in, old scene out, strings, new scene, shared
  /// resources, then scene-specific setup. loading stays true for the whole sequence and startup is
  /// cleared only after the first full load.
  /// </summary>
  IEnumerator DoLoadScene(WQuatadexScene scene, bool music = true, bool mp = false)
  {
    loading = true;

    //We need to load the translations
    if (startup)
    {
      yield return StartCoroutine(WTranslations.Init());
    }

    WMenu.Clear();

    //We need to switch off the input, to avoid controller changes just on loading
    sound.music.inputActions.Disable();
    game.stuff.uiInput.Disable();
    game.stuff.riderInput.Disable();

    multiplayer = mp;

    if (scene.noMusic)
    {
      sound.music.Stop();
    }

    sound.MuteSFX(true, 0.25f);

    //We save this scene to check which one is going to unload in the end
    Scene currentScene = SceneManager.GetActiveScene();

    //At this point, we unload the current scene (loading or unloading a level etc) and load the loading screen
    //We have to wait for the previous scene
    if (sceneLoader != null)
    {
      // A previous async operation must finish before a new one replaces sceneLoader, or the loads
      // would overlap.
      yield return new WaitUntil(() => (sceneLoader.isDone));
    }

    // The loading screen is added to the scenes already loaded; the scene captured above is
    // unloaded below unless it is the start scene.
    sceneLoader = SceneManager.LoadSceneAsync(scenes.loading.sceneName, LoadSceneMode.Additive);

    //We wait for this scene to be ready
    yield return new WaitUntil(() => (sceneLoader.isDone));

    //Otherwise, some scripts will be triggered before the textures are loaded.
    yield return new WaitForSecondsRealtime(1);
    sound.ReparentListener(sound.transform);

    //We also have to unload the current scene, except the start one
    if (currentScene.name != scenes.start.sceneName)
    {
      sceneLoader = SceneManager.UnloadSceneAsync(currentScene);
    }

    //We wait for this scene to be ready
    yield return new WaitUntil(() => (sceneLoader.isDone));

    //Now we need to load the new scene and all its stuff, in the mean time, we have the loading screen

    if (scene.stringFile != "")
    {     
      yield return StartCoroutine(stuff.GetSceneStrings(scene.stringFile));
    }

    //Otherwise it won't do it in high speed processors
    yield return new WaitForSecondsRealtime(1);

    //We load the current scene, the level itself
    sceneLoader = SceneManager.LoadSceneAsync(scene.sceneName, LoadSceneMode.Additive);
    sceneLoader.allowSceneActivation = false;

    // With allowSceneActivation false, progress stops at 0.9 and isDone stays false, so waiting on
    // isDone here would never end; 0.9 is the point where the load is finished but not yet
    // activated.
    yield return new WaitUntil(() => (sceneLoader.progress >= 0.9f));

    // Time scale is reset before activation so scripts starting in the new scene never run with a
    // paused or slowed clock left by the previous scene.
    Time.timeScale = 1f;
    sceneLoader.allowSceneActivation = true;

    //We wait for this scene to be ready
    yield return new WaitUntil(() => (sceneLoader.isDone));

    ////Now we can load the rest of the stuff
    SceneManager.SetActiveScene(SceneManager.GetSceneByName(scene.sceneName));

    //We need to load the shared resources
    if (mp)
    {
      // GetSceneLevel below hands the level to the controller LoadMP instantiates, so it is waited for.
      yield return StartCoroutine(LoadMP());
    }
    else
    {
      StartCoroutine(LoadSP());
    }

    yield return new WaitUntil(() => (stuff.IsEverythingLoaded())); //wait for the resources to be ok

    WQuatadexLoadingScreen.OpenScene();

    scenes.current = scene;

    // The fader is cleared only after the scene and its resources are ready, so the player never
    // sees a half-built scene.
    stuff.fader.Action("Not");

    if (!scene.noMusic && !sound.music.play)
    {
      sound.music.Restart();
    }

    //At this point is when we have to send everything else, so first, we have to check the type of scene we're loading
    if (scene.isLevel)
    {
      if (WQuatadexSceneLevel.level != null)
      {
        GetSceneLevel(WQuatadexSceneLevel.level);
      }
    }
    else if (scene == scenes.mainMenu)
    {
      sound.music.GetOptionsSlider();

      //We switch the controls
      sound.music.inputActions.Enable();
      stuff.SwitchToUI(true, false);
    }

    // Music input was disabled at the start of the load and is re-enabled for every scene type
    // here.
    sound.music.inputActions.Enable();

    ///First loading done, we switch off the flag
    if (startup)
    {
      startup = false;
    }

    loading = false;
  }


  

  public void UnloadLoadingScreen()
  {
    sceneLoader = SceneManager.UnloadSceneAsync(scenes.loading.sceneName);
  }




  public IEnumerator LoadSP()
  {
    // Adventure rides the saved rider: a new game reads it from file 0, otherwise the saved game
    // file selects it. The other modes keep the rider picked in the menu.
    int file = (WQuatadexAdventure.newGame) ? 0 : WQuatadexAdventure.gameFile;
    if (gameMode == WGameMode.adventure)
      game.stuff.riderData.riders[PlayerPrefs.GetInt(WQuatadexAdventure.S_CurrentRider(file))].Load();
    stuff.LoadController<WQuatadexSystem>(stuff.resources.systemPrefab);
    yield return new WaitUntil(() => (stuff.controllerLoader.isDone));

    // controllerLoader is shared by LoadSP and LoadMP, so the asset is read right after its own
    // isDone wait, before another load can reuse it.
    systemPrefab = (WQuatadexSystem)stuff.controllerLoader.asset;
  }


  public IEnumerator LoadMP()
  {
    stuff.LoadController<WQuatadexMultiplayer>(stuff.resources.mpPrefab);
    yield return new WaitUntil(() => (stuff.controllerLoader.isDone));

    mpPrefab = (WQuatadexMultiplayer)stuff.controllerLoader.asset;

    mpController = Instantiate(mpPrefab);
  }


  //Reloads the current level/scene
  public void ReloadScene()
  {
    LoadScene(scenes.current, true);
  }

  public void ReloadLevel(bool mp = false)
  {
    LoadLevel(scenes.current, mp);
  }



  ///////Quit game
  
  
  public static void QuitGame()
  {
    game.StartCoroutine(game.DoQuitGame());
  }


  public IEnumerator DoQuitGame()
  {
    // The loading screen is shown over the loaded scenes before the application quits; Single
    // mode would unload the start scene, and this coroutine with it.
    sceneLoader = SceneManager.LoadSceneAsync(scenes.loading.sceneName, LoadSceneMode.Additive);

    //We wait for this scene to be ready
    yield return new WaitUntil(() => (sceneLoader.isDone));
    yield return new WaitForSecondsRealtime(1);

    Application.Quit();
  }

}
