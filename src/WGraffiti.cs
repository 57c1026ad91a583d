using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.Events;
using TMPro;

/// <summary>
/// Runs the three-stage spray bar. bar.value runs from 0 to 3, and its integer part is the current
/// segment.
/// </summary>
public class WGraffiti : MonoBehaviour {
    public WGame game;
    public WRider rider;
    
    public GraffitiBarAnim anim;
    public GraffitiBarAudio sound;
    public GraffitiRhythmBar bar;

    //players and stuff
    public List<WGraffitiSpot> spotsDone;
    public bool inZone = false;

    public float baseSpeed = 1f;             //how quickly the cursor gets down the bar normally.

    public float failTime = 0.2f;            //how far you can be from a line before your cursor dies
    public float zoneFailTime = 0.15f;       //how far into the zone you can be before your cursor dies. Forgiving, but imperfect - designed around putting multiple presses in a zone.

    public float perfectThreshold = 0.1f;    //how long, as a percentage of the bar length, you should be straight on a line. Perfect!
    public float perfectBonus = 0.05f;      //percentage of speed loss to forgive.

    public float failFriction = 0.15f;       //how much the cursor slows down when you only ride a little bit, or fail to press lines. Makes you get 95% of the speed for fucking up a few times.
    public float levelPause = 0.8f;          //how long the cursor is stuck before moving

    float failTimer = 0;
    float perfectTimer = 0;

    float accelFactor   = 1f;
    float accelLerp     = 1f;

    [HideInInspector] public bool wasPressed = false;
    [HideInInspector] public bool canPress = false;
    [HideInInspector] public bool isDown = false;
    bool unfinished = false;      //if we moved off the spot without finishing it. We were grinding or something

    public bool onscreen;
    public bool running;
    public WSprayable sprayTarget;

    public void Init() {
        GameObject controller = GameObject.FindWithTag("GameController");
        game = controller != null ? controller.GetComponent<WGame>() : null;

        // Catches no tagged object, or one that has no WGame component. The bar then turns itself
        // off.
        if (game == null) {
            Debug.Log("No supercontroller in scene to get input from. Disabling.");
            gameObject.SetActive(false);
            return;
        }

        MakeBar();

        anim.Init();
    }

    void MakeBar() {
        spotsDone = new List<WGraffitiSpot>();

        bar.Init();
    }

    void FixedUpdate() {
        if (running) {
            // At 3 the bar is complete, and segments[3] would be out of range.
            if (bar.value < 3) {
                SegUpdate();
            }
        } else if (sprayTarget != null) {
            Aim();
        }
        else {
            sound.Stop(sound.can);
        }
        bar.Update(onscreen);
    }

    void SegUpdate() {
        if (running) {
            GraffitiRhythmSegment curSeg = bar.segments[bar.current];
            bool advance = true;
            float segValue = Mathf.Clamp01(bar.value - bar.current);
            inZone = false;
            canPress = false;
            
            foreach (GraffitiRhythmPress press in curSeg.pattern.presses) {
                // The early window opens perfectThreshold before press.start, shrunk by
                // perfectTimer. Example: with threshold 0.1, timer 0 opens it 0.1 early and timer
                // 0.05 opens it 0.095 early.
                float perfectedThreshold = perfectThreshold * (1 - perfectTimer);

                // canPress covers the early window as well. inZone covers only start to end, both
                // bounds exclusive.
                if (segValue > press.start - perfectedThreshold && segValue < press.end) {
                    canPress = true;
                    if (segValue > press.start) {
                        inZone = true;
                    }
                }
            }

            perfectTimer = WGameStuff.Countdown(perfectTimer, perfectThreshold);

            float pressAmount = 0;
            // Input and zone disagree: holding outside a zone, or not holding inside one.
            if (inZone != isDown) {   //off the line, but close to it
                if (perfectTimer <= 0) {
                    // The cursor stops advancing only once the grace timer has run out.
                    if (failTimer <= 0) {
                        advance = false; //don't advance
                    }
                    if (inZone) //on the line, but failed to press
                    {
                        failTimer = WGameStuff.Countdown(failTimer, zoneFailTime);
                    }
                    else {
                        failTimer = WGameStuff.Countdown(failTimer, failTime);
                    }
                }

                sound.Spray(false, true);
            } else {
                if (inZone) {   //on and in zone
                    unfinished = true;
                    pressAmount = 1;
                    Effect(anim.pressEffect);
        
                    sound.Spray(true, true);

                    bar.UpdateSpot();
                } else {    //off and not in zone
                    sound.Spray(false, true);
                }
                // Any matching input restores the full failTime grace.
                failTimer = failTime;
            }
            anim.Press(pressAmount);



            //move along the rail
            float incrementAmount = Time.fixedDeltaTime / curSeg.time * baseSpeed;
            if (advance) {
                accelLerp = accelFactor;
            }
            else {
                if (accelLerp < 0.25f) accelFactor = 1;
                // Decays 15% per step while failing, for example 1, then 0.85, then 0.7225. A
                // matched step snaps it back to accelFactor.
                accelLerp = Mathf.Lerp(accelLerp, 0, 0.15f);
            }
            // Shake grows as the cursor slows.
            anim.bar.SetFloat("Bar/Shake", 1 - accelLerp);
            incrementAmount *= accelLerp;
            bar.value += incrementAmount;
            // Kept in step with bar.value so that crossing 1 ends the stage within this same step.
            segValue += incrementAmount;

            if (segValue >= 1f) {
                //level done, increment up
                LevelDone(rider.state.currentSpot);
            }
        }
    }

