/*
 * Every shape is drawn as segments through Debug.DrawLine with no duration, so it lasts one frame
 * and must be redrawn each frame to stay visible; shapes built on a Rect carry their depth in the
 * offset, since a Rect has no z.
 */
using System;
using UnityEngine;

// Debug drawing in the xy plane (through Debug.DrawLine) and a hard stop for impossible states.
public static class DebugUtils
{
	public static void AbortExecution(string message)
	{
		// Logging before throwing keeps the message in the log even when a caller catches the
		// exception.
		Debug.LogError(message);
		throw new InvalidOperationException(message);
	}

	public static void DrawLine(Vector3 from, Vector3 to, Color color)
	{
		Debug.DrawLine(from, to, color);
	}

	public static void DrawRay(Vector3 start, Vector3 direction, Color color)
	{
		// The direction is not normalised: its length is the ray's length.
		Debug.DrawLine(start, start + direction, color);
	}

	public static void DrawCross(Vector3 center, Color color, float size)
	{
		// Two diagonals of a square of side size; a size of 2 draws from (-1,-1) to (1,1) around
		// the centre.
		float half = size * 0.5f;
		Debug.DrawLine(center + new Vector3(-half, -half, 0f), center + new Vector3(half, half, 0f), color);
		Debug.DrawLine(center + new Vector3(-half, half, 0f), center + new Vector3(half, -half, 0f), color);
	}

	public static void Box(Vector3 center, Color color, float size)
	{
		float half = size * 0.5f;
		DrawRect(new Rect(center.x - half, center.y - half, size, size), new Vector3(0f, 0f, center.z), color);
	}

	public static void InvertedTriangle(Vector3 center, Color color, float size)
	{
		float half = size * 0.5f;
		// The flat edge is on top at y + half and the apex points down at y - half.
		Vector3 left = center + new Vector3(-half, half, 0f);
		Vector3 right = center + new Vector3(half, half, 0f);
		Vector3 bottom = center + new Vector3(0f, -half, 0f);
		Debug.DrawLine(left, right, color);
		Debug.DrawLine(right, bottom, color);
		Debug.DrawLine(bottom, left, color);
	}

	// A vertical line of the given height centred on the point.
	public static void VerticalMarker(Vector2 point, Color color, float size)
	{
		// Drawn at z = 0, as a Vector2 point carries no depth.
		Debug.DrawLine(new Vector3(point.x, point.y - size * 0.5f, 0f), new Vector3(point.x, point.y + size * 0.5f, 0f), color);
	}

	public static void DrawRect(Rect rect, Vector3 offset, Color color)
	{
		Vector3 a = offset + new Vector3(rect.xMin, rect.yMin, 0f);
		Vector3 b = offset + new Vector3(rect.xMax, rect.yMin, 0f);
		Vector3 c = offset + new Vector3(rect.xMax, rect.yMax, 0f);
		Vector3 d = offset + new Vector3(rect.xMin, rect.yMax, 0f);
		Debug.DrawLine(a, b, color);
		Debug.DrawLine(b, c, color);
		Debug.DrawLine(c, d, color);
		Debug.DrawLine(d, a, color);
	}

	// The bounds' outline in the xy plane.
	public static void DrawBounds(Bounds bounds, Color color)
	{
		Vector3 min = bounds.min;
		Vector3 size = bounds.size;
		// Only the x and y extents are drawn, at the centre's depth.
		DrawRect(new Rect(min.x, min.y, size.x, size.y), new Vector3(0f, 0f, bounds.center.z), color);
	}
}
