using System;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Graffiti in the example's level: tagging a spot on the rhythm bar, leaving it, spraying a sign,
/// and the spot patterns the bar plays. The rider reaches each piece through its interactable
/// ("Interactable" trigger, then "Rider/Tag") and holds "Rider/Dash/Trick/Spray" by the bar's cursor.
/// </summary>
public class GraffitiTests
{
    const string Spray = "Rider/Dash/Trick/Spray";

    /// <summary>Rides into the interactable's trigger and presses "Rider/Tag".</summary>
    static void Reach(WRider rider, WQuatadexInteractable i)
    {
        TestGame.StandAt(rider, i);
        UnityHost.RunSeconds(0.2f);
        Assert.Contains(i, rider.state.canInteractWith);
        UnityHost.Tap("Rider/Tag");
        UnityHost.RunFrames(2);
    }

    /// <summary>
    /// Frame by frame, holds the spray button while the bar's cursor is inside a press zone of its
    /// segment (outside one when <paramref name="inZones"/> is false) and lets go otherwise, until
    /// <paramref name="stop"/> holds or the seconds run out.
    /// </summary>
    internal static void Play(WGraffiti g, float seconds, Func<bool> stop, bool inZones = true)
    {
        bool down = false;
        for (int f = 0; f < seconds * 60 && !stop(); f++)
        {
            GraffitiRhythmBar bar = g.bar;
            float v = bar.value - bar.current;
            bool zone = bar.value < 3 && bar.segments[bar.current].pattern.presses.Any(p => v > p.start && v < p.end);
            bool hold = g.running && zone == inZones;
            if (hold != down) { if (hold) UnityHost.Drive(Spray, 1f); else UnityHost.Release(Spray); down = hold; }
            UnityHost.RunFrames(1);
        }
        UnityHost.Release(Spray);
        UnityHost.RunFrames(1);
    }

    /// <summary>Rides (free by default) to a spot, locked to it, the cursor started by the "Bar/In" clip's event.</summary>
    static (WQuatadexSystem, WGraffitiSpot) AtSpot(string mode = "mode_free", string spotName = "Graffiti Spot")
    {
        WQuatadexSystem system = TestGame.Ride(TestGame.Boot(), mode);
        if (mode != "mode_free") TestGame.RunUntil(() => system.countdown, 30f, "play never started");
        WGraffitiSpot spot = TestGame.Named<WGraffitiSpot>(spotName);
        Reach(system.rider, spot.interactable);
        Assert.Equal(WRider.s_Tagging, system.rider.state.state);
        Assert.Same(spot, system.rider.state.currentSpot);
        Assert.Equal(spot.lockPoint.position, system.rider.transform.position);
        Assert.True(system.graffiti.onscreen);
        Assert.False(system.graffiti.running);
        TestGame.RunUntil(() => system.graffiti.running, 1f, "the Bar/In event never started the cursor");
        return (system, spot);
    }

