/*
 * Drives a rider's visuals: Animator layer weights for the face, eyes and action layers, a
 * scrolling and blurring wheel texture, outline shading, spark, dust and dash particles, and
 * trails that can be redrawn through a separate camera. Init must run before any other call,
 * because it caches the wheel material, layer indices, eye baselines, grind light ranges and each
 * material's outline colour that later methods read. Update is then called once per tick to ease
 * the face and eye layers toward the emote state that Emote and EmoteCancel set. The spark timers
 * live on RiderEffects and are shared: Grind and the Spark overloads arm them, and Spark(side)
 * runs them down.
 */
using System;
using UnityEngine;

[Serializable]
public class RiderAnimController
{
    public Transform parent;
    public CapsuleCollider hitbox;
    public Animator model;
    public Animator sprayCan;
    public ParticleSystem canPress;
    public Transform spine;
    public GameObject orbitTarget;

    public float jumpLandTime = 1.0f;
    public float jumpLandTransitionSpeed = 1.0f;
    public float airTransitionTime = 1.0f;
    public float actionTransitionTime = 0.4f;

    public float wheelRadius = 1.0f;
    public SkinnedMeshRenderer mesh;
    public int wheelMatNum;
    public Vector2 wheelBlurThreshold;

    public UVEyes uveyes;

    public Color baseShade = Color.white;
    public int stride = 1;
    private Color[] shades;
    private Color[] baseShades;

    #region Effects

    public RiderEffects effects;
    #endregion

    public bool debugLayers;

    [HideInInspector]
    public int footing;

    private float emote = 0;
    private float eyes = 0;

    private int fLayer;
    private int eLayer;

    private float grindRangeL;
    private float grindRangeR;

    [HideInInspector]
    public float idle;
    [HideInInspector]
    public float air;

    [HideInInspector]
    public Material wheelMat;
    [HideInInspector]
    public float wheelspin = 0;

    [HideInInspector]
    public int actionLayer;

    float baseEyeFocus;
    float baseEyeRatio;

    public void Init(WRider rider)
    {
        if (mesh != null)
        {
            // Renderer.materials hands back this renderer's own material instances, so scrolling
            // wheelMat changes only this rider's wheels.
            wheelMat = mesh.materials[wheelMatNum];
        }
        else
        {
            Debug.Log(rider.gameObject.name + "'s wheel anim couldn't find a model.");
        }

        // GetLayerIndex returns -1 for a layer name the controller lacks; the index is cached once
        // and reused by EaseOutLerp, Die and Respawn.
        actionLayer = model.GetLayerIndex("Action");

        fLayer = model.GetLayerIndex("FaceAction");
        eLayer = model.GetLayerIndex("Eyes");

        // The starting eye values are kept so Dash can blend from them down to 0 and back.
        baseEyeFocus = uveyes.focus.y;
        baseEyeRatio = uveyes.headTorsoRatio;

        foreach (RiderTrail trail in effects.trails)
        {
            trail.Init(effects.trailCam, effects.trailReferenceCam);
        }

        // The trail camera is detached and left at the world origin with no rotation, so a world
        // point from ScreenToWorldPoint can be written straight into a trail's localPosition in
        // RiderTrail.Update.
        effects.trailCam.transform.parent = null;
        effects.trailCam.transform.position = Vector3.zero;
        effects.trailCam.transform.localEulerAngles = Vector3.zero;

        effects.grindLightL.gameObject.SetActive(true);
        effects.grindLightR.gameObject.SetActive(true);

        // Each light's range is the magnitude of its authored scale; Spark uses it as the cap when
        // it rescales the light.
        grindRangeL = effects.grindLightL.transform.localScale.magnitude;
        grindRangeR = effects.grindLightR.transform.localScale.magnitude;

        // Keeps wheelRadius positive so the speed / wheelRadius division in WheelUpdate never
        // divides by zero or flips sign.
        wheelRadius = Mathf.Clamp(wheelRadius, 0.01f, Mathf.Infinity);

        //Shaders
        shades = new Color[mesh != null ? mesh.materials.Length : 0];
        // Shade multiplies by baseShades, each material's own outline colour, so a relative Shade
        // of white gives that colour back.
        baseShades = new Color[shades.Length];

        for (int i = 0; i < shades.Length; i++)
        {
            // Relative shades start as white, which leaves each material's own outline colour
            // unchanged.
            shades[i] = Color.white;
            baseShades[i] = mesh.materials[i].GetColor("_OutlineColour");
        }
    }

