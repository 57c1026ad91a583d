/*
 * Moves a UI cursor along a chain of bar segments and builds press markers on them. value runs
 * from 0 to 3: its integer part, kept in current, picks the segment, and its fraction places the
 * cursor inside that segment. Init measures the segments and creates or orders their presses.
 * GetSpot loads a spot's pattern and progress, ClearSpot destroys the markers, and UpdateSpot
 * writes value back to the spot, finishing it at 3.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GraffitiRhythmBar {

    public RectTransform cursor;
    public RectTransform[] pressTemplates;
    //how far along the bar we are. Every integer value is the next bar, and the %age gets the value within that bar
    [Range(0, 3)] public float value;
    public bool random;
    [Range(0,8)] public int randomDensity = 3;

    public GraffitiRhythmSegment[] segments;

    public int current = 0;
    public float segValue = 0f;
    public WGraffitiSpot currentSpot;

    public void UpdateSpot() {
        if (currentSpot != null) {
            currentSpot.pattern.value = value;
            if (currentSpot.pattern.value >= 3) {
                currentSpot.Done();
            }
            currentSpot.VisualUpdate();
        }
    }

    //Generate segments
    public void Init() {
        for (int i = 0; i < segments.Length; i++) {
            GraffitiRhythmSegment segment = segments[i];
            segment.length = Vector3.Distance(segment.start.anchoredPosition, segment.end.anchoredPosition);

            if (random) {
                //generate random side
                int notes = UnityEngine.Random.Range(1, randomDensity) * (int)segment.time;
                bool repress = false;
                segment.pattern.presses = new List<GraffitiRhythmPress>();

                for (int j = 1; j < notes; j++) {
                    float[] lines = new float[] {
                        UnityEngine.Random.Range(.1f, .9f),
                        UnityEngine.Random.Range(.1f, .9f)
                    };
                    segment.pattern.presses.Add(new GraffitiRhythmPress(Mathf.Min(lines), Mathf.Max(lines), repress));
                }
            }
            else {
                foreach (GraffitiRhythmPress press in segment.pattern.presses) {
                    // Authored presses are reordered so start never comes after end, which keeps
                    // the marker height from Make non-negative.
                    float[] lines = new float[] { press.start, press.end };
                    press.start = Mathf.Min(lines);
                    press.end = Mathf.Max(lines);
                }
            }
            segment.pattern.Make(pressTemplates, segment);
        }

        // The templates are hidden after cloning, so only the copies that Make activated stay
        // visible.
        foreach (RectTransform template in pressTemplates) {
            template.gameObject.SetActive(false);
        }
    }

    public void Update(bool onscreen) {
        if (onscreen)
            if (value < 3) {
                SegUpdate();
            }
    }

    public void SegUpdate() {
        //transform cursor
        GraffitiRhythmSegment curSeg = segments[current];
        // Clamping keeps the cursor inside the current segment: a value of 1.4 with current at 1
        // puts it 40% of the way up segment 1.
        segValue = Mathf.Clamp01(value - current);
        
        cursor.anchoredPosition = curSeg.start.anchoredPosition + Vector2.up * (segValue * curSeg.length);
    }

    public void ForceIncrement() {
        current++;
        Reparent();
    }

    public void Reparent() {
        GraffitiRhythmSegment curSeg = segments[current];
        // Parenting the cursor to the parent of the segment's start puts its anchoredPosition in
        // the same space as start's.
        cursor.SetParent(curSeg.start.parent);
    }

    public void GetSpot(WGraffitiSpot spot) {
        ClearSpot();

        currentSpot = spot;
        // The loop runs over the spot's segments, so a spot must not have more segments than the
        // bar. The list copy shares the press objects, so the values Make writes also land in the
        // spot's pattern.
        for (int i = 0; i < spot.pattern.segments.Length; i++) {
            GraffitiRhythmSegment segment = segments[i];
            GraffitiSpotSegment spotSegment = spot.pattern.segments[i];
            
            segment.time = spotSegment.time;
            segment.pattern.presses = new List<GraffitiRhythmPress>(spotSegment.pattern.presses);

            segment.pattern.Make(pressTemplates, segment);
        }

        value = spot.pattern.value;
        // A saved value of 2.3 resumes at segment 2, 30% of the way along.
        current = (int)Mathf.Floor(value);
        segValue = Mathf.Clamp01(value - current);

        Reparent();
    }

    public void ClearSpot() {
        value = 0;
        foreach (GraffitiRhythmSegment segment in segments) {
            foreach (GraffitiRhythmPress press in segment.pattern.presses) {
                // Every press must already have a visual from Make. current is not reset here;
                // GetSpot sets it again.
                UnityEngine.Object.Destroy(press.visual.gameObject);
            }
            segment.pattern.presses.Clear();
        }
        currentSpot = null;
    }
}
