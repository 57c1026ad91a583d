/*
 * Drives the main menu. Start waits until WGame.game stops loading, then Init takes the shared
 * rider data, reads saved progress from PlayerPrefs outside demo mode and builds the list of
 * selectable riders, after which Call("start") opens the title. UI events send string commands to
 * Call, which switches menus, sets the game mode and the scene to load, and plays sounds. Choosing
 * a rider loads the character in a coroutine and, once everything is loaded, loads levelToLoad
 * through LaunchGame. Init must run before Call, since many cases read riderData and
 * availableRiders.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WQuatadexMainMenu : MonoBehaviour
{
    public WGame                            game;
    public WQuatadexMainMenuAnim              anim;
    public WQuatadexOptionsMenu               options;
    public WQuatadexRiderData                riderData;
    public WQuatadexRiderDataIcons           riderDataVisuals;
    /// <summary>
    /// Riders that were never locked or have been unlocked, kept in riderData.riders order; indexes
    /// from the rider buttons and the carousel refer to this list, not to riderData.riders.
    /// </summary>
    private List<WQuatadexRiderDataRider>    availableRiders;
    
    public WQuatadexMainMenuElements         menus;

    public WScoreboard                      scoreboardPrefab;


    /// <summary>
    /// Scene that LaunchGame passes to game.LoadLevel; SelectLevel or a mode case sets it, and it
    /// stays null until one of them runs.
    /// </summary>
    private WQuatadexScene                   levelToLoad;
    /// <summary>
    /// Carousel position in availableRiders; next and previous move it and wrap it into range, and
    /// ChangeRider(int) resets it.
    /// </summary>
    private int touchRider;
    private int selectedRider;
    /// <summary>
    /// The running DoSelectRider coroutine, kept so that a new selection can stop the earlier one.
    /// </summary>
    private Coroutine                       loadingRider;

    private void Start()
    {
        StartCoroutine(WaitTilLoaded());
    }

    private IEnumerator WaitTilLoaded()
    {
        // Init reads WGame.game.stuff, so it has to wait until the game has finished loading.
        yield return new WaitUntil(delegate { return !WGame.game.loading; });
        Init();
        Call("start");
    }

    private void Init()
    {
        // Replaces whatever was assigned in the inspector with the shared rider data, then
        // attaches this scene's icons to it.
        riderData   = WGame.game.stuff.riderData;
        riderData.icons = riderDataVisuals;
        WGame.game.sound.ReparentListener(anim.camera.transform);
        // Demo builds skip PlayerPrefs, so save slot buttons and rider unlocks keep their current
        // state.
        if(!WGame.game.demo)
            DataCheck();

        riderData.EnableIcons();
        riderData.EnableModels();

        // With riders[3] locked and not unlocked, the list holds all the other riders, and every
        // rider after it moves down one index.
        availableRiders = new List<WQuatadexRiderDataRider>();
        foreach(WQuatadexRiderDataRider r in riderData.riders)
        {
            if(!r.locked || r.unlocked)
                availableRiders.Add(r);
        }

        WScoreboard.global = new WScoreboardParams();
        WScoreboard.prefab = scoreboardPrefab;
    }

    public void Animate(string trig) => anim.Animate(trig);

    public void Call(string call)
    {
        switch(call)
        {
            case "start":
                // game and options are assigned only here, so any case that reads game depends on
                // "start" having run first.
                game        = WGame.game;
                options     = game.stuff.optionsMenu;

                Call("sound4");
                menus.title.Open(false);
                
                // The flag is stored on the shared options menu and set before loading, so
                // LoadSettings runs only while it is still false.
                if(!WGame.game.stuff.optionsMenu.optionsLoaded)
                {
                    WGame.game.stuff.optionsMenu.optionsLoaded = true;
                    options.LoadSettings();
                }
                // Multiplayer tracks are listed and built only when the multiplayer menu object is
                // active.
                if(menus.multiplayer.gameObject.activeSelf)
                {
                    menus.multiplayer.ListTracks(menus.multiplayer.tracks.tracks);
                    menus.multiplayer.MakeTracks();
                }
                WGame.game.stuff.SwitchToUI(true, false);
            break;

            case "quit":
                menus.title.Close();
                WGame.QuitGame();
            break;

            case "backToMain":
                anim.Levels(false);
                WMenu.Back();
            break;

            case "back":
                WMenu.Back();
            break;

            case "toRiders":
                WMenu.ChangeMenu(menus.riders);
                // Blends animator layer 2 toward weight 1 over half a second; "backToLevel" blends
                // it back to 0.
                StartCoroutine(anim.WeightLerp(2, 1, 0.5f));
                Call("sound2");
            break;

            case "mode_adventure":
                game.gameMode = WGame.WGameMode.adventure;
                // toLevels then selects the same main level scene again.
                levelToLoad = WGame.game.scenes.level;
                WMenu.ChangeMenu(menus.adventure);
                Call("toLevels");
            break;
            case "mode_challenge":
                game.gameMode = WGame.WGameMode.challenge;
                WMenu.ChangeMenu(menus.challenge);
                Call("toLevels");
            break;
            case "mode_tutorial":
                game.gameMode = WGame.WGameMode.free;
                // Tutorial skips the rider menu and starts loading at once with the first rider in
                // riderData.riders and the first additional scene.
                levelToLoad = WGame.game.scenes.additional[0];
                SelectRider(riderData.riders[0]);
            break;

            case "mode_free":
                game.gameMode = WGame.WGameMode.free;
                Call("toLevels");
            break;
            case "toLevels":
                // Resets levelToLoad to the main level scene, so challenge and free mode also end
                // up with it unless something changes it later.
                SelectLevel(WGame.game.scenes.level);
                anim.Levels(true);
                Animate("Levels");
                Call("sound2");
            break;

            case "backToLevel":
                StartCoroutine(anim.WeightLerp(2, 0f, 0.5f));
                WMenu.Back();

                // Backing out of a race puts the mode back to challenge.
                if(game.gameMode == WGame.WGameMode.race)
                    game.gameMode = WGame.WGameMode.challenge;
            break;

            // Turns a fixed slot in riderData.riders into its index in availableRiders, because
            // ChangeRider(int) indexes the filtered list; for example, if riders[1] is
            // unavailable, riders[2] is at index 1.
            case "r_nat":
                ChangeRider(availableRiders.IndexOf(riderData.riders[0]));
            break;
            case "r_zinnie":
                ChangeRider(availableRiders.IndexOf(riderData.riders[1]));
            break;
            case "r_jae":
                ChangeRider(availableRiders.IndexOf(riderData.riders[2]));
            break;
            case "r_nns":
                ChangeRider(availableRiders.IndexOf(riderData.riders[3]));
            break;

            case "r_anne":
                ChangeRider(availableRiders.IndexOf(riderData.riders[4]));
            break;

            case "r_rodrat1":
                ChangeRider(availableRiders.IndexOf(riderData.riders[5]));
            break;
            case "r_rodrat2":
                ChangeRider(availableRiders.IndexOf(riderData.riders[6]));
            break;
            case "r_rodrat3":
                ChangeRider(availableRiders.IndexOf(riderData.riders[7]));
            break;

            // false means forward, so "r_next" advances and "r_prev" goes back.
            case "r_next":
                ChangeRider(false);
            break;
            case "r_prev":
                ChangeRider(true);
            break;

            // sound1 to sound4 map to universal sound indices 0 to 3.
            case "sound1":
                game.sound.PlayUniversalSound(0);
            break;
            case "sound2":
                game.sound.PlayUniversalSound(1);
            break;
            case "sound3":
                game.sound.PlayUniversalSound(2);
            break;
            case "sound4":
                game.sound.PlayUniversalSound(3);
            break;

            case "launch":
            // Both commands close the rider menu and load the rider at selectedRider; the level
            // launches once loading finishes.
            case "r_select":
                menus.riders.Close();
                SelectRider(availableRiders[selectedRider]);
            break;

            case "options":
                WMenu.ChangeMenu(options.menu);
            break;

            case "mode_mp":
                // Multiplayer preselects the main level scene and opens the multiplayer mode menu.
                SelectLevel(WGame.game.scenes.level);
                WMenu.ChangeMenu(menus.multiplayer.menu.mode);
                anim.Levels(true);
                Call("sound2");
            break;

            case "mp_race_start":
                LaunchGame(true);
            break;
        }
    }

    /// <summary>
    /// Stopping the earlier coroutine means only the latest choice goes on to launch the game.
    /// </summary>
    public void SelectRider(WQuatadexRiderDataRider r)
    {
        if(loadingRider != null)
            StopCoroutine(loadingRider);
        loadingRider = StartCoroutine(DoSelectRider(r));
    }

    /// <summary>
    /// Starts loading the character, checks IsEverythingLoaded each frame until it is true, then
    /// loads levelToLoad.
    /// </summary>
    public IEnumerator DoSelectRider(WQuatadexRiderDataRider r)
    {
        WGame.game.stuff.LoadCharacter(r);
        yield return new WaitUntil(() => WGame.game.stuff.IsEverythingLoaded());
        LaunchGame();
    }

    public void LoadGame(int file)
    {   
        // In debug mode the save slot number is left as it is, but newGame is still set.
        if(!WGame.game.debug.debugMode)
            WQuatadexAdventure.gameFile = file;
        WQuatadexAdventure.newGame = false;
        LaunchGame();
    }

    public void NewGame(int file)
    {
        if(!WGame.game.debug.debugMode)
            WQuatadexAdventure.gameFile = file;
        WQuatadexAdventure.newGame = true;
        // Clears unlocks before the intro, so a new game starts with only the riders and songs
        // that were never locked.
        ResetData();
        WGame.game.LaunchIntro();
    }

    public void ResetData()
    {
        foreach(WQuatadexRiderDataRider r in riderData.riders)
        {
            // Only riders flagged locked lose their unlock; riders that were never locked stay
            // available.
            if(r.locked)
                r.unlocked = false;
        }
        List<WSong> songs = WGame.game.sound.music.playlist.playlist;
        for(int i = 0; i < songs.Count; i++)
        {
            if(songs[i].locked)
            {
                songs[i].unlocked   = false;
                // Song i and songButtons[i] have to refer to the same song, because the same index
                // is used for both.
                WGame.game.stuff.optionsMenu.menus.sound.songButtons[i].interactable = false;
            }
        }
    }

    public void DataCheck()
    {
        // PlayerPrefs.GetInt returns 0 for a missing key, so a slot that was never saved gets its
        // load button disabled and its clear indicator hidden; index 0 is not checked.
        for(int i = 1; i < menus.files.Length; i++)
        {
            if(PlayerPrefs.GetInt(WQuatadexAdventure.S_GameFile(i)) != 1)
                menus.files[i].loadButton.interactable = false;
            menus.files[i].clearIndicator.gameObject.SetActive(PlayerPrefs.GetInt(WQuatadexAdventure.S_Boss(i)) == 1);
        }
        for(int i = 1; i < riderData.riders.Count; i++)
        {
            // Only sets unlocks to true and never clears them; rider 0 is skipped.
            if(PlayerPrefs.GetInt(WQuatadexAdventure.S_RiderGame(i)) == 1)
                riderData.riders[i].unlocked = true;
        }
    }

    public void ChangeMenu(WMenu from, WMenu to)
    {
        from.Close();
        to.Open();
    }

    public void ChangeRider(int r)
    {
        // The animator and icons get a copy of the full rider list, so they work by slot in
        // riderData.riders, while r is an index into availableRiders.
        anim.ChangeRider(new List<WQuatadexRiderDataRider>(riderData.riders), availableRiders[r]);
        riderData.icons.ChangeRider(new List<WQuatadexRiderDataRider>(riderData.riders), availableRiders[r]);
        // The select sound plays on the audio source that matches the rider's slot in the full
        // list.
        WAudio.PlayInterruptible(availableRiders[r].selectSound, riderData.icons.audioSources[riderData.riders.IndexOf(availableRiders[r])]);
        // Keeps the carousel position and the launch choice on the same rider.
        selectedRider = touchRider = r;
        Call("sound1");
    }

    public void ChangeRider(bool prev)
    {
        if(prev)
            touchRider--;
        else
            touchRider++;
        // The double modulo keeps negative values in range: with 5 available riders, -1 becomes
        // (-1 % 5 + 5) % 5 = 4, and 5 becomes 0.
        touchRider = (touchRider % availableRiders.Count + availableRiders.Count) % availableRiders.Count;
        selectedRider = touchRider;
        // Only moves the event system selection to the rider's icon; this method plays no sound or
        // animation itself.
        WMenu.eventSystem.SetSelectedGameObject(riderData.icons.icons[riderData.riders.IndexOf(availableRiders[touchRider])]);
    }

    public void SelectLevel(WQuatadexScene level) => levelToLoad = level;

    public void LaunchGame(bool mp = false) => game.LoadLevel(levelToLoad, mp);
}
