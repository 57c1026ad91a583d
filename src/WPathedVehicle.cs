/*
 * Moves a vehicle along a chain of waypoint transforms, placing it each physics step on a cubic
 * Bézier curve between the previous and the next waypoint. Awake picks the first segment from
 * startAt. ChangeWaypoint sets up each segment and any stop timer. Drive either counts that stop
 * down or advances the curve parameter t, eases speed toward its target, then places and
 * optionally turns the vehicle before calling the vehicle's own Drive. When t reaches 1, the next
 * segment begins.
 */
using UnityEngine;

public class WPathedVehicle : MonoBehaviour {

	public WVehicle vehicle;
	public WVehiclePath path;
	public WPathedVehicleProperties properties;

	private int waypoint;
	/// <summary>
	/// Progress along the current segment, from 0 at prevPoint to 1 at nextPoint; ChangeWaypoint
	/// resets it to 0.
	/// </summary>
	private float t;
	/// <summary>
	/// Measured in segment fractions per second, not world units, because targetSpeed is
	/// properties.speed divided by the segment length.
	/// </summary>
	private float speed;
	private float targetSpeed;
	/// <summary>
	/// Seconds left to hold still; set from properties.stopAt when a segment begins, and counted
	/// down by Stop.
	/// </summary>
	private float stop;


	Transform prevPoint;
	Transform nextPoint;

	Vector3 pointDiff;
	Vector3 pointDiffNorm;
	/// <summary>
	/// Straight-line segment length; ChangeWaypoint keeps it above zero, so the division in
	/// FollowPath stays finite.
	/// </summary>
	float pointMag;

	void Awake()
	{
		waypoint = properties.startAt;
		ChangeWaypoint();
	}

	void FixedUpdate()
	{
		Drive();
	}



	void ChangeWaypoint()
	{
		// The current index becomes the segment start, and the index then moves on to give its
		// end; with a single waypoint both ends are the same transform.
		prevPoint = path.waypoints[waypoint];

		if (path.waypoints.Length > 1)
		{
			// On the last waypoint, teleport restarts at segment 0→1, so the vehicle jumps back;
			// otherwise the segment runs from the last waypoint to waypoint 0, closing a loop.
			// With 4 waypoints at index 3: teleport gives 0→1, else 3→0.
			if (waypoint + 1 == path.waypoints.Length)
			{
				if (properties.teleport)
				{
					prevPoint = path.waypoints[0];
					waypoint = 1;
				}
				else waypoint = 0;
				// Shifts the stored speed by up to speedVariation either way at each lap end, so
				// the changes build up over laps rather than varying around a fixed base.
				properties.speed += properties.speedVariation * Random.Range(-1f, 1f);
			}
			else waypoint++;
		}

		nextPoint = path.waypoints[waypoint];

		pointDiff = nextPoint.position - prevPoint.position;

		pointMag = pointDiff.magnitude;
		

		// Coincident waypoints give a zero vector here; pointMag is then set to 1 so FollowPath
		// does not divide by zero and t still reaches 1.
		if (pointMag > 0.0f)
		{
			pointDiffNorm = pointDiff / pointMag;
		}
		else
		{
			pointDiffNorm = pointDiff.normalized;
			pointMag = 1.0f;
		}

		t = 0;


		// Each entry pairs a waypoint index (x) with a hold time in seconds (y), matched against
		// the new end index; the vehicle waits at t = 0, which is the segment's start. A later
		// entry with the same index wins.
		foreach (Vector2Int stopEvent in properties.stopAt)
		{
			if (stopEvent.x == waypoint) stop = stopEvent.y;
		}
	}

	void Drive()
	{
		// During a stop, t does not advance, so the vehicle holds its place while speed eases to
		// zero; FollowPath then resumes from that eased speed.
		if (stop > 0) Stop();
		else FollowPath();

		// accel is the fraction of the gap closed per physics step: 0.1 closes 10% each step, and
		// 1 jumps straight to the target.
		speed = Mathf.Lerp(speed, targetSpeed, properties.accel);
		
		Vector3 line1 = prevPoint.position;
		// The inner control points lie a quarter of the segment length along each waypoint's
		// forward axis, so the curve leaves prevPoint along its forward and arrives at nextPoint
		// along its forward.
		Vector3 line2 = prevPoint.position + prevPoint.forward * pointMag * 0.25f;
		Vector3 line3 = nextPoint.position - nextPoint.forward * pointMag * 0.25f;
		Vector3 line4 = nextPoint.position;
		
		// De Casteljau evaluation: line5 and line6 are the second-level points and line7 is the
		// point on the curve; t = 0 gives line1 and t = 1 gives line4.
		Vector3 line5 = Vector3.Lerp(Vector3.Lerp(line1, line2, t), Vector3.Lerp(line2, line3, t), t);
		Vector3 line6 = Vector3.Lerp(Vector3.Lerp(line2, line3, t), Vector3.Lerp(line3, line4, t), t);
		Vector3 line7 = Vector3.Lerp(line5, line6, t);
		
		vehicle.transform.position = line7;

		if (properties.alignWithWaypoint)
		{
			Vector3 align1 = Vector3.Lerp(prevPoint.forward, nextPoint.forward, t);
			Vector3 align2 = Vector3.Lerp(prevPoint.up, nextPoint.up, t);
			// alignmentDelta eases the current axes toward the blended waypoint axes each step
			// instead of snapping to them.
			Vector3 align3 = Vector3.Lerp(vehicle.transform.forward, align1, properties.alignmentDelta);
			Vector3 align4 = Vector3.Lerp(vehicle.transform.up, align2, properties.alignmentDelta);
			vehicle.transform.rotation = Quaternion.LookRotation(align3, align4);
		}
		
		vehicle.Drive();
	}

	void Stop()
	{
		targetSpeed = 0;

		stop -= Time.fixedDeltaTime;
		stop = Mathf.Clamp(stop, 0, stop);
	}

	void FollowPath()
	{
		targetSpeed = properties.speed / pointMag;
		// Example: speed 10 on a 50-unit segment gives a target of 0.2 per second, about 5 seconds
		// per segment. The curve is longer than the straight line, so the real speed is only close
		// to properties.speed.
		t += Time.fixedDeltaTime * speed;

		// Any overshoot past 1 is dropped, because ChangeWaypoint sets t back to 0.
		if (t >= 1)
		{
			ChangeWaypoint();
		}
	}
}

[System.Serializable]
public class WPathedVehicleProperties
{
	public float speed;
	public float speedVariation;
	public bool teleport;
	public int startAt;
	public Vector2Int[] stopAt;
	public float accel = 0.1f;
	public bool alignWithWaypoint = true;
	public float alignmentDelta = 0.1f;
}
