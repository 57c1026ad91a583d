using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// The level's world (example/World.cs) in a free ride started as example/ starts it: the rider is
/// moved into the world's triggers and drives with the rider's input actions.
/// </summary>
public class WorldTests
{
    const float Frame = 1f / 60f;

    /// <summary>Main menu → free ride → Nat → the level, then a second of riding.</summary>
    static WRider Ride()
    {
        TestGame.Ride(TestGame.Boot());
        UnityHost.RunSeconds(1f);
        return WGame.game.stuff.system.rider;
    }

    static float Flat(Vector3 a, Vector3 b) => WGameStuff.Flatten(a - b).magnitude;

    /// <summary>Adds the letter of the waypoint <paramref name="at"/> is within 1 m of, unless it was the last one added.</summary>
    static string Visit(string seen, Vector3 at, Transform[] path)
    {
        for (int k = 0; k < path.Length; k++)
            if (Flat(at, path[k].position) < 1f && !seen.EndsWith(((char)('A' + k)).ToString())) return seen + (char)('A' + k);
        return seen;
    }

    static bool ImpactNear(WRider rider) =>
        Object.FindObjectsOfType<WEffect>().Any(e => e.name == "Impact(Clone)" && (e.transform.position - rider.transform.position).magnitude < 2.5f);