    void Effect(ParticleSystem effect, int number = 1)
    {
        // The int cast rounds down, so a low rate can emit nothing.
        effect.Emit((int)(effect.emission.rateOverTime.constantMax * number));
    }

    public void Run() {
            running = true;
    }
    public void Stop() {
            running = false;
    }

        void BarDone() {
            Stop();
            sound.BarDone();

            rider.SpotDone(bar.currentSpot);

        }

        void LevelDone(WGraffitiSpot spot) {
            unfinished = false;
            bar.current++;
            // Snaps to the integer, so overshoot does not carry into the next segment.
            bar.value = bar.current;
            bar.currentSpot.pattern.value = bar.value;
            bar.UpdateSpot();
            sound.LevelDone();
            anim.Press(0);

            sound.Spray(false, true);
            if (bar.value >= 3) {
                //complete
                BarDone();
            }
            else {
                // Reparent only below 3, because segments[3] does not exist.
                bar.Reparent();
                StartCoroutine(LevelDone(levelPause, bar.currentSpot.done));
            }
            // Runs for every completed stage, including the last.
            rider.system.Tag(spot);
        }

        /// <summary>
        /// Pauses the cursor for a span counted in fixed steps. If the bar goes offscreen, it exits
        /// with running left false.
        /// </summary>
        IEnumerator LevelDone(float seconds, bool done) {
            Stop();

            //show happy feedback
            anim.bar.SetTrigger("Bar/Level");

            for (float t = 0; t < seconds; t += Time.fixedDeltaTime) {
                if (!onscreen) {
                    yield break;
                }
                yield return new WaitForFixedUpdate();
            }

            if (onscreen) {
                Run();
            }
        }

    public void EnableBar(bool enable) {
        accelFactor = 1f;
        onscreen = enable;
        anim.bar.SetTrigger($"Bar/{(onscreen ? "In" : "Out")}");
        anim.Can(onscreen);
    }

    /// <summary>
    /// When on is true, target must be non-null, because both this method and anim.Spray
    /// dereference it.
    /// </summary>
    public void Spray(bool on, WSprayable target, WRider caller) {
        if (on) {
            sprayTarget = target;
            sprayTarget.Spray(caller);
        }
        else sprayTarget = null;
        anim.Spray(on, target);
        sound.Spray(on, false);
    }

    public void Aim() {
        anim.Aim(sprayTarget.transform);
        anim.Press(1f);
    }

    public void LeaveSpot() {
        Stop();
        // unfinished is set by any press landed since the last stage completed.
        if (unfinished) {                   //we were part way through something but walked off it
            bar.currentSpot.pattern.state = GraffitiSpotBar.GraffitiState.unfinished;
        }

        // ClearSpot destroys the press visuals and resets value.
        bar.ClearSpot();
    }
}
