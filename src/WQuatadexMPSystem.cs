using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem.UI;

/// <summary>
/// One player's system in a split-screen match: cameras, HUD and rider as WQuatadexSystem has
/// them, plus the match side. WQuatadexMultiplayer.RiderInit builds it and sets the references;
/// WQuatadexMPInterface holds the riders until its countdown ends (MatchHold, then MatchStart), and
/// the controller's GameEnd ends it. WRiderMP.playing is true only between MatchStart and the end
/// of this player's match, so checkpoints and tag touches count only then.
/// </summary>
public class WQuatadexMPSystem : WQuatadexSystem
{
    public WQuatadexMultiplayer mpController;
    public int player;
    public WQuatadexMPAudioGroup audioGroup;
    public MultiplayerEventSystem eventSystem;
    public WRiderMP riderMPController;

    public WQuatadexMPSystemRace mpRace;
    public WQuatadexMPSystemUI mpUI;

    /// <summary>
    /// Seconds this player has been playing; it stops when the player is out or the match ends,
    /// so it is the race time of a finisher and the time a player lasted in tag and survival.
    /// </summary>
    public float playTime = 0;
    /// <summary>
    /// Set when this player's clock ran out in tag or survival.
    /// </summary>
    public bool isOut = false;

    private Coroutine respawning;

    void Awake()
    {
        // Race and free play have no time limit; -1 is how WQuatadexSystem marks that (it hides the
        // HUD clock). Tag and survival get their times from RiderInit after this.
        if (WGame.game.gameMode == WGame.WGameMode.mpRace || WGame.game.gameMode == WGame.WGameMode.mpFree)
        {
            time = -1;
        }
    }

    void Start()
    {
        audioGroup.Collect(gameObject);
        audioGroup.Collect(rider.gameObject);

        switch (mpController.gameMode)
        {
            case WGame.WGameMode.mpRace:
                // The first checkpoint shows before the countdown; it only counts once playing.
                NextCheckpoint();
                break;
            case WGame.WGameMode.mpFree:
                // Free play has no countdown, so it starts as soon as the player is in.
                MatchStart();
                break;
        }
    }

    void Update()
    {
        mpUI.UpdateArrow();

        if (riderMPController != null && riderMPController.playing)
        {
            playTime += Time.deltaTime;

            // Only tag and survival have a clock (time above 0); running out takes the player out
            // of the match.
            if (time > 0 && remainingTime <= 0)
            {
                Out();
            }
        }
    }

    /// <summary>
    /// Takes point as where this player comes back after a fall: the start point at first, then
    /// the respawn point of each checkpoint passed.
    /// </summary>
    public void GetRaceRespawnPoint(WQuatadexStartPoint point)
    {
        mpRace.respawnPoint = point;
    }

    /// <summary>
    /// Holds the rider, the clock and scoring for the countdown. The match's countdown replaces the
    /// one PlayerInit starts for a timed mode (PlayCountdown, whose GameStart would let this rider
    /// go before the others), so the coroutines this system started while spawning are stopped.
    /// </summary>
    public void MatchHold()
    {
        StopAllCoroutines();
        respawning = null;

        riderMPController.playing = false;
        countdown = false;
        state.canPause = false;
        state.canScore = false;
        rider.EnableInput(false);
    }

    /// <summary>
    /// The end of the countdown: the rider, scoring and the clock run, and checkpoints and tag
    /// touches count from here.
    /// </summary>
    public void MatchStart()
    {
        rider.EnableInput();
        state.canPause = true;
        state.canScore = true;
        riderMPController.playing = true;
        countdown = ClockRuns();
    }

    /// <summary>
    /// In tag the mouse's clock stands still while everyone chasing it loses time.
    /// </summary>
    public bool ClockRuns()
    {
        if (isOut)
            return false;
        if (mpController.gameMode == WGame.WGameMode.mpTag)
            return mpController.inGame.tagMouse != player;
        return true;
    }

    /// <summary>
    /// This player's clock ran out: the rider stops and the match goes on without them.
    /// </summary>
    void Out()
    {
        isOut = true;
        riderMPController.playing = false;
        countdown = false;
        rider.EnableInput(false);
        mpUI.EnableArrow(false);
        mpController.inGame.RemovePlayer();
    }

    /// <summary>
    /// The match is over: the rider stops, and this player's device goes back to its UI map. In
    /// survival the clock is left to the controller, which stops it one physics step later to
    /// catch a draw.
    /// </summary>
    public void GameEnd()
    {
        riderMPController.playing = false;
        if (mpController.gameMode != WGame.WGameMode.mpSurvival)
        {
            countdown = false;
        }
        state.canPause = false;
        state.canScore = false;
        rider.state.invulnerable = true;
        rider.EnableInput(false);
        EnableTouchInput(false);
        mpUI.EnableArrow(false);

        mpController.players[player].playerInput.SwitchCurrentActionMap("UI");
    }