    [Fact]
    public void PedestriansWalkTheirPathsDodgeAndWalkBack()
    {
        WRider rider = Ride();
        World.Parts w = World.parts;
        WPedestrian[] peds = { w.pedLoop, w.pedBackAndForth, w.pedTeleport };
        Transform[][] paths = { w.loopPath, w.backAndForthPath, w.teleportPath };
        string[] seen = { "", "", "" };
        float[] step = new float[3];
        Vector3 still = w.pedStill.transform.position;
        for (float t = 0; t < 14f; t += Frame)
        {
            Vector3[] before = peds.Select(p => p.transform.position).ToArray();
            UnityHost.RunFrames(1);
            for (int i = 0; i < 3; i++)
            {
                seen[i] = Visit(seen[i], peds[i].transform.position, paths[i]);
                step[i] = Mathf.Max(step[i], (peds[i].transform.position - before[i]).magnitude);
            }
        }
        Assert.Contains("ABCAB", seen[0]);
        Assert.Contains("BCBAB", seen[1]);
        Assert.Contains("ABAB", seen[2]);
        Assert.True(step[0] < 0.5f && step[2] > 5f, "only the teleporting ped jumps back to its first waypoint");
        Assert.Equal(still, w.pedStill.transform.position);   // one waypoint: it stays put

        // Stepping aside mid-leg, a ped walks back to where it was, then on to the waypoint it was heading to.
        WPedestrian ped = w.pedLoop;
        TestGame.RunUntil(() => Flat(ped.transform.position, w.loopPath[0].position) < 1f, 10f, "the loop ped never came by A");
        UnityHost.RunSeconds(1.5f);
        rider.Teleport(ped.transform.position + rider.transform.right * 2f);
        UnityHost.RunSeconds(0.5f);
        rider.Teleport(Vector3.zero);
        string next = "";
        TestGame.RunUntil(() => (next = Visit("", ped.transform.position, w.loopPath)) != "", 20f, "the loop ped never reached a waypoint again");
        Assert.Equal("B", next);

        // The crowd spawned its copies inside its box.
        WPedestrian[] crowd = w.crowd.GetComponentsInChildren<WPedestrian>();
        Assert.Equal(6, crowd.Length);
        Assert.All(crowd, p => Assert.True(Mathf.Abs(p.transform.position.x - 50) <= 5 && Mathf.Abs(p.transform.position.z + 80) <= 5));
        Assert.False(w.crowd.volume.enabled);

        // It steps aside from the rider, then from a hazard, and each time walks back.
        rider.Teleport(still + new Vector3(2, 0, -1.5f));
        UnityHost.RunSeconds(1f);
        Assert.True(Flat(w.pedStill.transform.position, still) > 1.5f, "the ped dodges the rider");
        rider.Teleport(Vector3.zero);
        TestGame.RunUntil(() => Flat(w.pedStill.transform.position, still) < 0.9f, 8f, "the ped walks back after the rider");
        Vector3 hazardHome = w.hazard.position;
        w.hazard.position = w.pedStill.transform.position + new Vector3(1.5f, 0.5f, 1.5f);
        UnityHost.RunSeconds(1f);
        Assert.True(Flat(w.pedStill.transform.position, still) > 1.5f, "the ped dodges the hazard");
        w.hazard.position = hazardHome;
        TestGame.RunUntil(() => Flat(w.pedStill.transform.position, still) < 0.9f, 8f, "the ped walks back after the hazard");
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void BirdsFlyOffWhenApproachedAndCatsStay()
    {
        WRider rider = Ride();
        World.Parts w = World.parts;
        GameObject bird = w.bird.model.gameObject;
        rider.Teleport(w.bird.transform.position + new Vector3(0, 0, 20));
        TestGame.RunUntil(() => bird.activeSelf, 1f, "the bird appears as the camera comes near");
        rider.Teleport(w.bird.transform.position + new Vector3(0, 0, 3));
        UnityHost.RunSeconds(0.2f);
        Assert.True(w.bird.model.GetCurrentAnimatorStateInfo(0).IsName("fly"));
        TestGame.RunUntil(() => !bird.activeSelf, 2f, "the bird flies off and is gone");

        rider.Teleport(w.cat.transform.position + new Vector3(0, 0, 1.5f));
        UnityHost.RunSeconds(0.5f);
        Assert.True(w.cat.model.gameObject.activeSelf);   // a cat does not fly off (petting it: StoryTests)
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void TrafficDrivesItsPathAndThePoliceChaseTheRider()
    {
        WRider rider = Ride();
        World.Parts w = World.parts;
        WVehicle car = w.traffic.vehicle;
        Transform[] path = w.traffic.path.waypoints;
        Vector3 policeAt = w.police.transform.position;
        string seen = "";
        float still = 0, longest = 0, leaving = 0;
        Vector3 stoppedAt = Vector3.zero;
        for (float t = 0; t < 15f; t += Frame)
        {
            Vector3 before = car.transform.position;
            UnityHost.RunFrames(1);
            seen = Visit(seen, car.transform.position, path);
            still = car.transform.position == before ? still + Frame : 0;
            if (still > longest) { longest = still; stoppedAt = before; }
            // Each leg leaves its waypoint along the waypoint's forward.
            foreach (Transform p in path)
                if (before == p.position && car.transform.position != before) leaving = Mathf.Max(leaving, Vector3.Angle(car.transform.position - before, p.forward));
        }
        Assert.Contains("BCDAB", seen);
        Assert.True(leaving < 5f, "a leg left its waypoint " + leaving + " degrees off the waypoint's forward");
        Assert.True(longest > 1.8f && longest < 2.3f, "the car pauses 2 s, not " + longest);
        Assert.Equal(path[2].position, stoppedAt);   // at the third waypoint (stopAt names the fourth)
        Assert.Equal(0.4f, car.properties.wheels[0].position.y, 2);   // the wheels rest on the ground
        Assert.True(car.properties.engine.enabled && car.properties.engine.volume > 0.9f);

        // Braked by a rider ahead, the car is no hazard until it drives again.
        rider.Teleport(car.transform.position + car.transform.forward * 3.5f);
        TestGame.RunUntil(() => car.state == WVehicle.s_stopped, 1f, "the car never braked for the rider");
        UnityHost.RunFrames(1);
        Assert.False(car.properties.hazardCollider.enabled);
        rider.Teleport(Vector3.zero);
        TestGame.RunUntil(() => car.state == WVehicle.s_driving, 2f, "the car never drove on");
        UnityHost.RunFrames(1);
        Assert.True(car.properties.hazardCollider.enabled);

        // The police car waits until the rider enters its trigger, then chases.
        Assert.Null(w.police.target);
        Assert.Equal(policeAt, w.police.transform.position);
        rider.Teleport(policeAt + new Vector3(0, 0, -15));
        UnityHost.RunSeconds(0.1f);
        Assert.Same(rider.transform, w.police.target);
        TestGame.RunUntil(() => Flat(w.police.transform.position, rider.transform.position) < 2f, 4f, "the police car catches up");
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void DroneChasesTasesAndOnceSprayedResetsWhereItStarted()
    {
        WRider rider = Ride();
        WQuatadexDrone d = World.parts.drone;
        Vector3 start = d.transform.position;
        UnityHost.RunSeconds(2f);
        Assert.True(Flat(d.transform.position, start) > 1f, "the drone patrols");
        Assert.False(d.isChasing);

        rider.Teleport(WGameStuff.Flatten(d.transform.position) + new Vector3(3, 0, 3));
        TestGame.RunUntil(() => d.taser.particles.gameObject.activeSelf, 3f, "the drone chases the rider and tases in range");
        Assert.True(d.isChasing && d.taser.sound.enabled);

        UnityHost.Tap("Rider/Tag");
        UnityHost.RunSeconds(1f);
        Assert.True(d.sprayable.done);
        Assert.False(d.sightLight.activeSelf);
        Vector3 sprayedAt = d.transform.position;
        rider.Teleport(rider.transform.position + new Vector3(10, 0, 0));
        UnityHost.RunSeconds(1f);
        Assert.True((d.transform.position - sprayedAt).magnitude < 0.05f, "sprayed, it no longer follows");

        // Once its tagger is out of its culling range it starts over where it began, not at the origin.
        rider.Teleport(new Vector3(start.x, 0, start.z - 40));
        TestGame.RunUntil(() => !d.sprayable.done, 1f, "the drone resets");
        Assert.True((d.transform.position - start).magnitude < 0.5f, "reset to " + d.transform.position);
        Assert.True(d.sightLight.activeSelf && !d.isChasing);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void MookSpotsChasesTiresGrabsAndIsThrownOff()
    {
        WRider rider = Ride();
        WMook m = World.parts.mook;
        Vector3 home = m.transform.position;
        rider.Teleport(home + new Vector3(0, 0, 4));
        UnityHost.RunSeconds(0.2f);
        Assert.Same(rider, m.target);

        rider.Teleport(home + new Vector3(0, 0, 25));
        TestGame.RunUntil(() => m.tired, 3f, "the mook tires chasing");
        Assert.True(Flat(m.transform.position, home) > 3f && !m.sight.enabled);
        TestGame.RunUntil(() => m.target == null, 3f, "it gets its breath back and gives up");
        TestGame.RunUntil(() => Flat(m.transform.position, home) < 0.5f, 5f, "it walks home");

        rider.Teleport(home + new Vector3(0, 0, 4));
        TestGame.RunUntil(() => m.grab, 2f, "the mook grabs the rider");
        Assert.Contains(m, rider.state.grabbedBy);
        Assert.Same(rider.transform, m.transform.parent);
        Assert.Equal(90f, rider.state.health);
        UnityHost.Tap("Rider/Jump");
        TestGame.RunUntil(() => !m.grab, 1f, "jumping throws the mook off");
        Assert.True(m.tired);
        Assert.Empty(rider.state.grabbedBy);
        Assert.NotSame(rider.transform, m.transform.parent);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void TurretsFirePooledShotsThatHitAndHomingShotsSteer()
    {
        WRider rider = Ride();
        World.Parts w = World.parts;
        rider.Teleport(w.turret.transform.position + new Vector3(8, 0, 0));
        TestGame.RunUntil(() => ImpactNear(rider), 3f, "a turret shot hits the rider");
        Assert.True(Vector3.Angle(w.turret.eye.forward, rider.transform.position - w.turret.eye.position) < 15f, "the eye tracks the rider");
        // A bolt is a hazard: its hit hurts and knocks down; those within the invulnerability window do nothing.
        Assert.Equal(90f, rider.state.health);
        Assert.True(rider.state.invulnerable);
        WProjectile bolt = Object.FindObjectOfType<WProjectile>();
        TestGame.RunUntil(() => !bolt.gameObject.activeSelf && bolt.transform.parent.name == "POOL.Bolt", 1f, "the bolt goes back to the pool");
        TestGame.RunUntil(() => bolt.gameObject.activeSelf, 2f, "the next shot reuses the pooled bolt");
        Assert.True(WGameStuff.pooling.transform.Find("POOL.Impact").childCount > 0, "the impact effect lived out its time in the pool");
        Assert.Equal(90f, rider.state.health);
        rider.Teleport(Vector3.zero);
        TestGame.RunUntil(() => !rider.state.invulnerable, 6f, "the invulnerability never ended");

        // The homing shooter faces +x; the rider stands off to its side, where only a steered shot goes.
        rider.Teleport(new Vector3(-66, 0, -33));
        WShooterHoming homing = w.homingShooter.attachments.homing;
        TestGame.RunUntil(() => homing.lockon.Count > 0, 1f, "the homing sight sees the rider");
        TestGame.RunUntil(() => ImpactNear(rider), 3f, "a homing shot steers into the rider");
        Assert.Equal(80f, rider.state.health);
        // Behind the wall, the rider is out of the homing sight.
        rider.Teleport(Vector3.zero);
        UnityHost.RunSeconds(0.1f);
        Assert.Empty(homing.lockon);
        rider.Teleport(new Vector3(-76, 0, -34));
        UnityHost.RunSeconds(0.5f);
        Assert.Empty(homing.lockon);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void AIRiderFollowsItsPathThroughJumpRailAndStop()
    {
        Ride();
        WRiderAI ai = World.parts.aiRider;
        Transform start = ai.currentPath.nodes[0].transform, second = ai.currentPath.nodes[1].transform, end = ai.currentPath.nodes.Last().transform;
        // Switched on, it sets off on the path its inspector gives it (WRider.OnEnable, WRiderAI.Init).
        ai.gameObject.SetActive(true);
        TestGame.RunUntil(() => ai.rider.transform.position.z > second.position.z, 4f, "the AI rider never set off on its path");
        // Reset mid-path, as a sub-mission does with its AI riders, it sets off again from the first node.
        ai.ResetPath();
        UnityHost.RunFrames(2);
        Assert.True(Flat(ai.rider.transform.position, start.position) < 1f, "the reset rider is not at its first node");
        string states = "";
        TestGame.RunUntil(() =>
        {
            char s = ai.rider.state.state == WRider.s_inAir ? 'a' : ai.rider.state.state == WRider.s_onRail ? 'r' : 'g';
            if (!states.EndsWith(s.ToString())) states += s;
            return ai.currentPath == null;
        }, 6f, "the AI rider reaches the end of its path");
        Assert.Equal("garg", states);   // ground, the jump, the rail, landed
        Assert.True(Flat(ai.rider.transform.position, end.position) < 0.1f);
        Assert.True(ai.rider.handling.body.gameObject.activeSelf, "its hitboxes stay off after the path");
        Assert.Equal(ai.rider.handling.misc.moving, ai.rider.rigidBody.constraints);
        UnityHost.RunSeconds(0.5f);
        Assert.True(Flat(ai.rider.transform.position, end.position) < 0.1f, "it stays stopped");
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void CullingModesAndPropsShapeTheWorld()
    {
        WRider rider = Ride();
        World.Parts w = World.parts;
        Assert.False(w.adventureOnly.activeSelf);
        Assert.True(w.freeRideOnly.activeSelf);

        // Out of the camera's cull field the cat is off; in it, on; out again, off.
        GameObject cat = w.cat.model.gameObject;
        Assert.False(cat.activeSelf || w.cat.enabled);
        rider.Teleport(w.cat.transform.position + new Vector3(0, 0, 20));
        TestGame.RunUntil(() => cat.activeSelf && w.cat.enabled, 1f, "the cat appears as the camera comes near");
        rider.Teleport(Vector3.zero);
        TestGame.RunUntil(() => !cat.activeSelf && !w.cat.enabled, 1f, "the cat is culled as the camera leaves");

        // Riding into the crate, the rider is pushed back and never passes it.
        rider.Teleport(w.prop.transform.position + new Vector3(0, -1, -20));
        UnityHost.Drive("Rider/Move", new Vector2(0, 1));
        UnityHost.RunSeconds(3f);
        Assert.True(rider.transform.position.z < w.prop.transform.position.z + 1f, "the rider went through the crate");
        Assert.True(rider.rigidBody.velocity.z < 1f);
        Assert.Empty(UnityHost.Errors);
    }
}
