/*
 * Builds the visuals for a segment's presses and stretches the last press to the segment's end;
 * ByValue orders GBarPressValue items by value, ascending.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class GraffitiRhythmPattern {
    public List<GraffitiRhythmPress> presses;

    public void Make(RectTransform[] templates, GraffitiRhythmSegment segment) {
        for (int i = 0; i < presses.Count; i++) {
            if (i == presses.Count - 1) {
                presses[i].end = 1f;
            }
            presses[i].Make(segment, templates);
        }
    }

    int ByValue(GBarPressValue v1, GBarPressValue v2) {
        return v1.value.CompareTo(v2.value);
    }
}
