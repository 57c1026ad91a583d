using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The rider's jobs in a free ride started as example/ starts it, driven through the rider's input
/// actions on the level's ground, rail (x = 6, z 10..40), wall (face x = -8, z 10..40) and the
/// riding course's hazard and ledge (example/RidingCourse.cs).
/// </summary>
public class RidingTests
{
    const string Move = "Rider/Move", Jump = "Rider/Jump", Dash = "Rider/Dash/Trick/Spray";

    /// <summary>Main menu → free ride → Nat → the level.</summary>
    static WRider Ride() => TestGame.Ride(TestGame.Boot()).rider;

    /// <summary>
    /// From <paramref name="from"/>, facing <paramref name="yaw"/>, rides up to <paramref name="speed"/>,
    /// lets go and coasts, and taps jump so as to meet the face (a point and its outward normal) at the
    /// top of the jump (about 0.4 s after the tap; the body reaches 0.4 m ahead of the rider).
    /// </summary>
    static void HopTo(WRider r, Vector3 from, float yaw, float speed, Vector3 face, Vector3 normal)
    {
        r.Teleport(from);
        r.Rotate(Quaternion.Euler(0, yaw, 0));
        UnityHost.RunSeconds(0.3f);
        UnityHost.Drive(Move, new Vector2(0, 1));
        TestGame.RunUntil(() => r.state.speed > speed, 3f, "the rider never got up to speed");
        UnityHost.Release(Move);
        TestGame.RunUntil(() => Vector3.Dot(r.transform.position - face, normal) - 0.4f <= 0.4f * -Vector3.Dot(r.rigidBody.velocity, normal), 3f, "the rider never neared the face");
        UnityHost.Tap(Jump);
    }

    /// <summary>Runs until the rider has left the ground and is back on it, returning the states it passed through ("100 0 300 100").</summary>
    static string StatesUntilLanded(WRider r, float seconds = 4f)
    {
        string states = "";
        TestGame.RunUntil(() =>
        {
            if (!states.EndsWith(" " + r.state.state)) states += " " + r.state.state;
            return r.state.state == WRider.s_onGround && states.Trim().Contains(" ");
        }, seconds, "the rider never landed");
        return states.Trim();
    }

