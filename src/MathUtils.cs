using System.Collections.Generic;
using UnityEngine;

public static class MathUtils
{
	// Maps value from [fromMin, fromMax] to [toMin, toMax], extrapolating outside the range.
	public static float Map(float value, float fromMin, float fromMax, float toMin, float toMax)
	{
		return toMin + (value - fromMin) / (fromMax - fromMin) * (toMax - toMin);
	}

	public static float MapClamped(float value, float fromMin, float fromMax, float toMin, float toMax)
	{
		return toMin + MapClampedTo01(value, fromMin, fromMax) * (toMax - toMin);
	}

	public static float MapClampedTo01(float value, float fromMin, float fromMax)
	{
		if (fromMin == fromMax)
			return value < fromMin ? 0f : 1f;
		return Mathf.Clamp01((value - fromMin) / (fromMax - fromMin));
	}

	// The surface normal on the left of a direction: a ground running rightwards has its normal pointing up.
	public static Vector2 MakeNormalFromDirection(Vector2 direction)
	{
		return new Vector2(-direction.y, direction.x);
	}

	public static Vector2 MakeNormalFromDirection(Vector2 from, Vector2 to)
	{
		return MakeNormalFromDirection((to - from).normalized);
	}

	public static Vector2 MakeDirectionFromNormal(Vector2 normal)
	{
		return new Vector2(normal.y, -normal.x);
	}

	// Where the ray crosses the plane at the given z.
	public static Vector3 ProjectToZPlane(this Ray ray, float z)
	{
		Vector3 origin = ray.origin;
		Vector3 direction = ray.direction;
		return origin + direction * ((z - origin.z) / direction.z);
	}

	// Blends the four values by the direction's angle: right at +x, up at +y, left at -x, down at -y.
	public static float DirectionDependentValue(Vector3 direction, float up, float right, float down, float left)
	{
		Vector2 d = new Vector2(direction.x, direction.y).normalized;
		return d.x * d.x * (d.x >= 0f ? right : left) + d.y * d.y * (d.y >= 0f ? up : down);
	}

	public static Vector3 EvaluateCubicBezierCurve(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
	{
		float u = 1f - t;
		return p0 * (u * u * u) + p1 * (3f * u * u * t) + p2 * (3f * u * t * t) + p3 * (t * t * t);
	}

	// The Catmull-Rom curve between points[index] and points[index + 1], at t in [0, 1]; the end points are repeated.
	public static Vector2 EvaluateCatmullRomSplineAtIndex(List<Vector2> points, int index, float t)
	{
		int last = points.Count - 1;
		Vector2 p0 = points[Mathf.Clamp(index - 1, 0, last)];
		Vector2 p1 = points[Mathf.Clamp(index, 0, last)];
		Vector2 p2 = points[Mathf.Clamp(index + 1, 0, last)];
		Vector2 p3 = points[Mathf.Clamp(index + 2, 0, last)];
		float t2 = t * t;
		float t3 = t2 * t;
		return (p1 * 2f + (p2 - p0) * t + (p0 * 2f - p1 * 5f + p2 * 4f - p3) * t2 + (p1 * 3f - p0 - p2 * 3f + p3) * t3) * 0.5f;
	}

	// The height of the Catmull-Rom curve through points (sorted by x) at x; flat beyond the end points.
	public static void EvaluateCatmullRomSplineAtX(List<Vector2> points, float x, out float y)
	{
		if (points.Count == 0)
		{
			y = 0f;
			return;
		}
		int last = points.Count - 1;
		if (x <= points[0].x || last == 0)
		{
			y = points[0].y;
			return;
		}
		if (x >= points[last].x)
		{
			y = points[last].y;
			return;
		}
		int index = 0;
		while (points[index + 1].x < x)
			index++;
		// x along the curve is monotonic between the two points: bisect on t.
		float low = 0f;
		float high = 1f;
		Vector2 point = points[index];
		for (int i = 0; i < 24; i++)
		{
			float t = (low + high) * 0.5f;
			point = EvaluateCatmullRomSplineAtIndex(points, index, t);
			if (point.x < x)
				low = t;
			else
				high = t;
		}
		y = point.y;
	}
}
