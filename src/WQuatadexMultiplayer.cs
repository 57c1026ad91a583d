/*
 * Runs a local split-screen lobby and the match that follows. OnLoaded picks start points for the
 * game mode, turns off the shared UI input and gives each of four select windows its own event
 * system. Joining players get devices through AssignDevices, then choose and ready a rider through
 * Call, SetCharacter and SelectCharacter. TryGameStart launches DoGameStart once every joined
 * player is ready; it keeps only ready windows, waits for loading, spawns one system per rider
 * with RiderInit and starts mode-specific play. GameEnd hands input back to the shared UI, and
 * WQuatadexMPInGame reaches this instance through the static mpController to track tag and
 * survival state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.UI;

/// <summary>
/// Drives the local split-screen lobby and match start; mpController is set in OnLoaded, and
/// WQuatadexMPInGame reaches this instance through it.
/// </summary>
public class WQuatadexMultiplayer : MonoBehaviour
{
    /// <summary>
    /// RiderInit picks one of these three prefabs from CountPlayers: 2 riders take the 2P prefab, 3
    /// or 4 take the 4P prefab, and any other count keeps the 1P prefab.
    /// </summary>
    public WQuatadexMPSystem systemPrefab1P;
    public WQuatadexMPSystem systemPrefab2P;
    public WQuatadexMPSystem systemPrefab4P;

    /// <summary>
    /// Indexed by lobby slot until SortPlayers replaces it with only the ready windows, which
    /// shifts indices; OnLoaded reads entries 0 to maxPlayers-1, so it needs at least four.
    /// </summary>
    public WQuatadexMPSelectWindow[] players;
    public WQuatadexMPMenus menus;
    public WQuatadexMPSettings settings;
    public WQuatadexMPEffects effects;
    public WQuatadexMPInterface ui;
    public Animator hider;
    public WGame.WGameMode gameMode;
    public static WQuatadexMultiplayer mpController;
    public WQuatadexMPInGame inGame;
    public Camera trailCam;



    /// <summary>
    /// One device array per player slot; RemovePlayer empties its entry rather than removing it,
    /// so later indices keep their positions and the next join fills it.
    /// </summary>
    private List<InputDevice[]> playerDevices = new List<InputDevice[]>();

    public const int maxPlayers = 4;
    /// <summary>
    /// Counts joined players: AddPlayer increments it and RemovePlayer decrements it. Readiness is
    /// tracked separately in ready.
    /// </summary>
    public int playerCount = 0;
    /// <summary>
    /// Both arrays are created in OnLoaded and indexed by lobby slot; selected holds the rider
    /// index last shown by SetCharacter.
    /// </summary>
    private bool[] ready;
    private int[] selected;
    public WQuatadexSceneLevel sceneLevel;

    /// <summary>
    /// Set by GameStart and never cleared here, so any later start request is ignored.
    /// </summary>
    private Coroutine gameStarting;

    /// <summary>
    /// Gates OnPlayerJoined. It is turned on by OnLoaded and RemovePlayer, and turned off when the
    /// lobby fills or the match begins.
    /// </summary>
    private bool listening = false;

    public void OnLoaded()
    {
        mpController = this;

        WQuatadexStartPoint[] cachedStartPoints = new WQuatadexStartPoint[0];

        // Free mode uses the scene's MP start points, race mode uses the start points of a track
        // cloned from the static trackPrefab, and every other mode uses the scene's spawn points.
        switch (gameMode)
        {
            case WGame.WGameMode.mpFree:
                cachedStartPoints = sceneLevel.mpStartPoints;
                break;
            case WGame.WGameMode.mpRace:
                settings.race.track = Instantiate(WQuatadexMPRaceController.trackPrefab);
                cachedStartPoints = settings.race.track.startPoints;
                break;
            default:
                cachedStartPoints = sceneLevel.mpSpawnPoints;
                break;
        }
        settings.startPoints = cachedStartPoints; 

        selected = new int[maxPlayers];
        ready = new bool[maxPlayers];

        // The shared UI input and both shared event systems are switched off so that each player's
        // own event system drives only that player's window.
        WGame.game.stuff.uiInput.Disable();
        WMenu.eventSystem.enabled = false;
        WGame.game.stuff.touchEventSystem.enabled = false;

        for (int i = 0; i < maxPlayers; i++)
        {
            WMenu.mpEventSystems[i] = players[i].eventSystem;
            players[i].deviceSelect.OpenMP(i, false);
        }

        WGame.game.sound.ReparentListener(transform);

        menus.main.SetActive(true);
        listening = true;

        LockCharacters();
    }

    /// <summary>
    /// Join callback; it is ignored until OnLoaded runs and after the lobby fills or the match
    /// begins, and the new player takes the first slot a player left, else the next one.
    /// </summary>
    private void OnPlayerJoined(PlayerInput input)
    {
        if (listening == false)
            return;
        // Freed slots hold empty device arrays. For example, with slots 0 to 2 joined and slot 1
        // leaving, playerCount drops to 2 and the next join takes slot 1. With no freed slot,
        // playerCount equals the list length, so the join appends.
        int left = playerDevices.FindIndex(d => d.Length == 0);
        AssignDevices(input, input.devices.ToArray(), left >= 0 ? left : playerCount);
    }

    //extra characters
    public void LockCharacters()
    {
        // usable[k] is true when rider k is not locked or it has already been unlocked.
        bool[] usable = new bool[WGame.game.stuff.riderData.riders.Count];
        for (int i = 0; i < WGame.game.stuff.riderData.riders.Count; i++)
        {
            usable[i] = !WGame.game.stuff.riderData.riders[i].locked || WGame.game.stuff.riderData.riders[i].unlocked;
        }

        // For every window, buttons of riders that are locked and not yet unlocked are hidden. Any
        // navigation link pointing at a hidden button is removed. Left and right links are then
        // redirected to the nearest usable button.
        foreach (WQuatadexMPSelectWindow player in players)
        {
            for (int i = 0; i < player.charButtons.Length; i++)
            {
                if (WGame.game.stuff.riderData.riders[i].locked && !WGame.game.stuff.riderData.riders[i].unlocked)
                {
                    player.charButtons[i].interactable = false;
                    player.charButtons[i].gameObject.SetActive(false);
                    //change nav
                    for (int j = 0; j < player.charButtons.Length; j++)
                    {
                        Navigation nav = player.charButtons[j].navigation;
                        if (nav.selectOnUp == player.charButtons[i])
                        {
                            nav.selectOnUp = null;
                        }
                        if (nav.selectOnDown == player.charButtons[i])
                        {
                            nav.selectOnDown = null;
                        }
                        if (nav.selectOnLeft == player.charButtons[i])
                        {
                            nav.selectOnLeft = null;
                            //look for acceptable button left
                            for (int k = j - 1; k >= 0; k--)
                            {
                                if(usable[k] != false)
                                {
                                    nav.selectOnLeft = player.charButtons[k];
                                    break;
                                }
                            }
                        }
                        if (nav.selectOnRight == player.charButtons[i])
                        {
                            nav.selectOnRight = null;
                            //look for acceptable button to the right
                            for (int k = j + 1; k < usable.Length; k++)
                            {
                                if (usable[k])
                                {
                                    nav.selectOnRight = player.charButtons[k];
                                    break;
                                }
                            }
                        }
                        player.charButtons[j].navigation = nav;
                    }
                }
                else if (!WGame.game.stuff.riderData.riders[i].locked)
                {
                    player.charButtons[i].interactable = true;
                }
            }
        }
    }

    public void TryGameStart()
    {
        // CountPlayers counts windows with a character set, while EnoughReadies compares ready
        // flags against playerCount; both checks must pass.
        if (CountPlayers() >= 1 && EnoughReadies())
        {
            GameStart();
        }
    }

    private void GameStart()
    {
        if (gameStarting == null)
        {
            gameStarting = StartCoroutine(DoGameStart());
        }
    }

    private IEnumerator DoGameStart()
    {
        // New joins are blocked before the roster is frozen.
        listening = false;

        hider.Play("mp_select_done1");
        menus.canStart.Close();
        // From here on, players holds only ready windows. For example, with slots 0 and 2 ready,
        // players becomes [slot 0, slot 2], and slot 2 spawns as player 1.
        SortPlayers();

        // The first wait covers the rider prefabs queued by SelectCharacter. The second lets the
        // first hider animation run to its end.
        yield return new WaitUntil(() => WGame.game.stuff.IsEverythingLoaded()); //wait til loading done
        yield return new WaitUntil(() => hider.GetCurrentAnimatorStateInfo(0).normalizedTime >= 1);
        menus.main.SetActive(false);

        // RiderInit fills this array at each player's index.
        ui.systems = new WQuatadexMPSystem[maxPlayers];

        //init them all
        List<int> used = new List<int>(); //points used by someone already
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i].character != null)
            {
                // By default player i takes start point i. In survival and tag, a point is chosen
                // through RandomBut from the points already used, and the pick is then recorded.
                int startIndex = i; //which point to use
                switch (gameMode)
                {
                    case WGame.WGameMode.mpSurvival:
                    case WGame.WGameMode.mpTag:
                        startIndex = WGameStuff.RandomBut(0, settings.startPoints.Length, used);
                        used.Add(startIndex);
                        break;
                }
                players[i].player = RiderInit(players[i].character, i, settings.startPoints[startIndex]);
                // Points the window's event system at the spawned player's UI camera object.
                players[i].eventSystem.playerRoot = players[i].player.cameras.uiCam.gameObject;
            }
        }

        switch (gameMode)
        {
            case WGame.WGameMode.mpTag:
                inGame.runningPlayers = playerCount;
                // Random.Range with integers excludes the upper bound, so the tagger is one of 0
                // to playerCount-1.
                int randomTagger = Random.Range(0, playerCount);
                inGame.Tag(randomTagger);
                ui.BeginCountdown();
                break;
            case WGame.WGameMode.mpSurvival:
                inGame.runningPlayers = playerCount;
                ui.BeginCountdown();
                break;
            // Free mode skips the countdown entirely.
            case WGame.WGameMode.mpFree:
                break;
            default:
                ui.BeginCountdown();
                break;
        }

        hider.Play("mp_select_done2");
    }

    public void GameEnd()
    {
        // Runs after SortPlayers, so these indices follow the compacted players array.
        for (int i = 0; i < playerCount; i++)
        {
            players[i].player.GameEnd();
        }

        foreach (var playerEvents in WMenu.mpEventSystems)
        {
            playerEvents.enabled = false;
        }

        WGame.game.stuff.uiInput.Enable();
        WMenu.eventSystem.enabled = true;

        WGame.game.stuff.SwitchToUI(true, false);

        switch (gameMode)
        {
            case WGame.WGameMode.mpSurvival:
                // The survival result is decided one physics step later by SurvivalDrawCheck.
                StartCoroutine(SurvivalDrawCheck()); //wait for frame rollover and check score
                break;
            case WGame.WGameMode.mpTag:
                ui.CallTagFinish();
                break;
            case WGame.WGameMode.mpRace:
                ui.CallFinish();
                break;
            default: break;
        }
    }

    /// <summary>
    /// After one fixed update, all countdowns are stopped and the winner is the highest index with
    /// time remaining. For example, times [0, 5, 0] give 1, and all-zero times give -1. The second
    /// argument marks a one-player match.
    /// </summary>
    private IEnumerator SurvivalDrawCheck()
    {
        yield return new WaitForFixedUpdate();

        int winner = -1;
        for (int i = 0; i < playerCount; i++)
        {
            players[i].player.countdown = false;
        }
        for (int i = 0; i < playerCount; i++)
        {
            if (players[i].player.remainingTime > 0)
            {
                winner = i;
            }
        }

        ui.CallSurvivalFinish(winner, playerCount == 1);
    }

    /// <summary>
    /// Unmutes MP sound for each counted player and turns the shared event system back on if it
    /// still exists.
    /// </summary>
    public void OnDisable()
    {
        for (int i = 0; i < playerCount; i++)
        {
            WGame.game.sound.MuteSFX_MP(false, i);
        }
        if (WMenu.eventSystem != null)
        {
            WMenu.eventSystem.enabled = true;
        }
    }

    /// <summary>
    /// Clones the system and the rider at the start point and links them both ways. It then adds a
    /// WRiderMP component, registers the system in ui.systems and applies the mode's track or time
    /// limit. PreInit must run before PlayerInit, and ui.systems must already be allocated, as
    /// DoGameStart does.
    /// </summary>
    public WQuatadexMPSystem RiderInit(WRider rider, int player, WQuatadexStartPoint startPoint = null)
    {
        int n = CountPlayers();
        WQuatadexMPSystem systemPrefab = systemPrefab1P;
        if (n == 2)
        {
            systemPrefab = systemPrefab2P;
        }
        if (n > 2)
        {
            systemPrefab = systemPrefab4P;
        }

        WQuatadexMPSystem player_system = Instantiate(systemPrefab, startPoint.transform.position, startPoint.transform.rotation);
        player_system.mpController = this;

        player_system.rider = Instantiate(rider, startPoint.transform.position, startPoint.transform.rotation);

        player_system.player = player;
        player_system.rider.state.player = player;
        player_system.rider.system = player_system;
        player_system.audioGroup = players[player].audioGroup;
        player_system.eventSystem = players[player].eventSystem;
        ui.systems[player] = player_system;

        WRiderMP riderMPController = player_system.rider.gameObject.AddComponent<WRiderMP>();
        riderMPController.system = player_system;
        riderMPController.player = player_system.rider;
        riderMPController.playerNum = player;
        player_system.riderMPController = riderMPController;

        player_system.GetRaceRespawnPoint(startPoint);

        switch (gameMode)
        {
            case WGame.WGameMode.mpRace:
                player_system.mpRace.track = settings.race.track;
                break;
            case WGame.WGameMode.mpTag:
                player_system.time = settings.tagTime;
                break;
            case WGame.WGameMode.mpSurvival:
                player_system.time = settings.survivalTime;
                break;
        }

        player_system.PreInit();
        player_system.PlayerInit(startPoint, 0);

        return player_system;
    }

    /// <summary>
    /// Backing out only does something while the player is ready; it returns that player to
    /// character select.
    /// </summary>
    public void GotBack(int player)
    {
        if (ready[player])
            DeselectCharacter(player);
    }

    public void AssignDevices(PlayerInput playerInput, InputDevice[] devices, int player)
    {
        //set control scheme
        string controlScheme = "Generic Gamepad"; //default control scheme
        for (int d = 0; d < devices.Length; d++)
        {
            if (devices[d] == Keyboard.current)
            {
                controlScheme = "Mouse and Keyboard";
                break;
            }
        }

        playerInput.SwitchCurrentControlScheme(controlScheme, devices);

        playerInput.uiInputModule = players[player].inputModule;

        players[player].playerInput = playerInput;

        // A rejoin into a freed slot overwrites its empty entry. Otherwise, player equals the list
        // length here and the devices are appended.
        if (player < playerDevices.Count) playerDevices[player] = devices;
        else playerDevices.Add(devices);
        AddPlayer(player);
        EnableUIMaps();

        // Reaching four players closes the lobby to further joins.
        if(playerCount >= maxPlayers)
        {
            listening = false;
        }
    }

    //Unity sucks!
    private void EnableUIMaps()
    {
        // Re-enables actions and switches to the UI map for slots 0 to playerCount-1, every time
        // someone joins.
        for(int i = 0; i < playerCount; i++)
        {
            players[i].playerInput.actions.Enable();
            players[i].playerInput.SwitchCurrentActionMap("UI");
        }
    }

    public void AddPlayer(int player)
    {
        players[player].deviceSelect.Close();
        players[player].characterSelect.OpenMP(player, false);
        playerCount++;
        // A newly joined player is not ready yet, so the start prompt is hidden.
        menus.canStart.Close();
    }

    public void RemovePlayer(int player)
    {
        playerDevices[player] = new InputDevice[0];
        playerCount--;
        listening = true;
        players[player].characterSelect.Close();
        players[player].deviceSelect.OpenMP(player, false);
    }

    /// <summary>
    /// Per-player calls take the form "P&lt;n&gt; &lt;command&gt;" and map to slot n-1. For
    /// example, "P2 r_num_3" splits into "P2" and "r_num_3", giving player 1; splitting the command
    /// on underscores yields ["r", "num", "3"], so rider 3 is shown. Calls without a space are
    /// global.
    /// </summary>
    public void Call(string call)
    {
        if (call.Contains(" "))
        {
            string[] channels = call.Split(" ".ToCharArray()[0]);
            channels[0] = channels[0].Replace("P", "").Replace(" ", ""); //make it per player
            int player = int.Parse(channels[0]) - 1;
            call = channels[1];
            if (call.Contains("r_num_"))
            {
                channels = call.Split("_".ToCharArray()[0]);
                int which = int.Parse(channels[2]);
                SetCharacter(which, player);
                return;
            }

            switch (call)
            {
                case "r_select":
                    SelectCharacter(player);
                    break;
                case "mp_mainMenu":
                    WGame.game.LoadScene(WGame.game.scenes.mainMenu, true);
                    break;
                default: break;
            }
        }
        else
        {
            switch (call)
            {
                case "mp_retry":
                    WGame.game.ReloadLevel(true);
                    break;
                case "mp_mainMenu":
                    WGame.game.LoadScene(WGame.game.scenes.mainMenu, true);
                    break;
                case "sound1":
                    WGame.game.sound.PlayUniversalSound(0);
                    break;
                case "sound2":
                    WGame.game.sound.PlayUniversalSound(1);
                    break;
                case "sound3":
                    WGame.game.sound.PlayUniversalSound(2);
                    break;
                case "sound4":
                    WGame.game.sound.PlayUniversalSound(3);
                    break;
                default: break;
            }
        }
    }

    /// <summary>
    /// A locked, not-unlocked rider shows the locked text in gray. Its index is still stored in
    /// selected.
    /// </summary>
    public void SetCharacter(int which, int player)
    {
        if (WGame.game.stuff.riderData.riders[which].locked && !WGame.game.stuff.riderData.riders[which].unlocked)
        {
            WTranslations.TranslateField(players[player].charName, WGame.game.stuff.riderData.lockedString);
            WTranslations.TranslateField(players[player].charSpecialty, WGame.game.stuff.riderData.lockedString);
            players[player].charName.color = Color.gray;
        }
        else
        {
            WTranslations.TranslateField(players[player].charName, WGame.game.stuff.riderData.riders[which].charName);
            WTranslations.TranslateField(players[player].charSpecialty, WGame.game.stuff.riderData.riders[which].specialty);
            players[player].charName.color = WGame.game.stuff.riderData.riders[which].colour;
        }
        selected[player] = which;
        Call("sound1");
    }

    /// <summary>
    /// Reads the rider stored by SetCharacter, queues its prefab to load for this slot and marks
    /// the slot ready. The start prompt opens once EnoughReadies holds.
    /// </summary>
    public void SelectCharacter(int player)
    {
        Call("sound1");
        players[player].charData = WGame.game.stuff.riderData.riders[selected[player]];
        WGame.game.stuff.LoadCharacter(players[player].charData.prefab, player);
        players[player].characterSelect.Close();
        players[player].ready.OpenMP(player, false);
        ready[player] = true;
        if (EnoughReadies())
        {
            menus.canStart.Open();
        }
    }

    public void DeselectCharacter(int player)
    {
        menus.canStart.Close();
        players[player].ready.Close();
        players[player].characterSelect.OpenMP(player, false);
        ready[player] = false;
    }

    /// <summary>
    /// Counts windows with a character set, which is separate from playerCount.
    /// </summary>
    public int CountPlayers()
    {
        int players_int = 0;
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i].character != null)
                players_int++;
        }
        return players_int;
    }

    /// <summary>
    /// Keep only ready players
    /// </summary>
    public void SortPlayers()
    {
        List<WQuatadexMPSelectWindow> readyPlayers = new List<WQuatadexMPSelectWindow>();
        for (int i = 0; i < players.Length; i++)
        {
            if (ready[i])
                readyPlayers.Add(players[i]);
        }

        players = readyPlayers.ToArray();
    }

    /// <summary>
    /// Counts windows whose spawned player is paused; windows with no player are skipped.
    /// </summary>
    public int CountPaused()
    {
        int players_int = 0;
        for (int i = 0; i < players.Length; i++)
        {
            if(players[i].player != null && players[i].player.state.pause)
                players_int++;
        }
        return players_int;
    }

    public int CountReadies()
    {
        int readies_int = 0;
        for (int i = 0; i < ready.Length; i++)
        {
            if (ready[i])
                readies_int++;
        }
        return readies_int;
    }

    /// <summary>
    /// Check if every joined player is ready
    /// </summary>
    public bool EnoughReadies()
    {
        // Tag needs at least two joined players. Other modes pass when readies reach playerCount;
        // for example, 3 joined with 3 ready gives true.
        if (gameMode == WGame.WGameMode.mpTag)
        {
            return (playerCount > 1 && CountReadies() >= playerCount);
        }
        return (CountReadies() >= playerCount);
    }
}

[System.Serializable]
public class WQuatadexMPMenus
{
    public GameObject main;
    public WQuatadexMPSelectWindow[] windows;

    public WMenu canStart;
}

[System.Serializable]
public class WQuatadexMPEffects
{
    public AudioListener audioListener;
    public Camera trailCam;
}

[System.Serializable]
public class WQuatadexMPSettings
{
    /// <summary>
    /// Filled by OnLoaded for the current mode; DoGameStart indexes it by player or by random pick,
    /// so it needs an entry for each spawned player.
    /// </summary>
    public WQuatadexStartPoint[] startPoints;
    public WQuatadexMPRaceController race;
    public float respawnTime = 3;
    public float tagTime = 60;
    public float survivalTime = 60;
}

[System.Serializable]
public class WQuatadexMPRaceController
{
    /// <summary>
    /// A static field, so it must be set before OnLoaded runs in race mode.
    /// </summary>
    public static WQuatadexRaceTrack trackPrefab;
    public WQuatadexRaceTrack track;
}

[System.Serializable]
public class WQuatadexMPInGame
{
    public int tagMouse;
    public int runningPlayers;
    public bool tagging = false;

    /// <summary>
    /// Every player except the tagged one gets an arrow, and all arrows aim at the tagged player's
    /// rider.
    /// </summary>
    public void Tag(int player)
    {
        tagMouse = player;
        WQuatadexMPSelectWindow[] players = WQuatadexMultiplayer.mpController.players;
        for (int i = 0; i < WQuatadexMultiplayer.mpController.playerCount; i++)
        {
            players[i].player.mpUI.EnableArrow(i != tagMouse);
            players[i].player.mpUI.UpdateArrowTarget(players[tagMouse].player.rider.transform);
        }
    }

    public void RemovePlayer()
    {
        // The match ends as soon as one or no players remain running.
        runningPlayers--;
        if(runningPlayers <= 1)
        {
            WQuatadexMultiplayer.mpController.GameEnd();
        }
    }
}

public class WQuatadexNetworkLobby : MonoBehaviour
{
}