    public void Update()
    {
        // emote can exceed 1, since Emote stores 1 + time, and its magnitude is the face layer's
        // target.
        float v = Mathf.Abs(emote);

        // Each call moves the weight 40% of the remaining gap, so a weight of 0 aiming at 1 reads
        // 0.4, 0.64, 0.784 over three calls; the speed therefore depends on how often Update runs.
        EaseOutLerp(fLayer, v);
        // While an eye override is active, eyes is above 0 and the eye layer is pulled toward a
        // lower weight.
        EaseOutLerp(eLayer, 1.0f - eyes);

        emote = WGameStuff.Countdown(emote, 1.0f);

        // Once an override is on, eyes follows the clamped magnitude of emote. When it reaches 0,
        // it stays at 0 until the next Emote with overrideEyes.
        if (eyes > 0)
        {
            eyes = Mathf.Clamp01(v);
        }
    }

    /// <summary>
    /// With absolute, the colour is used as given. Otherwise it is tinted: a shade of (0.5, 0.5,
    /// 0.5), an outline of (1, 0, 0) and a white baseShade give (0.5, 0, 0). Either way, alpha is
    /// always taken from baseShade.
    /// </summary>
    public void Shade(Color shade, bool absolute = false)
    {
        for (int i = 0; i < shades.Length; i++)
        {
            if (absolute)
            {
                shades[i] = shade;
            }
            else
            {
                shades[i] = (shade * baseShades[i]) * baseShade;
            }

            shades[i].a = baseShade.a;

            mesh.materials[i].SetColor("_OutlineColour", shades[i]);
        }
    }

    /// <summary>
    /// Without overrideEyes, eyes is reset to 0 so the eye layer eases back to full weight during
    /// the emote.
    /// </summary>
    public void Emote(string param, float time = 0.0f, bool overrideEyes = false)
    {
        if (overrideEyes)
        {
            eyes = 1.0f;
        }
        else
        {
            eyes = 0.0f;
        }

        emote = 1.0f + time;
        model.SetTrigger("Face/Triggers/Emote/" + param);
    }

    public void EmoteCancel(bool killNow = false)
    {
        emote = 0.0f;
        if (killNow)
        {
            // killNow drops the face layer at once instead of letting later Updates ease it toward
            // 0.
            model.SetLayerWeight(fLayer, 0.0f);
        }
    }

    #region Wheel Effect

    /// <summary>
    /// When roll is false, wheelspin keeps its last value, so the wheels go on turning at that
    /// rate. The offset advances by fixedDeltaTime on each call, so the rate is only right when
    /// this is called once per physics step.
    /// </summary>
    public void WheelUpdate(bool roll, float speed, float dot)
    {
        if (wheelMat != null)
        {
            if (roll)
            {
                // Angular rate is speed over radius, scaled by dot: a speed of 10 on a radius of
                // 0.5 with a dot of 1 gives 20.
                wheelspin = (speed / wheelRadius) * dot;
            }

            wheelMat.mainTextureOffset += Vector2.up * (wheelspin * Time.fixedDeltaTime);

            float v = wheelMat.mainTextureOffset.y;

            // This brings the offset back toward 0..1, and Repeat then finishes the wrap, since
            // the loop stops at exactly 1: 2.3 becomes 1.3, then 0.3, and 1.0 becomes 0.
            if (v > 1)
            {
                for (; v > 1; v--) continue;
            }
            else if (v < 0)
            {
                for (; v < 0; v++) continue;
            }

            wheelMat.mainTextureOffset = Vector2.up * Mathf.Repeat(v, 1.0f);

            // wheelBlurThreshold.x is the spin where blur starts and y is where it is full: with
            // (5, 15), a spin of 10 gives 0.5, and a negative spin clamps to 0.
            float blur = (wheelspin - wheelBlurThreshold.x) / (wheelBlurThreshold.y - wheelBlurThreshold.x);
            wheelMat.SetFloat("_Blur", Mathf.Clamp01(blur));
        }
    }
    #endregion

    public void EaseOutLerp(int layer, float target, float speed = 0.4f)
    {
        // When debugLayers is set, this overload leaves layer weights untouched, which also stops
        // Update from moving the face and eye layers.
        if (!debugLayers)
        {
            float v = model.GetLayerWeight(layer);
            v = Mathf.Lerp(v, target, speed);
            model.SetLayerWeight(layer, v);
        }
    }

    public void EaseOutLerp(string param, float target, float speed = 0.4f)
    {
        float v = model.GetFloat(param);
        v = Mathf.Lerp(v, target, speed);
        model.SetFloat(param, v);
    }

