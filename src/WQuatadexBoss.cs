using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

//goes with adventure, will do all the camera switching and intro/win/lose stuff
public class WQuatadexBoss : WQuatadexSubMission
{
    public WQuatadexBossEnemy boss;
    public WSong theme;

    /// <summary>
    /// Declared with new, so this runs only through a WQuatadexBoss reference; through a base
    /// reference the base Init runs and the boss stays active.
    /// </summary>
    public new void Init()
    {
        // The boss stays hidden until Launch.
        if (boss != null)
        {
            boss.gameObject.SetActive(false);
        }
        base.Init();
    }

    //called by the adventure when mission starts
    public void Launch()
    {
        StartCoroutine(DoLaunch());
    }

    public IEnumerator DoLaunch()
    {
        // The boss only appears after the base launch sequence finishes.
        yield return StartCoroutine(base.DoLaunch());
        if(boss != null)
        {
            //drone
            boss.gameObject.SetActive(true);
            boss.Launch();

            //camera
            WQuatadexAdventure.adventure.system.cameras.riderCam.orbit.secondaryTarget = boss.gameObject;
        }

        if(theme.clip != null)
        {
            WGame.game.sound.music.PlaySong(theme);
        }
    }

    public override void Complete()
    {
        Disable();
        base.Complete();
    }

    public void Disable()
    {
        if (boss != null)
        {
            // Deactivating the boss also deactivates anything parented under it, so a rider
            // standing on it is detached first.
            if(WQuatadexAdventure.adventure.system.rider.transform.root == boss.transform.root)
            {
                WQuatadexAdventure.adventure.system.rider.Deparent();
            }
            
            boss.gameObject.SetActive(false);
        }

        // Cleared even without a boss, so the camera never keeps orbiting a stale target.
        WQuatadexAdventure.adventure.system.cameras.riderCam.orbit.secondaryTarget = null;

        GoToStartPoint();
    }

    public override void Undo()
    {
        if(boss != null)
        {
            boss.Undo();
        }

        base.Undo();
    }

    public override void Cancel()
    {
        // Music only restarts if this mission switched to its own theme.
        if(theme.clip != null)
        {
            WGame.game.sound.music.Restart();
        }
        Disable();
        base.Cancel();
    }
}
