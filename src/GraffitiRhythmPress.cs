/*
 * A single timed press zone on a segment, with start and end as fractions of the segment's length,
 * which Make turns into a sized marker cloned from a template.
 */
using UnityEngine;

[System.Serializable]
public class GraffitiRhythmPress {

    [HideInInspector] public RectTransform visual;
    [Range(0, 1)] public float start;
    [Range(0, 1)] public float end;
    public bool repress;
    public bool nailed;

    public void Make(GraffitiRhythmSegment segment, RectTransform[] templates) {
        float a = start;
        float b = end;


        // An end of zero or less falls back to a length of 0.1 from start.
        if (end <= 0) {
            b = a + 0.1f;
        }

        if (repress) {
            visual = UnityEngine.Object.Instantiate(templates[1]);
        }
        else {
            visual = UnityEngine.Object.Instantiate(templates[0]);
        }

        visual.gameObject.SetActive(true);
        visual.SetParent(segment.start);
        visual.localEulerAngles = Vector3.zero;
        visual.localScale = Vector3.one;

        visual.anchoredPosition3D = Vector3.zero;
        visual.anchoredPosition = Vector2.up * (a * segment.length);
        // With the pivot at the bottom centre, start 0.2 and end 0.5 on a segment 300 long give a
        // marker 60 up and 90 tall.
        visual.pivot = new Vector2(.5f, 0);

        visual.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (b - a) * segment.length);
    }

    public void Randomise(float minStart = 0, float maxEnd = 1) {
        // end always lands at least 0.05 past start and no further than maxEnd.
        start = Random.Range(minStart, maxEnd - 0.1f);
        end = Random.Range(start + .05f, maxEnd);
    }
    
    public GraffitiRhythmPress(float s, float e, bool rp = false) {
        start = s;
        end = e;
        repress = rp;
    }
}