    /// <summary>
    /// A pause in a match is this player's: the pause menu opens on the player's own event system,
    /// worked with the player's device on its UI map, and the game stays stopped while any player
    /// is paused.
    /// </summary>
    public override void Pause(bool forceUnpause = false)
    {
        state.pause = !forceUnpause && !state.pause;

        rider.Pause(state.pause);
        WGame.game.sound.MuteSFX_MP(state.pause, player);
        EnableTouchInput(!state.pause);

        if (state.pause)
        {
            ui.pauseBG.OpenMP(player);
            ui.pauseMenu.OpenMP(player);
            anim.Action("Pause");
        }
        else
        {
            ui.pauseBG.Close();
            ui.pauseMenu.Close();
        }
        mpController.players[player].playerInput.SwitchCurrentActionMap(state.pause ? "UI" : "Rider");

        Time.timeScale = mpController.CountPaused() > 0 ? 0 : 1;
    }

    /// <summary>
    /// Retry from the pause menu restarts the match; the other calls are the single-player ones.
    /// </summary>
    public override void Call(string call)
    {
        if (call == "pause_retry")
        {
            Pause(true);
            mpController.Call("mp_retry");
            return;
        }
        base.Call(call);
    }

    /// <summary>
    /// A race checkpoint of this player's (WRiderMP checks the number). Only the checkpoint the
    /// player is heading to counts; passing the last one finishes the race for everyone.
    /// </summary>
    public void Trigger(WObjectiveTrigger trig)
    {
        if (mpRace.track == null || mpRace.finished)
            return;
        if (trig != mpRace.Next(player))
            return;

        trig.Trigger();
        trig.Enable(false);
        mpRace.checkpointsHit++;
        if (trig.race.respawnPoint != null)
        {
            GetRaceRespawnPoint(trig.race.respawnPoint);
        }

        mpRace.next++;
        if (mpRace.next >= mpRace.track.triggers.Length)
        {
            mpRace.finished = true;
            mpController.GameEnd();
        }
        else
        {
            NextCheckpoint();
        }
    }

    /// <summary>
    /// Switches on this player's copy of the checkpoint it is heading to and points the arrow at it.
    /// </summary>
    void NextCheckpoint()
    {
        WObjectiveTrigger next = mpRace.Next(player);
        next.Enable(true);
        mpUI.UpdateArrowTarget(next.transform);
        mpUI.EnableArrow(true);
    }

    /// <summary>
    /// Tag mode: tagger touched the mouse and becomes the mouse. Until the new mouse leaves the
    /// contact (WRiderMP clears inGame.tagging), no touch passes it again, so two riders touching
    /// don't pass it back and forth.
    /// </summary>
    public void TagPlayer(int tagger)
    {
        WQuatadexMPInGame inGame = mpController.inGame;
        if (inGame.tagging || inGame.tagMouse == tagger)
            return;

        inGame.Tag(tagger);
        inGame.tagging = true;

        foreach (WQuatadexMPSystem s in mpController.ui.systems)
        {
            if (s != null && s.riderMPController.playing)
            {
                s.countdown = s.ClockRuns();
            }
        }
    }

    /// <summary>
    /// A fall in a match is not game over: the rider comes back at its respawn point after the
    /// match's respawn time.
    /// </summary>
    public override void Die()
    {
        if (respawning == null)
        {
            respawning = StartCoroutine(Respawn());
        }
    }

    IEnumerator Respawn()
    {
        rider.EnableInput(false);
        yield return new WaitForSeconds(mpController.settings.respawnTime);
        rider.Respawn(mpRace.respawnPoint);
        // Respawn hands input back; a player whose match is over (or not yet started) stays still.
        if (!riderMPController.playing)
        {
            rider.EnableInput(false);
        }
        respawning = null;
    }
}

/// <summary>
/// One player's run of a multiplayer race: the track's checkpoints in order, the one being headed
/// to (next), and where a fall respawns.
/// </summary>
[System.Serializable]
public class WQuatadexMPSystemRace
{
    public WQuatadexRaceTrack track;
    public int next = 0;
    public int checkpointsHit = 0;
    public bool finished = false;
    public WQuatadexStartPoint respawnPoint;

    /// <summary>
    /// The player's copy of the checkpoint being headed to; null once finished.
    /// </summary>
    public WObjectiveTrigger Next(int player)
    {
        if (next >= track.triggers.Length)
            return null;
        return track.triggers[next].Player(player);
    }
}

/// <summary>
/// The match part of a player's screen: an arrow that points at a target (the next checkpoint in
/// a race, the mouse in tag).
/// </summary>
[System.Serializable]
public class WQuatadexMPSystemUI
{
    public Transform arrow;
    public Transform arrowTarget;

    public void EnableArrow(bool enable)
    {
        arrow.gameObject.SetActive(enable);
    }

    public void UpdateArrowTarget(Transform target)
    {
        arrowTarget = target;
    }

    public void UpdateArrow()
    {
        if (arrow != null && arrow.gameObject.activeSelf && arrowTarget != null)
        {
            arrow.LookAt(arrowTarget);
        }
    }
}
