/*
 * Builds a scaled-down minimap of a race track. Generate places a start marker and then one marker
 * per checkpoint trigger, using the finish prefab for the last, at the track's positions
 * multiplied by the minimap's scale. AutoOrientLines then sizes every marker and aims each
 * marker's line at the one that follows. The result is returned hidden for the menu to show.
 */
using System.Collections.Generic;
using UnityEngine;

public class WQuatadexMinimapTrack : MonoBehaviour
{
	public float pointScale;
	public WQuatadexMinimapPoint[] points;

	public static void AutoOrientLines(WQuatadexMinimapTrack track)
	{
		for (int i = 0; i < track.points.Length; i++)
		{
			track.points[i].transform.transform.localScale = Vector3.one * track.pointScale;

			if (track.points[i].line != null)
			{
				var line = track.points[i].line;
				// Aims from the line's own position at the next marker and sets its z scale to the
				// distance divided by pointScale, so a distance of 4 with pointScale 2 gives 2.
				Vector3 diff = track.points[i + 1].transform.position - line.position;
				line.forward = diff.normalized;
				line.localScale = new Vector3(1, 1, diff.magnitude / track.pointScale);
			}
		}
	}

	public static WQuatadexMinimapTrack Generate(Transform parent, Transform minimap, WQuatadexRaceTrack track, WQuatadexMinimapPoint start, WQuatadexMinimapPoint pointPrefab, WQuatadexMinimapPoint finish, float pointScale)
	{
		WQuatadexRaceTrack instance = Instantiate(track);
		var points = new List<WQuatadexMinimapPoint>();

		GameObject o = new GameObject(track.name);
		o.transform.parent = parent;
		o.transform.localEulerAngles = Vector3.zero;
		o.transform.localPosition = minimap.localPosition;
		o.transform.localScale = Vector3.one;
		var minimapTrack = o.AddComponent<WQuatadexMinimapTrack>();

		// points ends up one longer than the trigger list: index 0 is the start and index i is
		// trigger i - 1.
		points.Add(Instantiate(start, o.transform));

		for (int i = 0; i < track.triggers.Length; i++)
		{
			if (i + 1 == track.triggers.Length)
			{
				points.Add(Instantiate(finish, o.transform));
			}
			else
			{
				points.Add(Instantiate(pointPrefab, o.transform));
			}
		}

		// The start sits at the parent of the first start point; a world position of (200, 0,
		// -100) under a minimap scale of 0.01 becomes (2, 0, -1).
		points[0].transform.localPosition = Vector3.Scale(track.startPoints[0].transform.parent.position, minimap.localScale);
		for (int i = 1; i < points.Count; i++)
		{
			points[i].transform.localPosition = Vector3.Scale(track.triggers[i - 1].transform.position, minimap.localScale);
		}

		minimapTrack.points = points.ToArray();
		minimapTrack.pointScale = pointScale;
		AutoOrientLines(minimapTrack);

		Destroy(instance.gameObject);
		// Stays inactive until ChangeTrack in the menu shows it.
		minimapTrack.gameObject.SetActive(false);
		return minimapTrack;
	}
}