    [Fact]
    public void TaggingASpotScoresEachStageAndTheThirdFinishesIt()
    {
        var (system, spot) = AtSpot();
        WRider rider = system.rider;
        WGraffiti g = system.graffiti;
        WQuatadexPointValues points = system.scoring.pointValues;
        int[] scores = { points.tag, points.tag + points.throwup, points.tag + points.throwup + points.piece };
        var states = new[] { GraffitiSpotBar.GraffitiState.tag, GraffitiSpotBar.GraffitiState.throwup, GraffitiSpotBar.GraffitiState.piece };
        Sprite[] stages = rider.handling.tagging.stages;
        for (int stage = 1; stage <= 3; stage++)
        {
            Play(g, 4f, () => system.score >= scores[stage - 1]);
            Assert.Equal(scores[stage - 1], system.score);
            Assert.Equal(states[stage - 1], spot.pattern.state);
            Assert.Equal((float)stage, spot.pattern.value);
            // Redrawn: the rider's stages, the decal at the stage's frame (value / 3 of the last).
            Assert.Same(stages, spot.stages);
            Assert.True(spot.decals[0].gameObject.activeSelf);
            Assert.Same(stages[Mathf.FloorToInt(stage / 3f * (stages.Length - 1))].texture, spot.decals[0].material.mainTexture);
            Assert.Equal(stage < 3, spot.hitbox.enabled);
        }
        Assert.Contains(spot, g.spotsDone);
        Assert.True(spot.done);
        Assert.Equal(WRider.s_onGround, rider.state.state);
        Assert.Null(rider.state.currentSpot);
        Assert.False(g.onscreen || g.running);
        Assert.DoesNotContain(spot.interactable, rider.state.canInteractWith);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void ASpotDrawsTheStageItHasWhenTheRidersArtLacksTheNext()
    {
        var (system, spot) = AtSpot();
        Sprite[] stages = system.rider.handling.tagging.stages;
        stages[2] = null;
        Play(system.graffiti, 4f, () => spot.pattern.value >= 1f);
        Assert.Equal(1f, spot.pattern.value);
        Assert.Same(stages[1].texture, spot.decals[0].material.mainTexture);   // value 1 of 3 on 5 stages: frame 1
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void PressingOutsideTheZonesSlowsTheCursorAndScoresNothing()
    {
        var (system, spot) = AtSpot();
        WGraffiti g = system.graffiti;
        Play(g, 2.5f, () => false, inZones: false);
        float stalled = g.bar.value;
        Play(g, 0.5f, () => false, inZones: false);
        // A right press crosses a segment in about a second; a wrong one stops the cursor.
        Assert.True(g.bar.value - stalled < 0.01f && g.bar.value < 0.5f, "the cursor went on: " + g.bar.value);
        Assert.True(g.anim.bar.GetFloat("Bar/Shake") > 0.9f);
        Assert.Equal(0, system.score);
        Assert.Equal(GraffitiSpotBar.GraffitiState.blank, spot.pattern.state);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void LeavingASpotMidwayKeepsItsValueStopsTheBarAndItCanBeFinishedLater()
    {
        var (system, spot) = AtSpot("mode_challenge");
        WRider rider = system.rider;
        WGraffiti g = system.graffiti;
        Play(g, 3f, () => g.bar.value > 0.6f);
        UnityHost.Tap("Rider/Tag");
        UnityHost.RunFrames(2);
        float kept = spot.pattern.value;
        Assert.InRange(kept, 0.5f, 1f);
        Assert.Equal(WRider.s_onGround, rider.state.state);
        Assert.False(g.running || g.onscreen);
        Assert.Equal(GraffitiSpotBar.GraffitiState.unfinished, spot.pattern.state);
        Assert.True(spot.hitbox.enabled && !spot.done);
        // The stopped bar stays put (a running one would finish a stage on a cleared spot).
        UnityHost.RunSeconds(1.5f);
        Assert.Equal(0f, g.bar.value);
        Assert.Equal(kept, spot.pattern.value);
        Assert.Empty(UnityHost.Errors);

        // Still in reach: tagged again, the bar resumes at the kept value and the stage scores with its time bonus.
        UnityHost.Tap("Rider/Tag");
        UnityHost.RunFrames(2);
        Assert.Equal(kept, g.bar.value);
        TestGame.RunUntil(() => g.running, 1f, "the bar never restarted");
        float before = 0;
        Play(g, 3f, () => { if (system.score == 0) before = system.remainingTime; return system.score > 0; });
        Assert.Equal(system.scoring.pointValues.tag, system.score);
        Assert.InRange(system.remainingTime - before, system.scoring.timeBonuses.graffiti.x - 0.1f, system.scoring.timeBonuses.graffiti.x);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void SprayingASignMarksItAndTheSignItLinksTo()
    {
        WQuatadexSystem system = TestGame.Ride(TestGame.Boot());
        WRider rider = system.rider;
        WSprayable sign = TestGame.Named<WSprayable>("Linked Sign"), linked = TestGame.Named<WSprayable>("Linked Sign 2");
        linked.linkedTo = new[] { sign };   // linked both ways, each is sprayed once
        WQuatadexInteractable i = sign.GetComponentInChildren<WQuatadexInteractable>();
        Reach(rider, i);
        Assert.Same(sign, system.graffiti.sprayTarget);
        Assert.True(system.graffiti.anim.can.gameObject.activeSelf);
        Assert.DoesNotContain(i, rider.state.canInteractWith);
        foreach (WSprayable s in new[] { sign, linked })
        {
            Assert.True(s.done);
            Assert.Same(rider, s.taggedBy);
            Assert.Equal(1f, s.mesh.materials[s.matIndex].GetFloat("_Sprayed"));
            Assert.Equal(rider.handling.tagging.sprayColour, s.mesh.materials[s.matIndex].GetColor("_SprayColor"));
            Assert.All(s.colliders, c => Assert.False(c.enabled));
        }
        // The spray runs its time, then puts the can away.
        TestGame.RunUntil(() => system.graffiti.sprayTarget == null, 2f, "the spray never stopped");
        Assert.False(system.graffiti.anim.can.gameObject.activeSelf);
        Assert.Empty(UnityHost.Errors);
    }

    [Fact]
    public void TheSpotsPatternIsWhatTheBarPlaysAndItsLinkedSpotFollows()
    {
        var (system, spot) = AtSpot(spotName: "Linked Spot");
        WGraffitiSpot child = TestGame.Named<WGraffitiSpot>("Linked Spot Child");
        // A random pattern, made at load; a linked spot is a child: done, its colliders off.
        Assert.True(child.done && !child.hitbox.enabled);
        WGraffiti g = system.graffiti;
        for (int s = 0; s < 3; s++)
        {
            var presses = spot.pattern.segments[s].pattern.presses;
            Assert.NotEmpty(presses);
            Assert.Equal(presses, g.bar.segments[s].pattern.presses);
            Assert.Equal(spot.pattern.segments[s].time, g.bar.segments[s].time);
            Assert.All(presses, p => Assert.True(p.start < p.end));
            Assert.Equal(1f, presses.Last().end);
        }
        Play(g, 4f, () => g.bar.current >= 1);
        Assert.Equal(1f, spot.pattern.value);
        Assert.Equal(1f, child.pattern.value);
        Assert.Same(spot.stages, child.stages);
        Assert.True(child.decals[0].gameObject.activeSelf);
        Assert.Empty(UnityHost.Errors);
    }
}