    public void EaseOutLerpOverSeconds(string param, float target, float seconds)
    {
        float v = model.GetFloat(param);
        // The fraction per call is fixedDeltaTime / seconds: with 0.02 and 0.5, each call closes
        // 4% of the gap. If seconds is shorter than one step, Lerp clamps and snaps to the target.
        v = Mathf.Lerp(v, target, Time.fixedDeltaTime / seconds);
        model.SetFloat(param, v);
    }

    #region Particles

    public void Dashable(float speed, int side)
    {
        // Side -1 uses the left grind point; any other value uses the right.
        if (side == -1)
        {
            effects.dashable.transform.position = effects.grindL.transform.position;
        }
        else
        {
            effects.dashable.transform.position = effects.grindR.transform.position;
        }
        // The particle count is the speed truncated to an int, so speeds below 1 emit nothing.
        effects.dashable.Emit((int)speed);
    }

    public void Dust(Vector3 pos, float speed, Vector3 dir)
    {
        // A zero direction would give no facing, so the emitter keeps its previous one.
        if (dir != Vector3.zero)
        {
            effects.dust.transform.forward = dir;
        }
        effects.dust.transform.position = pos;
        effects.dust.Emit((int)(speed * effects.dust.emission.rateOverTime.constantMax));
    }

    public void Dust(float speed, Vector3 dir)
    {
        Dust(effects.grindL.transform.position, speed, dir);
        Dust(effects.grindR.transform.position, speed, dir);
    }

    public void SpeedLines(float speed, float fullSpeed, float startSpeed = 0f)
    {
        // Speed is mapped so startSpeed gives 0 and fullSpeed gives 1: with 10 and 50, a speed of
        // 30 gives 0.5 of the emitter's maximum rate.
        speed = (speed - startSpeed) / (fullSpeed - startSpeed);
        effects.speedLines.Emit((int)(speed * effects.speedLines.emission.rateOverTime.constantMax));
    }

    public void Grind(bool g)
    {
        if (!g)
        {
            // Leaving a grind resets footing to 0, so the next Grind(float, Vector3, float) arms
            // both sides.
            footing = 0;
        }
    }

    public void Grind(float speed, Vector3 dir, float cap)
    {
        // A negative footing arms only the left timer, a positive one only the right, and 0 arms
        // both. Both sides are then sparked, but Spark(side) skips a side whose timer is not above
        // 0.
        if (footing <= 0)
        {
            effects.sparkTimerL = 1.0f;
        }

        if (footing >= 0)
        {
            effects.sparkTimerR = 1.0f;
        }

        Spark(speed, dir, cap, true);
    }

    public void Spark(float speed, Vector3 dir, float cap, int side, bool grind = false)
    {
        // Only -1 selects the left timer; every other side value reads and counts down the right.
        float tempTimer = effects.sparkTimerR;
        if (side == -1)
        {
            tempTimer = effects.sparkTimerL;
        }

        if (tempTimer > 0)
        {
            ParticleSystem fx;
            MeshRenderer l;
            float r;

            if (side == -1)
            {
                fx = effects.grindL;
                l = effects.grindLightL;
                r = grindRangeL;

                effects.sparkTimerL = WGameStuff.Countdown(effects.sparkTimerL, 0.5f);
            }
            else
            {
                fx = effects.grindR;
                l = effects.grindLightR;
                r = grindRangeR;

                effects.sparkTimerR = WGameStuff.Countdown(effects.sparkTimerR, 0.5f);
            }

            // The timer value read before the countdown scales the result. With a speed of 20, a
            // cap of 40, a max rate of 10 and a timer of 1, this gives 0.5 × 10 × 1 = 5.
            speed = Mathf.Clamp01(speed / cap) * fx.emission.rateOverTime.constantMax * tempTimer;
            fx.transform.forward = dir;

            if (!grind)
            {
                // Sparks outside a grind get a light capped at a quarter of its range.
                r *= 0.25f;
            }

            l.transform.localScale = (Vector3.one * Mathf.Clamp(speed * r, 0f, r));

            speed /= 2.75f;

            // The max rate is applied again and multiplied by deltaTime × 60, which is about 1 at
            // 60 frames per second. The worked example gives 5 / 2.75 ≈ 1.82 × 10 ≈ 18 particles.
            fx.Emit((int)(speed * fx.emission.rateOverTime.constantMax * Time.deltaTime * 60f));

            ParticleSystem.MainModule m = fx.main;
            // A negative start speed sends particles backward along the forward direction just set
            // from dir.
            m.startSpeedMultiplier = -speed;
        }
    }

    public void Spark(float speed, Vector3 dir, float cap, bool grind = false)
    {
        Spark(speed, dir, cap, -1, grind);
        Spark(speed, dir, cap, 1, grind);
    }

