/*
 * Shows rider state on screen without keeping game values: callers push score, time, health,
 * speed, energy and trick names into text and image elements and fire animator triggers under a
 * "Triggers/" prefix. Trick opens the points panel when it is hidden and Land closes it, and
 * health changes are animated by a coroutine while the component is active.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;

/* IN THIS SCRIPT: Controller for the in-game HUD. (Doesn't store values, only displays.) */

[System.Serializable]
public class WRiderHUDElements
{
    public GameObject lifeBar, scoreCounter, timeCounter, sveGauge, trickText;

    public void Enable(bool life = true, bool time = true, bool score = true, bool sve = true, bool trick = true)
    {
        lifeBar.SetActive(life);
        timeCounter.SetActive(time);
        scoreCounter.SetActive(score);
        sveGauge.SetActive(sve);
        trickText.SetActive(trick);
    }
}

[System.Serializable]
public class WRiderHUDAnim
{
    public Animator controller, mission;

    public void Action(string action)
    {
        // Triggers are only set on an animator that is active in the hierarchy.
        if (controller.gameObject.activeInHierarchy)
            controller.SetTrigger("Triggers/" + action);
    }

    public void Action(string action, Animator which)
    {
        if (which.gameObject.activeInHierarchy)
            which.SetTrigger("Triggers/" + action);
    }
}

[System.Serializable]
public class WRiderHUDAudio
{
    public AudioSource source;
    public WSoundEffect[] sounds;

    public void PlaySound(int sound)
    {
        // sound indexes the sounds array.
        WAudio.PlaySound(sounds[sound], source);
    }
}

public class WRiderHUD : MonoBehaviour
{
    public GameObject parent;
    public WRiderHUDElements elements;
    public WRiderHUDAnim anim;
    public WRiderHUDAudio sound;

    public TextMeshProUGUI trick;
    public Image lifeBar, lifeBG, voltageBar, energyBar;
    public Text speedometre;
    public TextMeshProUGUI score, addedScore;
    public TextMeshProUGUI time, addedTime;
    public WTranslatableField addedTimeString;

    Vector3 comboBaseScale;

    // ~~~ CORE FUNCTIONS ~~~
    void Start()
    {
        UpdateScore(0); 
        // The base scale is recorded once so combo growth is always measured from it.
        comboBaseScale = addedScore.rectTransform.localScale;
    }
    public void Points(bool inorout = true)
    {
        // Passing true fires the "In" trigger, false fires "Out".
        anim.Action("Points/" + WGameStuff.BoolFork(inorout, "Out", "In"));
    }
    public void UpdateAddedScore(int points)
    {
        addedScore.text = points.ToString();
        // Scale grows with points: 5000 gives 1.125 times the base and 10000 gives 1.25;
        // Vector3.Lerp clamps, so higher totals stay at 1.25.
        addedScore.rectTransform.localScale = Vector3.Lerp(comboBaseScale, comboBaseScale * 1.25f, points / 10000f);
    }
    public void UpdateScore(int points) { score.text = points.ToString(); }
    public void UpdateTime(float t) 
    { 
        // -1 hides the time counter.
        if (t == -1)
            time.gameObject.SetActive(false);
        
        time.text = t.ToString("F1");
    }
    public void UpdateAddedTime(float t)
    {
        // Loads the translated template, then fills in the value with one decimal.
        addedTime.text = WTranslations.FindString(addedTimeString);
        WTranslations.TranslateFieldWithValue(addedTime, addedTimeString, t.ToString("F1"));
    }
    public void AddTime(float t)
    {
        UpdateAddedTime(t);

        anim.Action("Time");
    }
    public void Trick(string t, bool noPoints = false)
    {
        trick.text = t;
        anim.Action("Trick");
        if(!noPoints && !addedScore.gameObject.activeSelf) Points();
    }
    public void Land() { if (addedScore.gameObject.activeSelf) Points(false); }

    public void Clear() { trick.text = ""; }
    public void InitHealth(float health, Color colour)
    {
        lifeBar.color = colour;
        lifeBar.fillAmount = health;
        lifeBG.fillAmount = health;
    }
    Coroutine healthUpdate;
    public void UpdateHealth(float health)
    {
        // An inactive component sets the bar at once because it cannot start a coroutine.
        if (healthUpdate != null) StopCoroutine(healthUpdate);
        if (isActiveAndEnabled)
        {
            healthUpdate = StartCoroutine(DoUpdateHealth(health));
        }
        else lifeBar.fillAmount = health;
    }
    IEnumerator DoUpdateHealth(float health)
    {
        // Moves 0.01 per fixed step, so 1 to 0.5 takes 50 steps; MoveTowards lands exactly on the
        // target, which ends the loop.
        while (lifeBar.fillAmount != health)
        {
            lifeBar.fillAmount = Mathf.MoveTowards(lifeBar.fillAmount, health, 0.01f);
            yield return new WaitForFixedUpdate();
        }
    }
    public void Speed(float speed)
    {
        // The custom format puts one digit per line with up to three stacked, so 123 shows 1, 2
        // and 3 on separate lines.
        speedometre.text = speed.ToString("#\n#\n0");
    }
    public void Energy(float voltage, float energy, float eThreshold)
    {
        voltageBar.fillAmount = voltage;
        energyBar.fillAmount = energy;
        Color c = energyBar.color;
        float alpha = energy / eThreshold;
        // Below the threshold the bar is dimmed further: half the threshold gives alpha 0.375, and
        // at or above it the bar is opaque.
        if(alpha < 1f) alpha *= 0.75f;
        c.a = Mathf.Clamp01(alpha);
        energyBar.color = c;
    }
    public void Enable(bool enable) { parent.SetActive(enable); }
}