    [Fact]
    public void MoveAcceleratesSteersAndCoastsAndTheHudShowsTheSpeed()
    {
        WRider r = Ride();
        UnityHost.Drive(Move, new Vector2(0, 1));
        UnityHost.RunSeconds(1.5f);
        Assert.True(r.state.speed > 12f && r.transform.position.z > 8f, "forward only reached " + r.state.speed);
        // The HUD shows speed / 4 in km/h, a digit a line.
        Assert.Equal((r.state.speed / 4f * 3.6f).ToString("#\n#\n0"), r.system.HUD.speedometre.text);

        UnityHost.Drive(Move, new Vector2(1, 0));
        UnityHost.RunSeconds(0.5f);
        Assert.True(r.transform.forward.x > 0.5f && r.rigidBody.velocity.x > 5f, "the stick to the right did not turn the rider right");

        UnityHost.Release(Move);
        UnityHost.RunSeconds(0.2f);
        float coasting = r.state.speed;
        UnityHost.RunSeconds(1f);
        Assert.True(r.state.speed < coasting * 0.8f && r.state.speed > 1f, "let go, the rider should coast and slow: " + coasting + " → " + r.state.speed);
        Assert.Equal(WRider.s_onGround, r.state.state);
        Assert.Equal((r.state.speed / 4f * 3.6f).ToString("#\n#\n0"), r.system.HUD.speedometre.text);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void JumpTrickInTheAirAndLandingBanksTheCombo()
    {
        WRider r = Ride();
        WQuatadexSystem s = r.system;
        UnityHost.Tap(Dash);                       // a trick pressed on the ground is no trick
        UnityHost.RunSeconds(0.2f);
        Assert.Equal("", s.HUD.trick.text);
        Assert.False(r.state.inCombo);
        Assert.Equal(0, r.state.comboScore + s.score);

        UnityHost.Drive(Move, new Vector2(0, 1));
        UnityHost.RunSeconds(1f);
        UnityHost.Tap(Jump);
        UnityHost.RunSeconds(0.1f);
        Assert.Equal(WRider.s_inAir, r.state.state);
        Assert.True(r.transform.position.y > 0.5f);

        UnityHost.Tap(Dash);
        UnityHost.RunSeconds(0.1f);
        Assert.Contains(s.HUD.trick.text, r.handling.tricks.grabs.Select(t => t.name));
        Assert.True(r.state.inCombo && r.state.comboScore >= s.scoring.pointValues.airTrick1);
        Assert.Equal(r.state.comboScore.ToString(), s.HUD.addedScore.text);

        int combo = 0;
        float peak = 0, timer = 0, dash = r.state.dash;
        TestGame.RunUntil(() =>
        {
            if (r.state.inCombo) combo = r.state.comboScore;
            peak = Mathf.Max(peak, r.transform.position.y);
            if (r.state.state == WRider.s_inAir) timer = r.state.trickTimer;
            return r.state.state == WRider.s_onGround;
        }, 3f, "gravity never brought the rider back down");
        Assert.Equal(combo, s.score);              // landing banks the combo (EndCombo)
        Assert.Equal(0, r.state.comboScore);
        Assert.False(r.state.inCombo);
        Assert.True(timer < 1.01f && r.state.dash <= dash, "a tapped grab should end before the landing and fill nothing");
        TestGame.RunUntil(() => s.HUD.score.text == combo.ToString(), 2f, "the HUD score never showed the banked combo");

        // The same jump and grab held: the rider rises higher, and the grab lasts and fills the meter.
        r.Teleport(Vector3.zero);
        UnityHost.RunSeconds(1f);
        UnityHost.Drive(Jump, 1f);
        UnityHost.RunSeconds(0.1f);
        UnityHost.Drive(Dash, 1f);
        float held = 0;
        dash = r.state.dash;
        TestGame.RunUntil(() =>
        {
            held = Mathf.Max(held, r.transform.position.y);
            if (r.state.state == WRider.s_inAir) timer = r.state.trickTimer;
            return r.state.state == WRider.s_onGround;
        }, 4f, "the held jump never came down");
        UnityHost.Release(Jump);
        UnityHost.Release(Dash);
        Assert.True(held > peak + 1f, "the held jump peaked at " + held + ", the tap at " + peak);
        Assert.True(timer == 1.01f && r.state.dash > dash + 0.5f, "the held grab should last to the landing and fill the meter");
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void DashPressesAndGrindsFillTheMeterAndTheRiderGrindsTheRail()
    {
        WRider r = Ride();
        WQuatadexSystem s = r.system;
        r.Teleport(new Vector3(6, 0, -22));
        UnityHost.Tap(Dash);                       // standing still, no stride opens a dash window
        UnityHost.RunSeconds(0.2f);
        Assert.Equal(0f, r.state.dash);

        UnityHost.Drive(Move, new Vector2(0, 1));
        TestGame.RunUntil(() => r.state.canDash > 0, 3f, "no stride opened a dash window (DashWindow)");
        UnityHost.Tap(Dash);
        UnityHost.RunFrames(2);
        float dashed = r.state.dash;
        Assert.True(dashed > 0.2f, "the dash press gave " + dashed);
        UnityHost.RunSeconds(0.5f);
        Assert.True(r.state.dash < dashed - 0.05f, "dashing should spend the meter");

        TestGame.RunUntil(() => r.transform.position.z > -3f, 3f, "the rider never neared the rail");
        float beforeRail = r.state.dash;
        UnityHost.Tap(Jump);
        TestGame.RunUntil(() => r.state.state == WRider.s_onRail, 2f, "jumping onto the rail never started a grind");
        Assert.True(r.state.dash > beforeRail + 0.2f, "getting on the rail should fill the meter");
        Assert.Contains(s.HUD.trick.text, r.handling.tricks.grinds.Select(g => g.name));
        Assert.True(r.state.comboScore >= s.scoring.pointValues.grind);
        Assert.True(r.anim.model.GetBool("Triggers/Grind/Grind"));
        AudioSource foot = r.sound.sources.footL.isPlaying ? r.sound.sources.footL : r.sound.sources.footR;
        Assert.True(foot.isPlaying && foot.loop);
        Assert.Same(r.sound.GetLoop(r.sound.l_grind, r.sound.m_metal).loop.clips[0], foot.clip);

        string rails = "";
        float off = 0f, blend = 0f, onRail = r.state.dash;
        TestGame.RunUntil(() =>
        {
            if (r.state.currentRail == null) return true;
            string n = r.state.currentRail.name.Substring(r.state.currentRail.name.Length - 1);
            if (!rails.EndsWith(n)) rails += n;
            off = Mathf.Max(off, new Vector3(r.transform.position.x - 6f, r.transform.position.y - 0.8f, 0).magnitude);
            blend = Mathf.Max(blend, r.anim.model.GetFloat("Grind/Grind"));
            return false;
        }, 3f, "the rider never reached the rail's end");
        Assert.Equal("123", rails);                // waypoint after waypoint
        // (The step that catches the rail lifts the rider 0.14 m off its line for the first segment:
        // GrindUpdate takes away the fall speed of before the catch. The next waypoint puts it back.)
        Assert.True(off < 0.2f, "the rider left the rail's line by " + off);
        Assert.True(blend > 0.95f);
        Assert.True(r.state.dash > onRail, "grinding should fill the meter");
        Assert.Equal(WRider.s_inAir, r.state.state);
        Assert.True(r.transform.position.z > 39.9f);

        int combo = 0;
        TestGame.RunUntil(() =>
        {
            if (r.state.inCombo) combo = r.state.comboScore;
            return r.state.state == WRider.s_onGround;
        }, 3f, "the rider never landed off the rail");
        Assert.False(r.sound.sources.footL.isPlaying || r.sound.sources.footR.isPlaying || r.anim.model.GetBool("Triggers/Grind/Grind"));
        Assert.True(combo >= s.scoring.pointValues.grind);
        Assert.Equal(combo, s.score);

        // Held after the press, dash dashes again at the next stride (autoDash).
        TestGame.RunUntil(() => r.state.canDash > 0, 2f, "no stride opened a dash window");
        UnityHost.Drive(Dash, 1f);
        UnityHost.RunFrames(2);
        float pressed = r.state.dash;
        TestGame.RunUntil(() => r.state.dash > pressed, 1f, "holding dash after the press never dashed again");
        UnityHost.Release(Dash);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void TheWallIsWallriddenAtSpeedAndTheLedgeVaulted()
    {
        WRider r = Ride();
        WQuatadexSystem s = r.system;
        Vector3 wall = new Vector3(-8, 0, 0);

        // Too slow against the wall: neither a wallride nor a vault (the wall goes on up).
        HopTo(r, new Vector3(-5, 0, 20), -90, 4f, wall, Vector3.right);
        Assert.Equal("100 0 100", StatesUntilLanded(r));
        Assert.Equal(0, s.score);

        // At speed, slanting in: a wallride along the wall, scored, with its loop playing.
        HopTo(r, new Vector3(-5, 0, 12), -30, 10f, wall, Vector3.right);
        TestGame.RunUntil(() => r.state.state == WRider.s_onWall, 2f, "the rider never wallrode");
        Assert.Equal(s.universalTricks[s.utr_wallride].name, s.HUD.trick.text);
        Assert.True(r.state.comboScore >= s.scoring.pointValues.wallride);
        Assert.Same(r.sound.GetLoop(r.sound.l_wallride, r.sound.material).loop.clips[0], r.sound.sources.footL.clip);
        Assert.True(r.sound.sources.footL.isPlaying);
        UnityHost.RunSeconds(0.3f);
        Assert.True(r.rigidBody.velocity.z > 5f && Mathf.Abs(r.rigidBody.velocity.x) < 0.01f, "the rider should ride along the wall");
        Assert.True(Mathf.Abs(r.transform.position.x + 7.75f) < 0.3f && r.transform.position.y > 0.5f);
        Assert.EndsWith("100", StatesUntilLanded(r));
        Assert.True(s.score >= s.scoring.pointValues.wallride);

        // Slowly, the ledge's top reached at the top of a jump: a vault over it.
        HopTo(r, new Vector3(-25, 0, 24), 0, 5f, RidingCourse.ledge.bounds.min, Vector3.back);
        Assert.Contains(" " + WRider.s_Vault + " ", StatesUntilLanded(r, 6f));
        Assert.True(r.transform.position.z > RidingCourse.ledge.bounds.max.z, "the vault should carry the rider over the ledge");
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void ARiderWhoseModelHasNoMeshRides()
    {
        WQuatadexSystem s = TestGame.Ride(TestGame.Boot(built: () => Resources.Load<GameObject>(GameBuilder.RiderPrefabPaths[0]).GetComponent<WRider>().anim.mesh = null));
        Assert.Null(s.rider.anim.mesh);
        UnityHost.Drive(Move, new Vector2(0, 1));
        UnityHost.RunSeconds(1f);
        Assert.True(s.rider.state.speed > 5f, "the rider did not ride");
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void TheHazardHurtsKnocksDownAndAtZeroEndsTheGame()
    {
        WRider r = Ride();
        WQuatadexSystem s = r.system;
        Color outline = r.anim.mesh.materials[0].GetColor("_OutlineColour");
        Vector3 hazard = RidingCourse.hazard.bounds.center + Vector3.down;
        r.Teleport(hazard + new Vector3(0, 0, -5));
        UnityHost.Drive(Move, new Vector2(0, 1));
        TestGame.RunUntil(() => r.state.health < 100f, 2f, "riding into the hazard did no harm");
        UnityHost.Release(Move);
        Assert.Equal(90f, r.state.health);
        Assert.True(r.state.invulnerable);
        Assert.Equal(WRider.s_Damage + WRider.s_inAir, r.state.state);   // knocked down (Crash)
        TestGame.RunUntil(() => s.HUD.lifeBar.fillAmount == 0.9f, 1f, "the HUD's life bar never showed 90");

        TestGame.RunUntil(() => r.state.state == WRider.s_Damage + WRider.s_onGround, 3f, "the knocked-down rider never came down");
        float down = Time.time;
        TestGame.RunUntil(() => r.state.state == WRider.s_onGround, 3f, "the rider never got up");
        Assert.Equal(r.handling.misc.crashLandTime, Time.time - down, 0.1);
        float up = Time.time;

        // Invulnerable after getting up: the hazard does nothing.
        r.Teleport(hazard);
        UnityHost.RunSeconds(0.3f);
        Assert.Equal(90f, r.state.health);
        r.Teleport(hazard + new Vector3(0, 0, -8));

        // A new run, started on the system as the game starts it, restarts the window: the first
        // run's timer no longer ends it.
        UnityHost.RunSeconds(0.7f);
        s.StartCoroutine(r.Invul());
        float restarted = Time.time;
        TestGame.RunUntil(() => !r.state.invulnerable, 3f, "invulnerability never ended");
        Assert.Equal(r.handling.misc.hitInvulTime, Time.time - restarted, 0.1);
        Assert.True(Time.time - up > r.handling.misc.hitInvulTime + 0.5f);
        Assert.Equal(outline, r.anim.mesh.materials[0].GetColor("_OutlineColour"));   // the hurt flash is over

        // Landing a trick heals.
        UnityHost.Tap(Jump);
        UnityHost.RunSeconds(0.1f);
        UnityHost.Tap(Dash);
        Assert.EndsWith("100", StatesUntilLanded(r));
        Assert.True(r.state.health > 90f, "landing the combo should heal");
        TestGame.RunUntil(() => s.HUD.lifeBar.fillAmount == r.state.health / 100f, 1f, "the life bar never showed the heal");

        // Hit after hit down to 0: game over.
        while (r.state.health > 0)
        {
            float before = r.state.health;
            TestGame.RunUntil(() => !r.state.invulnerable && r.state.state == WRider.s_onGround, 6f, "the rider never recovered");
            r.Teleport(hazard);
            UnityHost.RunSeconds(0.1f);
            Assert.Equal(before - 10f, r.state.health);
        }
        TestGame.RunUntil(() => WMenu.currentMenu == s.ui.gameOver, 5f, "the game over menu never opened");
        Assert.Equal(0f, Time.timeScale);
        Assert.True(r.anim.model.GetBool("Bools/Dead"));
        Assert.Equal(0f, s.HUD.lifeBar.fillAmount);
        Assert.Empty(UnityHost.Errors);
    }

    /// <summary>Moves the mouse by <paramref name="delta"/> each frame for that long.</summary>
    static void Look(Vector2 delta, float seconds)
    {
        for (float t = 0; t < seconds; t += 1f / 60f)
        {
            UnityHost.Drive("Rider/Camera", delta);
            UnityHost.RunFrames(1);
        }
    }

    [Fact]
    public void TheCameraOrbitsWithTheMouseInvertsRecentresAndFollows()
    {
        WRider r = Ride();
        WCam cam = r.cam;
        WQuatadexOptionsInput options = WGame.game.stuff.optionsMenu.menus.bindings;

        Look(new Vector2(1, 1), 0.25f);                       // right and down
        UnityHost.RunSeconds(0.5f);
        Assert.True(cam.transform.forward.x > 0.3f && cam.transform.forward.y < -0.5f, "the camera should turn right and look down: " + cam.transform.forward);

        options.b_invertx.isOn = true;                        // the options' toggles
        options.b_inverty.isOn = true;
        Look(new Vector2(1, 1), 0.5f);
        UnityHost.RunSeconds(0.5f);
        Assert.True(cam.transform.forward.x < -0.3f && cam.transform.forward.y > 0f, "inverted, the camera should turn left and look up: " + cam.transform.forward);

        UnityHost.Drive("Rider/Tag", 1f);                     // tag and dash together recentre it
        UnityHost.Drive(Dash, 1f);
        UnityHost.RunFrames(3);
        UnityHost.Release("Rider/Tag");
        UnityHost.Release(Dash);
        UnityHost.RunSeconds(0.5f);
        Assert.True(Vector3.Angle(cam.transform.forward, r.transform.forward) < 3f, "the camera should look along the rider: " + cam.transform.forward);

        UnityHost.Drive(Move, new Vector2(0, 1));
        UnityHost.RunSeconds(2f);
        Vector3 behind = r.transform.position - cam.transform.position;
        Assert.True(r.transform.position.z > 15f && behind.z > 3f && behind.magnitude < 8f && behind.y < 0f, "the camera should follow behind and above: " + behind);
        Assert.Empty(UnityHost.Errors);
    }
}