    public void Spark(int side)
    {
        if (side == -1)
        {
            effects.sparkTimerL = 1.0f;
        }
        else
        {
            effects.sparkTimerR = 1.0f;
        }
    }

    public void Spark()
    {
        // Both timers are armed at 1, so the next Spark calls emit on both sides at full strength
        // until their countdowns empty.
        effects.sparkTimerL = 1.0f;
        effects.sparkTimerR = 1.0f;
    }

    public void DashSparks()
    {
        effects.dash.Play();
    }

    public void Dash(float focus, float ratio)
    {
        // 0 keeps the cached baseline and 1 drives the value to 0.
        uveyes.focus.y = Mathf.Lerp(baseEyeFocus, 0f, focus);
        uveyes.headTorsoRatio = Mathf.Lerp(baseEyeRatio, 0f, ratio);
    }
    #endregion

    public void Die()
    {
        model.SetBool("Bools/Dead", true);
        // Both layers are forced to full weight, but the next Update eases the face layer back
        // toward the magnitude of emote unless debugLayers is set.
        model.SetLayerWeight(actionLayer, 1.0f);
        model.SetLayerWeight(fLayer, 1.0f);
    }

    public void Respawn()
    {
        model.SetBool("Bools/Dead", false);
        model.SetLayerWeight(actionLayer, 0.0f);
        model.SetLayerWeight(fLayer, 0.0f);
    }
}

[System.Serializable]
public class RiderEffects
{
    #region Particles
    public ParticleSystem dash;
    public ParticleSystem dashable;
    public ParticleSystem grindL;
    public ParticleSystem grindR;
    public MeshRenderer grindLightL;
    public MeshRenderer grindLightR;
    public ParticleSystem dust;
    public ParticleSystem speedLines;

    [HideInInspector]
    public float sparkTimerL;
    [HideInInspector]
    public float sparkTimerR;
    #endregion

    #region Trails
    public Camera trailReferenceCam;
    public Camera trailCam;
    public RiderTrail[] trails;
    #endregion
}

[Serializable]
public class RiderTrail
{
    public TrailRenderer trail;
    public bool foreground;
    public bool screenSpace;
    [HideInInspector]
    public Camera trailCam;
    [HideInInspector]
    public Camera worldCam;
    [HideInInspector]
    public TrailRenderer trail2;

    public float startSpeed;
    public float fullSpeed;

    public float length;
    public float thickness;

    public float lightRadius = 0.5f;
    public MeshRenderer light;
    public Color lightColour;

    #region SetUp
    /// <summary>
    /// For a screen-space trail, the authored renderer is kept in trail2 and disabled, and a clone
    /// takes its place as trail under the trail camera, so the rest of the class works on the
    /// clone. The early return means foreground is ignored for screen-space trails.
    /// </summary>
    public void Init(Camera cam, Camera refCam)
    {
        if (screenSpace)
        {
            //Clones this trail
            trail2 = trail;
            trail = GameObject.Instantiate(trail);
            trail2.enabled = false;

            if (light != null)
            {
                // light.materials[0] is this renderer's own instance, so the colour change stays
                // on this light.
                light.materials[0].color = lightColour;
            }

            worldCam = refCam;
            trailCam = cam;
            trail.transform.parent = trailCam.transform;
            trail.gameObject.layer = LayerMask.NameToLayer("Screen Space");
            trail.sortingLayerName = "Trail";
            return;
        }

        if (foreground)
        {
            trail.gameObject.layer = LayerMask.NameToLayer("TransparentFX");
        }
    }

    public void SwitchRef(Camera refCam)
    {
        worldCam = refCam;
    }

    public void Update(float speed)
    {
        if (screenSpace)
        {
            //This allows the trail to appear where it's expected, despite being assigned to a new camera instead of via its sorting order.
            if (worldCam == null)
            {
                Debug.Log(trail.name + " has no reference cam, fix and re-enable.");
                trail.gameObject.SetActive(false);
            }
            else
            {
                // The hidden original still follows the rider, so its world position is projected
                // through the world camera and then back out through the trail camera.
                Vector3 screenPoint = worldCam.WorldToScreenPoint(trail2.transform.position);
                trail.transform.localPosition = trailCam.ScreenToWorldPoint(screenPoint);
            }
        }

        // This is the same startSpeed-to-fullSpeed mapping as SpeedLines: with 10 and 50, a speed
        // of 50 gives full thickness and length, and 30 gives half.
        speed = (speed - startSpeed) / (fullSpeed - startSpeed);
        trail.startWidth = speed * thickness;
        trail.time = speed * length;

        if (light != null)
        {
            light.transform.localScale = Vector3.one * speed * lightRadius;
        }
    }
    #endregion

}
