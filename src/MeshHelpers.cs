/*
 * Turns 2D terrain outlines of SurfaceVertex points into mesh data and then into Unity objects, in
 * two steps. ShapeMeshDataFromPoints fills a MeshData.Shape without touching GameObjects. Its wall
 * is a polygon closed down (ground) or up (ceiling) to reference heights or taken as a closed
 * island loop, triangulated by ear clipping and given a shadow strip. Its surface is a textured
 * band of quads along the outline, with an optional fog band for ground. ShapeFromPoints later
 * builds the GameObjects, and the coroutine AssignThickCollisionMesh adds box colliders along the
 * wall's collision vertices. Texture phase is carried between consecutive shapes through the
 * cumulativeLength values passed by ref.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Generation;
using nmd;
using ReferenceManagerExtensions.Runtime;
using UnityEngine;
using Random = UnityEngine.Random;

/// <summary>
/// Holds only static members; the static toggles and thresholds below are shared by every caller.
/// </summary>
public class MeshHelpers
{
	/// <summary>
	/// Ground and Ceiling are open polylines closed by extra wall points, while Island is a closed
	/// loop that is tesselated first and needs at least three points.
	/// </summary>
	public enum ShapeType
	{
		Ground,
		Ceiling,
		Island
	}

    /// <summary>
    /// ExtrudeStart is the z given to collision vertices, and half of it is the box collider's
    /// local y centre, so with WallThickness 2 each box spans local y from -2 to 0 below its
    /// segment.
    /// </summary>
    private const float ExtrudeStart = -2.0f;
    private const float ExtrudeDepth = 4.0f;
	/// <summary>
	/// Collider thickness, and the most a collision segment is lengthened at a left turn (2 × the
	/// turn's sine).
	/// </summary>
	private const float WallThickness = 2.0f;
	/// <summary>
	/// Height in world units of the shadow strip added below the ground wall or above the ceiling
	/// wall.
	/// </summary>
	private const int ShadowSize = 80;
	
	/// <summary>
	/// When off, surface u coordinates are not scaled by edge length and uvs2.y is 1.
	/// </summary>
	public static bool enableTrapezoidCorrection = true;
	public static bool enableSurfaceFog = true;

	/// <summary>
	/// Both thresholds are in degrees: 6 is the smallest direction change OptimizeShape keeps, 45
	/// the largest corner EmitPoint leaves unrounded.
	/// </summary>
	public static float OptimizationAngleThreshold = 6;
	public static float TesselationAngleThreshold = 45;
	/// <summary>
	/// Evaluated once at class initialisation from the starting threshold, so OptimizeShape uses
	/// this cached cosine rather than the field's current value.
	/// </summary>
	private static readonly float OptimizationAngleThresholdCos = Mathf.Cos(OptimizationAngleThreshold * Mathf.Deg2Rad);

	/// <summary>
	/// Returns the foot of the perpendicular from toProject onto the line through line1 and line2,
	/// using slope-intercept form with the slope in double precision.
	/// </summary>
	static Vector2 ProjectPointToLine(Vector2 line1, Vector2 line2, Vector2 toProject)
	{
		// Example: line (0,0)-(2,2) gives m = 1, b = 0; projecting (2,0) gives x = (0 + 2 - 0) / 2
		// = 1 and y = (0 + 2 + 0) / 2 = 1, so (1,1).
		var m = (double)(line2.y - line1.y) / (line2.x - line1.x);
		var b = line1.y - (m * line1.x);

        var x = (float)((m * toProject.y + toProject.x - m * b) / (m * m + 1));
        var y = (float)((m * m * toProject.y + m * toProject.x + b) / (m * m + 1));

        return new Vector2(x, y);
	}

	/// <summary>
	/// Rounds corners recursively: a corner turning more than TesselationAngleThreshold is replaced
	/// by three points on a smoothed curve, each tested again, and the original corner point is not
	/// emitted.
	/// </summary>
	private static void EmitPoint(Vector2 prev, Vector2 point, Vector2 next, List<Vector2> result)
	{
		var vecToCurr = point - prev;
		var vecToNext = next - point;
		var angle = Vector2.Angle(vecToCurr, vecToNext);
		// Example: prev (-2,0), point (0,0), next (0,2) turns 90°, giving midPrev (-1,0), midNext
		// (0,1) and midMidd (-0.25,0.25); (-1,0) is then kept at 18.4°, while the corner at
		// midMidd turns 53° and is split again.
		if (angle > TesselationAngleThreshold)
		{
			var midPrev = (point + prev) / 2;
			var midNext = (point + next) / 2;
			// Halfway between the corner and the midpoint of the two edge midpoints, so the new
			// point sits inside the corner.
			var midMidd = (point + (midPrev + midNext) / 2) / 2;
			EmitPoint(prev, midPrev, midMidd, result);
			EmitPoint(midPrev, midMidd, midNext, result);
			EmitPoint(midMidd, midNext, next, result);
		}
		else
		{
			result.Add(point);
		}
	}

	/// <summary>
	/// Closed-loop rounding for islands: every vertex goes through EmitPoint, then normals are
	/// recomputed from the new neighbours, so the input normals are discarded. The input needs at
	/// least two vertices, since shape[1] is read on the first pass.
	/// </summary>
	private static List<SurfaceVertex> TesselateShape(IList<SurfaceVertex> shape)
	{
		// nextI runs one ahead of currI and wraps, so the last vertex pairs with the first.
		var        nextI   = 1;
		var        points  = new List<Vector2>();
		for (var currI = 0; currI < shape.Count; currI++)
		{
			// The previous point is the last one already emitted, so each corner is measured
			// against the rounded geometry; only the first vertex uses the raw last vertex.
			var prevPoint = points.Count > 0 ? points[points.Count - 1] : shape[shape.Count - 1].point;
			EmitPoint(prevPoint, shape[currI].point, shape[nextI].point, points);
			nextI = (nextI + 1) % shape.Count;
		}

		// Drops a final point equal to the first so the loop is not closed twice.
		if (points[points.Count - 1] == points[0])
			points.RemoveAt(points.Count - 1);

		// Second pass builds one SurfaceVertex per point, with the normal taken from the wrapped
		// previous and next points.
		var result = new List<SurfaceVertex>();
		for (var currI = 0; currI < points.Count; currI++)
		{
			var prevI = currI == 0 ? points.Count - 1 : currI - 1;
			var nextJ     = currI < points.Count - 1 ? currI + 1 : 0;
			// prevI and nextJ wrap at both ends, so the first and last points use each other as
			// neighbours.
			var normal  = VectorHelpers.VertexNormal2Way(points[prevI], points[nextJ]);
			result.Add(new SurfaceVertex(points[currI], normal));
		}

		return result;
	}
	
	/// <summary>
	/// Simplifies a closed outline. It drops a vertex within sqrt(0.1) ≈ 0.32 of the last kept
	/// vertex, or one whose direction changes by less than the optimisation angle (dot ≥ cos 6° ≈
	/// 0.9945). Example: on (0,0),(1,0),(2,0) the middle point has dot 1 and is removed.
	/// </summary>
	public static List<SurfaceVertex> OptimizeShape(IList<SurfaceVertex> shape)
	{
		// prevI starts at the last vertex and moves only onto kept vertices, so distance and
		// incoming direction are measured from the last kept point; nextI is always the raw
		// successor.
		var prevI = shape.Count - 1;
		var nextI                                           = 1;
		var result                                        = new List<SurfaceVertex>(shape.Count);
		for (var currI = 0; currI < shape.Count; currI++)
		{
			// sqrMagnitude 0.1 means a distance of about 0.316 units.
			if ((shape[currI].point - shape[prevI].point).sqrMagnitude > 0.1f)
			{
				var currToPrev = (shape[currI].point - shape[prevI].point).normalized;
				var nextToCurr = (shape[nextI].point - shape[currI].point).normalized;

				var dot = Vector2.Dot(currToPrev, nextToCurr);

                // A dot below the cosine means the turn is larger than the threshold, so the
                // vertex is a real corner and is kept.
                if (dot < OptimizationAngleThresholdCos)
                {
                    result.Add(shape[currI]);
                    prevI = currI;
                }
            }
			nextI++;
			if (nextI >= shape.Count)
				nextI = 0;
		}
		return result;
	}

	/// <summary>
	/// Works only on data, so it can run off the main thread. The wall is built before the surface,
	/// and the surface advances cumulativeLength for the next shape. Fog uses its own
	/// cumulativeFogLength so its texture phase runs separately.
	/// </summary>
	public static MeshData.Shape ShapeMeshDataFromPoints(Vector3 meshOrigo, IList<SurfaceVertex> verticesOrig, IList<SurfaceVertex> verticesPrev, IList<SurfaceVertex> verticesNext, 
														ShapeType type, GroundRenderingParameters renderingParameters, 
														Bounds shapeBounds, Bounds nextShapeBounds, ref float cumulativeLength, ref float cumulativeFogLength)
	{
		var result = new MeshData.Shape();

		// Island outlines are rounded before the size check, so the count tested is the tesselated
		// one.
		var vertices = verticesOrig;
		if (type == ShapeType.Island)
		{
			vertices = TesselateShape(vertices);
		}
		// Open shapes need two points to span one segment; islands need three to enclose an area.
		int minRequiredVertices = (type == ShapeType.Island) ? 3 : 2;

		// Only logs: generation carries on with too few points.
		if (vertices.Count < minRequiredVertices)
		{
			Debug.LogError($"MeshHelper.ShapeFromPoints : More data needed for Mesh generation. Expected {minRequiredVertices}, got {vertices.Count}. Type {type}");
		}
		
        result.wall = BuildWallMesh(vertices, type, renderingParameters, meshOrigo, shapeBounds, nextShapeBounds);
		result.surface = ProduceSurfaceMesh(vertices, type, renderingParameters, meshOrigo, ref cumulativeLength);

		// Fog is built only for ground, so the island and ceiling flags passed below are always
		// false here.
		if (type == ShapeType.Ground && enableSurfaceFog && renderingParameters.surfaceFogHeight > 0f)
		{
			result.surfaceFog = GenerateSurface(meshOrigo, vertices, renderingParameters.surfaceTextureScale, renderingParameters.surfaceTextureLimit, renderingParameters.surfaceFogHeight,
									renderingParameters.surfaceFogAboveGround, type == ShapeType.Island, type == ShapeType.Ceiling, true, ref cumulativeFogLength);
		}
		
		return result;
	}

	// the generated mesh should be consumable by any thread, but game objects still need to be created on the main thread
	public static GameObject ShapeFromPoints(GameObject rootObject, string fullName, MeshData.Shape shapeMeshData, GroundRenderingParameters renderingParameters, 
											out GameObject outWallObject)
	{
		// A null shape yields no objects and a null wall, so callers must check both.
		if (shapeMeshData == null)
		{
			outWallObject = null;
			return null;
		}
		// Every child is placed at the wall's origin, the point the mesh vertices were made
		// relative to.
		Vector3 meshOrigo = shapeMeshData.wall.origo;

        GameObject o = new GameObject(fullName);
		o.transform.position = meshOrigo;
		// Setting parent after position keeps the world position in Unity, so the object stays at
		// meshOrigo.
		o.transform.parent = rootObject ? rootObject.transform : null;

		// Platform ground (surface)
		if (shapeMeshData.surface != null)
		{
			ProduceSurface(fullName, o, renderingParameters, shapeMeshData.surface);
		}

		// Platform ground (surface fog)
		if (shapeMeshData.surfaceFog != null)
		{
			ProduceSurfaceFog(fullName, o, renderingParameters, shapeMeshData.surfaceFog);
		}

		// Platform ground (wall)
		GameObject wallSection = new GameObject("Wall");
		wallSection.transform.position = meshOrigo;
		wallSection.transform.parent = o.transform;
		wallSection.layer = LayerMask.NameToLayer("Ground");
		// false gives sorting order 0, so the wall draws under the surface at order 1 in the same
		// sorting layer.
		PrepareComponents(wallSection, false);
		// Returned so the caller can later pass it to AssignThickCollisionMesh, which parents
		// colliders to it and copies its layer.
		outWallObject = wallSection;

        Mesh wallMesh = new Mesh();
        wallMesh.name = fullName + "_wallMesh";
        // These vertices already had meshOrigo subtracted in BuildWallMesh, so they line up with
        // the object placed at meshOrigo.
        wallMesh.vertices = shapeMeshData.wall.vertices;
        wallMesh.uv = shapeMeshData.wall.uvs;

        // LEVEL SHARE REQUIRES WORLD SPACE UVS (for left and right), AND NORMALS (which are given the actual wall mesh intended angle)
        if (LevelInstance.LevelCurrentlyExportingMesh != null)
        {
            // During export, the uvs from the mesh data are replaced by each vertex's own x and y
            // taken from the mesh's vertex array.
            wallMesh.uv = wallMesh.vertices.Select(pos => new Vector2(pos.x, pos.y)).ToArray();

            // Normals carry the world-space x/y with z set to 1f
            wallMesh.normals = wallMesh.vertices.Select(pos => new Vector3(pos.x, pos.y, 1.0f)).ToArray();
        }

        // Triangles are assigned after vertices because Unity rejects indices that point past the
        // current vertex array.
        wallMesh.triangles = shapeMeshData.wall.triangles;
        wallMesh.colors32 = shapeMeshData.wall.colors;
        Finalize(wallSection, wallMesh, renderingParameters.wallMaterialInstance);

        return o;
	}

	/// <summary>
	/// Coroutine that adds one BoxCollider per wall segment as children of wallObject. Open shapes
	/// get len - 1 boxes, islands len including the closing edge, and it yields after every second
	/// box, so creation spreads over frames.
	/// </summary>
	public static IEnumerator AssignThickCollisionMesh(string fullName, MeshData.Mesh wallMesh, GameObject wallObject, bool isIsland)
	{
		var wallVertices = wallMesh.collisionVertices;
		int len = wallVertices.Count();
		// Without the closing edge, an open outline of 5 points gives 4 boxes, and an island of 5
		// points gives 5.
		var to = len - (isIsland ? 0 : 1);
		for (int i = 0; i < to; ++i)
		{
			Vector3 prev = wallVertices[i > 0 ? i - 1 : len - 1];
			Vector3 curr = wallVertices[i];
			Vector3 next = wallVertices[(i < len - 1) ? i + 1 : 0];
			// after wraps too: for i = len - 2 it is index 0, for i = len - 1 index 1.
			Vector3 after = wallVertices[(i < len - 2) ? i + 2 : i - len + 2];

			// The first and last segments of an open shape are never adjusted, so its ends stay
			// exact; island segments are all adjusted.
			if((i > 0 && i < to - 1) || isIsland)
			{
				Vector3 tangent = (next - curr).normalized;
				// The z of the cross product of two unit vectors is the sine of the signed turn,
				// positive for a counterclockwise (left) turn.
				var turn1 = Vector3.Cross((curr - prev).normalized, tangent).z;
				if (turn1 > 0)
				{
					// At a left turn the segment start is pulled back along its own direction by
					// up to 2 units, so neighbouring boxes overlap at the corner; at a 90° left
					// turn turn1 = 1 and curr moves back by 2.
					curr -= tangent * 2 * turn1;
				}

				// Same test at the far end, lengthening the segment forward when the next edge
				// turns left.
				var turn2 = Vector3.Cross(tangent, (after - next).normalized).z;
				if (turn2 > 0)
				{
					next += tangent * 2 * turn2;
				}
			}

			GameObject collisionSection = new GameObject($"{fullName}_collision{i}");
			collisionSection.layer = wallObject.layer;

			Transform t = collisionSection.transform;
			t.parent = wallObject.transform;

			t.localPosition = (curr + next) * 0.5f;
			// Vector3.Angle is unsigned (0–180), so the sign of the y change sets the direction;
			// segment (0,0)->(1,-1) gives 45° × -1 = -45° about z.
			t.localEulerAngles = Vector3.forward * Vector3.Angle(Vector3.right, next - curr) * Mathf.Sign(next.y - curr.y);

			BoxCollider collider = collisionSection.AddComponent<BoxCollider>();
			// The length covers the (possibly lengthened) segment, the height is WallThickness,
			// and the depth is ExtrudeDepth.
			collider.size = new Vector3(Vector3.Distance(curr, next), WallThickness, ExtrudeDepth);
			collider.center = new Vector3(0, ExtrudeStart * 0.5f, ExtrudeDepth * 0.5f);
			// True for odd i, so the coroutine pauses after boxes 2, 4, 6 and so on.
			if((i + 1) % 2 == 0)
				yield return null;
		}
	}

	/// <summary>
	/// Builds the wall polygon for one shape. Ground and ceiling outlines are closed to reference
	/// heights derived from this and the next shape's bounds, offset by the shadow distance;
	/// islands use their own outline. The polygon is triangulated and the shadow strip appended.
	/// </summary>
	static MeshData.Mesh BuildWallMesh(IList<SurfaceVertex> surfaceVertices, ShapeType type, GroundRenderingParameters renderingParameters,
										Vector3 meshOrigo, Bounds shapeBounds, Bounds nextShapeBounds)
	{
		var upperVertices = new List<Vector3>();
		var collisionVertices = new List<Vector3>();
		var vertexColors = new List<Color32>();

		float referencePoint = 0;

		// Generate inner part and main body of Ground Wall
		// Useful variables for calculation
		float lastReferencePoint = 0;

		// For ground the shadow distance lowers the closing points, and for ceiling it raises them
		// four times as far.
		float sw = renderingParameters.wallShadowDistance;

		const float ceilingShadowScale = 4.0f;
		// Position and shape of shadow lowered depending of relation between next shape and current shape
		if (type == ShapeType.Ground)
		{
			// Left edge closes at this shape's lowest y, right edge at the next shape's lowest y,
			// so the wall bottom slopes towards its neighbour.
			lastReferencePoint = shapeBounds.min.y - sw;
			referencePoint = nextShapeBounds.min.y - sw;
		}
		else if(type == ShapeType.Ceiling)
		{
			lastReferencePoint = shapeBounds.max.y + sw * ceilingShadowScale;
			// A next-shape Bounds with zero extents (a default Bounds) makes the right edge reuse
			// this shape's own reference.
			referencePoint = nextShapeBounds.extents != Vector3.zero ? nextShapeBounds.max.y + sw * ceilingShadowScale : lastReferencePoint;
			// Keeps the right closing point at least 0.01 above the last surface point, so the
			// closing edge on that side goes upward.
			referencePoint = Mathf.Max(referencePoint, surfaceVertices[surfaceVertices.Count - 1].point.y + 0.01f);
		}

		// Capacity for outline points plus the few closing points.
		var wallTriangles2D = new List<Vector2>((surfaceVertices.Count + 2) * 2);

		if (type == ShapeType.Island)
		{
			// Islands leave referencePoint at 0 and produce no vertex colours.
			PrepareIsland(surfaceVertices, renderingParameters, upperVertices, meshOrigo, wallTriangles2D, collisionVertices);
		}
		else if(type == ShapeType.Ground || type == ShapeType.Ceiling)
		{
			PrepareGround(surfaceVertices, type, renderingParameters, referencePoint, lastReferencePoint, upperVertices, meshOrigo, wallTriangles2D, collisionVertices, vertexColors);
		}

        // GENERATE TRIANGLES
        List<int> wallTriangles = null;

		// Triangle indices refer to wallTriangles2D order, which matches upperVertices because
		// both lists are filled in the same loop.
		Triangulator_FastEarClip triangulator = new Triangulator_FastEarClip(wallTriangles2D);
		wallTriangles = triangulator.Triangulate();

		// Shadow vertices are appended after the triangulated ones, so existing indices stay
		// valid.
		AddShadowGeometry(type, upperVertices, vertexColors, wallTriangles, renderingParameters.wallShadowColor);

        return new MeshData.Mesh()
        {
            origo = meshOrigo,
            vertices = upperVertices.ToArray(),
            colors = vertexColors.ToArray(),
            collisionVertices = collisionVertices.ToArray(),
            triangles = wallTriangles.ToArray(),
			referencePoint = referencePoint
		};
	}

	/// <summary>
	/// Adds a strip of ShadowSize height along the wall's closing edge: down for ground, up for
	/// ceiling, nothing for islands. Each closing point gets an unshaded vertex and a shaded one
	/// offset by 80. Quads run between neighbouring pairs: one quad for a 2-point outline, two for
	/// 3 or more.
	/// </summary>
	static void AddShadowGeometry(ShapeType type, List<Vector3> upperVertices, List<Color32> vertexColors, List<int> wallTriangles, Color32 shadowColor)
	{
		// Shadow geometry
		int firstExtrudedVertex = upperVertices.Count;

		int last = upperVertices.Count;
		// The last three wall vertices are the closing points from PrepareGround. For ground they
		// are left (last - 1), middle or right (last - 2), and right (last - 3); for ceiling the
		// order is mirrored.
		var prevPrev = (Vector2)upperVertices[last - 1];
		var prev = (Vector2)upperVertices[last - 2];
		var curr = (Vector2)upperVertices[last - 3];
		// Wall vertex count is outline plus 2 or 3 closing points, so 6 or more only when the
		// outline has at least 3 points and a middle closing point exists.
		bool notTriangle = firstExtrudedVertex >= 6;
		if (type == ShapeType.Ground)
		{
			// Ground
			upperVertices.Add(new Vector3(prevPrev.x, prevPrev.y, 0));
			upperVertices.Add(new Vector3(prevPrev.x, prevPrev.y - ShadowSize, 0));
			upperVertices.Add(new Vector3(prev.x, prev.y, 0));
			upperVertices.Add(new Vector3(prev.x, prev.y - ShadowSize, 0));
			if (notTriangle)
			{
				upperVertices.Add(new Vector3(curr.x, curr.y, 0));
				upperVertices.Add(new Vector3(curr.x, curr.y - ShadowSize, 0));
			}
		}
		else if (type == ShapeType.Ceiling)
		{
			// Ceiling
			upperVertices.Add(new Vector3(prevPrev.x, prevPrev.y, 0));
			upperVertices.Add(new Vector3(prevPrev.x, prevPrev.y + ShadowSize, 0));
			upperVertices.Add(new Vector3(prev.x, prev.y, 0));
			upperVertices.Add(new Vector3(prev.x, prev.y + ShadowSize, 0));
			if (notTriangle)
			{
				upperVertices.Add(new Vector3(curr.x, curr.y, 0));
				upperVertices.Add(new Vector3(curr.x, curr.y + ShadowSize, 0));
			}
		}
		else
		{
			return;
		}

		// Colours are added only when the wall has colours, keeping colours either empty or the
		// same length as the vertices.
		if (vertexColors.Count > 0)
		{
			vertexColors.Add(new Color32(255, 255, 255, 255));
			vertexColors.Add(shadowColor);
			vertexColors.Add(new Color32(255, 255, 255, 255));
			vertexColors.Add(shadowColor);
			if (notTriangle)
			{
				vertexColors.Add(new Color32(255, 255, 255, 255));
				vertexColors.Add(shadowColor);
			}
		}

		// Pair k is (top, shaded) at offsets 2k and 2k+1; each quad is split into triangles 0-3-1
		// and 2-3-0.
		wallTriangles.Add(firstExtrudedVertex + 0);
		wallTriangles.Add(firstExtrudedVertex + 3);
		wallTriangles.Add(firstExtrudedVertex + 1);
		wallTriangles.Add(firstExtrudedVertex + 2);
		wallTriangles.Add(firstExtrudedVertex + 3);
		wallTriangles.Add(firstExtrudedVertex + 0);
		// The second quad joins pair 1 to pair 2 with the same pattern shifted by two.
		if (notTriangle)
		{
			wallTriangles.Add(firstExtrudedVertex + 2);
			wallTriangles.Add(firstExtrudedVertex + 5);
			wallTriangles.Add(firstExtrudedVertex + 3);
			wallTriangles.Add(firstExtrudedVertex + 4);
			wallTriangles.Add(firstExtrudedVertex + 5);
			wallTriangles.Add(firstExtrudedVertex + 2);
		}
	}

	/// <summary>
	/// Builds the closed wall outline for ground or ceiling. It takes the surface points (reversed
	/// for ceiling), then adds a closing point under the right end, an optional lowered middle
	/// point, and a point under the left end, or the mirrored order for ceiling. It writes
	/// origin-relative 3D vertices, raw 2D points for triangulation, collision points and white
	/// colours.
	/// </summary>
	private static void PrepareGround(IList<SurfaceVertex> surfaceVertices, ShapeType type, GroundRenderingParameters renderingParameters, float referencePoint,
										float lastReferencePoint, List<Vector3> wallVertList, Vector3 meshOrigo, List<Vector2> wallTriangles2D, 
										List<Vector3> vertCollisionList, List<Color32> wallColorList)
	{
		var shape = new List<SurfaceVertex>(surfaceVertices.Count + 3);

		// Reversing the ceiling outline lets the closing points be appended left-to-right and
		// keeps the winding consistent with ground.
		if (type == ShapeType.Ceiling)
		{
			for (int i = surfaceVertices.Count - 1; i >=0; --i)
			{
				shape.Add(surfaceVertices[i]);
			}
		}
		else
		{
			for (int i = 0; i < surfaceVertices.Count; ++i)
			{
				shape.Add(surfaceVertices[i]);
			}
		}

		// Useful variables for calculation
		Vector2 rightSide = surfaceVertices[surfaceVertices.Count - 1].point;
		Vector2 leftSide = surfaceVertices[0].point;
		Vector2 middlePoint = surfaceVertices[surfaceVertices.Count / 2].point;
		
		// A lastReferencePoint of exactly 0 (the island default) makes both sides close at
		// referencePoint.
		float aboveY = (lastReferencePoint == 0f ? referencePoint : lastReferencePoint);
		float belowY = referencePoint;

		// Average vertical drop from the two surface ends to their reference heights; e.g. left
		// (0,5), right (10,3), aboveY -2, belowY -4 give ((-7) + (-7)) / 2 = -7.
		float inc = ((aboveY - leftSide.y) + (belowY - rightSide.y)) * 0.5f;
		// Vertical offset from the middle surface point to the height MathUtils.Map returns for
		// middlePoint.x over the left-to-right x range and the two reference heights.
		float dec = (MathUtils.Map(middlePoint.x, leftSide.x, rightSide.x, aboveY, belowY) - middlePoint.y);

		// The middle closing point exists only with 3 or more surface points, which
		// AddShadowGeometry relies on through its vertex count.
		var triangularShape = surfaceVertices.Count >= 3;

		if (type == ShapeType.Ground)
		{
			shape.Add(new SurfaceVertex(new Vector2(rightSide.x, belowY), Vector2.zero));
			if (triangularShape)
				shape.Add(new SurfaceVertex(middlePoint + Vector2.up * Mathf.Min(inc, dec), Vector2.zero));
			shape.Add(new SurfaceVertex(new Vector2(leftSide.x, aboveY), Vector2.zero));
		}
		else if (type == ShapeType.Ceiling)
		{
			shape.Add(new SurfaceVertex(new Vector2(leftSide.x, aboveY), Vector2.zero));
			if (triangularShape)
				shape.Add(new SurfaceVertex(middlePoint + Vector2.up * Mathf.Max(inc, dec), Vector2.zero));
			shape.Add(new SurfaceVertex(new Vector2(rightSide.x, belowY), Vector2.zero));
		}
		
		for (var i = 0; i < shape.Count; ++i)
		{
            wallVertList.Add(new Vector3(shape[i].point.x, shape[i].point.y, 0) - meshOrigo);
            wallTriangles2D.Add(shape[i].point);
		}
		
		// Only the first surfaceVertices.Count entries, the surface points, become collision
		// points; the closing points are not used. For ceiling they come in reversed order.
		for (var i = 0; i < surfaceVertices.Count; ++i)
		{
			vertCollisionList.Add(new Vector3(shape[i].point.x, shape[i].point.y, ExtrudeStart) - meshOrigo);
		}

		// One white colour per wall vertex, so colours match vertex count before shadow vertices
		// are added.
		var wallBottomColor = new Color32(255, 255, 255, 255);
		for (int i = 0; i < shape.Count; ++i)
		{
			wallColorList.Add(wallBottomColor);
		}
	}

	/// <summary>
	/// An island's wall is its tesselated outline as-is, and every point is also a collision point
	/// at z = ExtrudeStart.
	/// </summary>
	private static void PrepareIsland(IList<SurfaceVertex> surfaceVertices, GroundRenderingParameters renderingParameters, List<Vector3> wallVertList, 
										Vector3 meshOrigo, List<Vector2> wallTriangles2D, List<Vector3> vertCollisionList)
	{
		for (int i = 0; i < surfaceVertices.Count; ++i)
		{
			wallVertList.Add((Vector3)surfaceVertices[i].point - meshOrigo);
			wallTriangles2D.Add(surfaceVertices[i].point);
			vertCollisionList.Add(new Vector3(surfaceVertices[i].point.x, surfaceVertices[i].point.y, ExtrudeStart) - meshOrigo);
		}
	}

	/// <summary>
	/// Islands are built as a closed band; ceilings get mirrored u coordinates and reversed
	/// triangle winding.
	/// </summary>
	static MeshData.Mesh ProduceSurfaceMesh(IList<SurfaceVertex> surfaceVertices, ShapeType type, GroundRenderingParameters renderingParameters, 
											Vector3 meshOrigo, ref float cumulativeLength)
	{
		bool isIsland = type == ShapeType.Island;
		// Ceiling outlines run the other way, so flipping u keeps the texture direction matching
		// ground.
		bool invertOrientation = type == ShapeType.Ceiling;
		
		return GenerateSurface(meshOrigo, surfaceVertices, renderingParameters.surfaceTextureScale, renderingParameters.surfaceTextureLimit, 
								renderingParameters.surfaceHeight, renderingParameters.surfaceAboveGround, isIsland, invertOrientation, false, ref cumulativeLength);
	}
	
	/// <summary>
	/// Creates the "Surface" child. UVs and the trapezoid factor are packed into the normals
	/// channel (x = u, y = v, z = uvs2.y); a uv channel is set only during export.
	/// </summary>
	static void ProduceSurface(string baseName, GameObject parent, GroundRenderingParameters renderingParameters, MeshData.Mesh meshData)
	{
		GameObject surfaceObject = new GameObject("Surface");
		surfaceObject.transform.position = meshData.origo;
		surfaceObject.transform.parent = parent.transform;
		// Shifted 0.1 towards negative z relative to the wall it belongs to.
		surfaceObject.transform.Translate(0f, 0f, -0.1f);
		surfaceObject.layer = LayerMask.NameToLayer("Ground");
		PrepareComponents(surfaceObject, true);

		Mesh surfaceMesh = new Mesh();
		surfaceMesh.name = baseName + "_surfaceMesh";
		// One packed normal per uv entry; uvs and uvs2 have the same length as the vertices, four
		// or six per segment.
		var vertices = new Vector3[meshData.uvs.Length];
		for (int i = 0; i < vertices.Length; i++)
			vertices[i].Set(meshData.uvs[i].x, meshData.uvs[i].y, meshData.uvs2[i].y);

        surfaceMesh.vertices = meshData.vertices;
        surfaceMesh.triangles = meshData.triangles;
        surfaceMesh.normals = vertices;

        // LEVEL SHARE REQUIRES ONLY UV, NO TANGENTS OR NORMALS. UV SHOULD BE NORMALIZED ACCORDING TO COORDS OF SURFACE.
        if (LevelInstance.LevelCurrentlyExportingMesh != null)
        {
            // The export path needs plain UVs, which otherwise exist only inside the packed
            // normals.
            surfaceMesh.uv = meshData.uvs;
        }

        Finalize(surfaceObject, surfaceMesh, renderingParameters.surfaceMaterial);
	}

	/// <summary>
	/// Creates the "SurfaceFog" child with uv and uv2 in their own channels, on the Default layer.
	/// </summary>
	static void ProduceSurfaceFog(string baseName, GameObject parent, GroundRenderingParameters renderingParameters, MeshData.Mesh meshData)
	{
		GameObject surfaceObject = new GameObject("SurfaceFog");
		surfaceObject.transform.position = meshData.origo;
		surfaceObject.transform.parent = parent.transform;
		surfaceObject.layer = LayerMask.NameToLayer("Default");
		PrepareComponents(surfaceObject, true);

		Mesh surfaceMesh = new Mesh();
		surfaceMesh.name = baseName + "_surfaceFogMesh";

        surfaceMesh.vertices = meshData.vertices;
        surfaceMesh.uv = meshData.uvs;
        surfaceMesh.uv2 = meshData.uvs2;
        surfaceMesh.triangles = meshData.triangles;
        
        Finalize(surfaceObject, surfaceMesh, renderingParameters.surfaceFogMaterial);
        
        // Set after Finalize, overriding the "Ground" sorting layer given by PrepareComponents.
        surfaceObject.GetComponent<MeshRenderer>().sortingLayerName = "Fog";
        surfaceObject.GetComponent<MeshRenderer>().sortingOrder = 0;
	}
	
	/// <summary>
	/// Clamps a point (its z ignored) to within maxDistance of outerPoint; outer (0,0), inner (3,4)
	/// and max 2 give dist 5 &gt; 2, so the result is (1.2,1.6).
	/// </summary>
	public static Vector2 LimitedDistancePoint(Vector2 outerPoint, Vector3 innerPoint, float maxDistance)
	{
		var point = new Vector2(innerPoint.x, innerPoint.y);
		var dist = point - outerPoint;
		return (dist.sqrMagnitude > (maxDistance * maxDistance)) ? (outerPoint + dist.normalized * maxDistance) : point;
	}

	
	/// <summary>
	/// Builds a band of quads along the outline. Each point gives an upper point raised by
	/// aboveGround along its normal, the point itself, and a lower point sunk along the normal. For
	/// closed shapes the lower row is rebuilt from an inward offset outline and each segment is
	/// split into two quads. The u coordinate follows arc length, and for open shapes
	/// cumulativeLength carries its phase to the next call.
	/// </summary>
	static MeshData.Mesh GenerateSurface(Vector3 origo, IList<SurfaceVertex> surfaceVertices, float textureScale, 
										float textureLimit, float height, float aboveGround, bool closedShape, bool invertOrientation,
										bool fogCorrection, ref float cumulativeLength)
	{
		int pointCount = surfaceVertices.Count;
		// Closed shapes repeat the first point at the end, so the last segment returns to the
		// start.
		int extendedPointCount = pointCount + (closedShape ? 1 : 0);
		int vertexCount = extendedPointCount * 4;
		if (closedShape)
		{
			vertexCount *= 4;
		}

		CachedList<Vector3> vertices = new CachedList<Vector3>(vertexCount);
		CachedList<Vector2> uvs = new CachedList<Vector2>(vertexCount);
		CachedList<Vector2> uvs2 = new CachedList<Vector2>(vertexCount);

		// Indices for future triangles
		int indicesCount = (extendedPointCount - 1) * 6;
		if (closedShape)
		{
			indicesCount *= 4;
		}

		var wallTriangles = new CachedList<int>(indicesCount);
		var upperVertices = new CachedList<Vector2>(extendedPointCount);
		var middleVertices = new CachedList<Vector2>(extendedPointCount);
		var lowerVertices = new CachedList<Vector2>(extendedPointCount);

		for (int i = 0; i < extendedPointCount; ++i)
		{
			// The extra closing index wraps to point 0.
			int j = (i < pointCount) ? i : 0;
			Vector2 toSurface = surfaceVertices[j].point;
			Vector2 toOutside = surfaceVertices[j].normal;

			// Example: height 2, textureLimit 0.5, aboveGround 0.25 put the upper point 0.25
			// outside and the lower point 0.75 inside, a band 1 unit wide (height × textureLimit).
			upperVertices.Add(toSurface + toOutside * aboveGround);
			middleVertices.Add(toSurface);
			lowerVertices.Add(toSurface - toOutside * (height * textureLimit - aboveGround));
		}

		if (closedShape)
		{
			var distanceToTest = height * textureLimit - aboveGround;
			// Each offset point's z, rounded, is the index of the middle vertex it belongs to; the
			// loop below pairs them.
			var middleOffset = SurfaceTools.OffsetPoints(middleVertices, -distanceToTest);

			// BackgroundThread.DoSleep(10) is skipped while the initial views are being generated.
			if (!Generation.LevelInstance.GeneratingInitialViews)
			{
				BackgroundThread.DoSleep(10);
			}

			// Walks both lists together. A middle vertex with no offset point of its own takes the
			// next one available, clamped by LimitedDistancePoint. Example with offset tags
			// [0,1,3]: lower[1] gets offset 1, and lower[2] and lower[3] both get the point tagged
			// 3.
			if (middleVertices.Count > 0 && middleOffset.Count > 0)
			{
				int mvIndex = 0;
				int moIndex = 0;

				int mvLast = middleVertices.Count - 1;
				int moLast = middleOffset.Count - 1;

				lowerVertices[0] = LimitedDistancePoint(middleVertices[0], middleOffset[0], distanceToTest);

				// The sum of both lengths bounds the walk, so it stops even if the tags never line
				// up.
				int count = middleVertices.Count + middleOffset.Count;

				for (int i = 0; i < count; ++i)
				{
				    // When the current offset point belongs to the current middle vertex, only the
				    // offset index advances; otherwise the middle index advances and takes this
				    // offset point.
				    var middleOffsetCurr = middleOffset[moIndex];
					if (mvIndex == Mathf.RoundToInt(middleOffsetCurr.z))
					{
						moIndex = (moIndex < moLast) ? moIndex + 1 : 0;
					}
					else
					{
						mvIndex = (mvIndex < mvLast) ? mvIndex + 1 : 0;
						lowerVertices[mvIndex] = LimitedDistancePoint(middleVertices[mvIndex], middleOffsetCurr, distanceToTest);
					}
				}
			}
		}

		// Walks backwards, so a replaced upper point can be copied again into earlier ones; index
		// 0 is never changed.
		if (fogCorrection)
		{
			for (int i = extendedPointCount - 2; i > 0; --i)
			{
				var intersection = LineSegmentIntersects(lowerVertices[i], upperVertices[i], lowerVertices[i + 1], upperVertices[i + 1]);

				// Vector2.zero is what LineSegmentIntersects returns when the two normal lines do
				// not cross.
				if (intersection == Vector2.zero)
					continue;

				// Crossing fog lines are collapsed by moving this upper point onto the next one.
				upperVertices[i] = upperVertices[i + 1];
			}
		}

		if (!Generation.LevelInstance.GeneratingInitialViews)
		{
			BackgroundThread.DoSleep(10);
		}
		
		// Create UVs
		float tileScale = textureScale;
		if (closedShape)
		{
			var pointsLength = CalculatePathLength(surfaceVertices);
			// Rounds the number of texture repeats around a closed loop to a whole number so u
			// meets itself at the seam; length 37.3 and scale 0.25 give 9.325 → 9, so tileScale ≈
			// 0.2413.
			tileScale = Mathf.Round(pointsLength * textureScale) / pointsLength;
			cumulativeLength = 0.0f;
		}

		for (int i = 1; i < extendedPointCount; ++i)
		{
			var prevSurface = surfaceVertices[i - 1];
			var currSurface = i < pointCount ? surfaceVertices[i] : surfaceVertices[0];
			var currSegLen = (currSurface.point - prevSurface.point).magnitude;

			var uPrev = cumulativeLength * tileScale;
			cumulativeLength = cumulativeLength + currSegLen;
			var uCurr = cumulativeLength * tileScale;
			// Mirrors u for ceilings; u values can go outside 0..1.
			if (invertOrientation)
			{
				uCurr = 1 - uCurr;
				uPrev = 1 - uPrev;
			}

			if (closedShape)
			{
				InsertSegmentTesselated(i, upperVertices, middleVertices, lowerVertices, origo, uPrev, uCurr, textureLimit,
										vertices, uvs, uvs2, wallTriangles);
			}
			else
			{
				InsertSegment(i, upperVertices, middleVertices, lowerVertices, origo, uPrev, uCurr, textureLimit,
										vertices, uvs, uvs2, wallTriangles, invertOrientation);
			}
		}

		if (!closedShape)
		{
			// For open shapes cumulativeLength is reduced by whole texture lengths so the next
			// shape starts at the same phase; scale 0.25 gives a length of 4, and 10 becomes 2,
			// while exactly 4 stays 4 because the test is strict.
			float textureSegmentLen = 1f / textureScale;

			while (cumulativeLength > textureSegmentLen)
				cumulativeLength -= textureSegmentLen;
		}
		
		var result = new MeshData.Mesh();
		result.origo = origo;
		result.vertices = vertices.ToArray();
		result.uvs = uvs.ToArray();
		result.uvs2 = uvs2.ToArray();
		result.triangles = wallTriangles.ToArray();
		
		// The cached lists are released only after the result arrays have been taken from them.
		vertices.Release();
		uvs.Release();
		uvs2.Release();
		wallTriangles.Release();
		upperVertices.Release();
		middleVertices.Release();
		lowerVertices.Release();

		return result;
	}

	/// <summary>
	/// Appends one quad (above0, above1, below1, below0) and two triangles; the middle row is not
	/// used here.
	/// </summary>
	private static void InsertSegment(int i, IList<Vector2> upperVertices, IList<Vector2> middleVertices,
														IList<Vector2> lowerVertices, Vector3 origo,
														float uPrev, float uCurr, float surfaceTextureLimit,
														IList<Vector3> vertices, IList<Vector2> uvs, IList<Vector2> uvs2, IList<int> surfaceIndices, bool invertOrientation)
	{
		var above0 = (Vector3)upperVertices[i - 1];
		var below0 = (Vector3)lowerVertices[i - 1];
		var above1 = (Vector3)upperVertices[i];
		var below1 = (Vector3)lowerVertices[i];

		int vertexIndex = vertices.Count;

		vertices.Add(above0 - origo);
		vertices.Add(above1 - origo);
		vertices.Add(below1 - origo);
		vertices.Add(below0 - origo);

		// With correction on, u is scaled by the segment's edge length at top and bottom, and the
		// same length goes into uvs2.y. u divided by uvs2.y gives back uPrev and uCurr: top length
		// 2 and u 0.5..1 store 1..2, and 1..2 / 2 = 0.5..1.
		float trapezoidCorrection0 = 1.0f;
		float trapezoidCorrection1 = 1.0f;

		if (enableTrapezoidCorrection)
		{
			trapezoidCorrection0 = (above0 - above1).magnitude;
			trapezoidCorrection1 = (below0 - below1).magnitude;
		}

		// v is 1 on the upper row and 1 - textureLimit on the lower, so the band shows that
		// fraction of the texture.
		float uvMaxExtent = 1f - surfaceTextureLimit;

		uvs.Add(new Vector2(uPrev * trapezoidCorrection0, 1.0f));
		uvs.Add(new Vector2(uCurr * trapezoidCorrection0, 1.0f));
		uvs.Add(new Vector2(uCurr * trapezoidCorrection1, uvMaxExtent));
		uvs.Add(new Vector2(uPrev * trapezoidCorrection1, uvMaxExtent));
		
		// x is always 1; only y carries the per-row factor.
		uvs2.Add(new Vector2(1.0f, trapezoidCorrection0));
		uvs2.Add(new Vector2(1.0f, trapezoidCorrection0));
		uvs2.Add(new Vector2(1.0f, trapezoidCorrection1));
		uvs2.Add(new Vector2(1.0f, trapezoidCorrection1));

        // Inverted orientation swaps the last two indices of each triangle, reversing the winding
        // for ceilings.
        if (invertOrientation)
        {
            surfaceIndices.Add(vertexIndex + 0);
            surfaceIndices.Add(vertexIndex + 2);
            surfaceIndices.Add(vertexIndex + 1);
            surfaceIndices.Add(vertexIndex + 0);
            surfaceIndices.Add(vertexIndex + 3);
            surfaceIndices.Add(vertexIndex + 2);
        }
        else
        {
            surfaceIndices.Add(vertexIndex + 0);
            surfaceIndices.Add(vertexIndex + 1);
            surfaceIndices.Add(vertexIndex + 2);
            surfaceIndices.Add(vertexIndex + 0);
            surfaceIndices.Add(vertexIndex + 2);
            surfaceIndices.Add(vertexIndex + 3);
        }
    }

	/// <summary>
	/// Appends two quads per segment, upper-to-middle and middle-to-lower, as six vertices in rows
	/// of two and four triangles, so the closed band follows the middle outline.
	/// </summary>
	private static void InsertSegmentTesselated(int i, IList<Vector2> upperVertices, IList<Vector2> middleVertices,
											IList<Vector2> lowerVertices, Vector3 origo,
											float uPrev, float uCurr, float surfaceTextureLimit,
											IList<Vector3> vertices, IList<Vector2> uvs, IList<Vector2> uvs2, IList<int> surfaceIndices)
	{
		var above0 = (Vector3)upperVertices[i - 1];
		var middle0 = (Vector3)middleVertices[i - 1];
		var below0 = (Vector3)lowerVertices[i - 1];
		var above1 = (Vector3)upperVertices[i];
		var middle1 = (Vector3)middleVertices[i];
		var below1 = (Vector3)lowerVertices[i];

		int vertexIndex = vertices.Count;

		vertices.Add(above0 - origo);
		vertices.Add(above1 - origo);
		vertices.Add(middle0 - origo);
		vertices.Add(middle1 - origo);
		vertices.Add(below0 - origo);
		vertices.Add(below1 - origo);

		float trapezoidCorrection0 = 1.0f;
		float trapezoidCorrection1 = 1.0f;
		float trapezoidCorrection2 = 1.0f;

		if (enableTrapezoidCorrection)
		{
			trapezoidCorrection0 = (above0 - above1).magnitude;
			trapezoidCorrection1 = (middle0 - middle1).magnitude;
			trapezoidCorrection2 = (below0 - below1).magnitude;
		}

		float uvMaxExtent = 1f - surfaceTextureLimit;

		// Fraction of the upper-to-lower span at which the middle point lies, at the segment's
		// start (middleDist) and end (lowerDist).
		float middleDist = (middle0 - above0).magnitude / (above0 - below0).magnitude;
		float lowerDist = (middle1 - above1).magnitude / (above1 - below1).magnitude;
		// Middle-row v is interpolated between 1 and 1 - textureLimit; a middle point 0.25 down
		// the span with limit 0.5 gets 0.875.
		float middleLimit = Mathf.Lerp(1f, 1f - surfaceTextureLimit, middleDist);
		float lowerLimit = Mathf.Lerp(1f, 1f - surfaceTextureLimit, lowerDist);

		uvs.Add(new Vector2(uPrev * trapezoidCorrection0, 1.0f));
		uvs.Add(new Vector2(uCurr * trapezoidCorrection0, 1.0f));
		uvs.Add(new Vector2(uPrev * trapezoidCorrection1, middleLimit));
		uvs.Add(new Vector2(uCurr * trapezoidCorrection1, lowerLimit));
		uvs.Add(new Vector2(uPrev * trapezoidCorrection2, uvMaxExtent));
		uvs.Add(new Vector2(uCurr * trapezoidCorrection2, uvMaxExtent));
		
		uvs2.Add(new Vector2(1.0f, trapezoidCorrection0));
		uvs2.Add(new Vector2(1.0f, trapezoidCorrection0));
		uvs2.Add(new Vector2(1.0f, trapezoidCorrection1));
		uvs2.Add(new Vector2(1.0f, trapezoidCorrection1));
		uvs2.Add(new Vector2(1.0f, trapezoidCorrection2));
		uvs2.Add(new Vector2(1.0f, trapezoidCorrection2));

		// Triangles 0-1-2 and 1-3-2 fill the upper quad; 2-3-4 and 3-5-4 fill the lower one.
		surfaceIndices.Add(vertexIndex + 0);
		surfaceIndices.Add(vertexIndex + 1);
		surfaceIndices.Add(vertexIndex + 2);
		surfaceIndices.Add(vertexIndex + 1);
		surfaceIndices.Add(vertexIndex + 3);
		surfaceIndices.Add(vertexIndex + 2);
		surfaceIndices.Add(vertexIndex + 2);
		surfaceIndices.Add(vertexIndex + 3);
		surfaceIndices.Add(vertexIndex + 4);
		surfaceIndices.Add(vertexIndex + 3);
		surfaceIndices.Add(vertexIndex + 5);
		surfaceIndices.Add(vertexIndex + 4);
	}

	/// <summary>
	/// Sums edge lengths from the first point to the last, without the edge back to the start;
	/// (0,0),(3,0),(3,4) give 3 + 4 = 7.
	/// </summary>
	static float CalculatePathLength(IList<SurfaceVertex> surfaceVertices)
	{
		Vector2 prev = Vector2.zero;
		float result = 0;
		for (int i = 0; i < surfaceVertices.Count; ++i)
		{
			var vert = (i < surfaceVertices.Count) ? surfaceVertices[i] :surfaceVertices[0];
			if (i > 0)
			{
				var diff = (vert.point - prev).magnitude;
				result += diff;
			}
			prev = vert.point;
		}
		return result;
	}

	/// <summary>
	/// Intersects segments ab and cd with parameters t on ab and s on cd, both in 0..1. Example:
	/// a(0,0) b(2,2), c(0,2) d(2,0) give divisor -8, t = -4 / -8 = 0.5 and s = 0.5, so (1,1).
	/// </summary>
	private static Vector2 LineSegmentIntersects(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
	{
		var abX = b.x - a.x;
		var abY = b.y - a.y;
		var cdX = d.x - c.x;
		var cdY = d.y - c.y;
		// A zero cross product means the segments are parallel or collinear, reported as no
		// crossing.
		var divisor = abX * cdY - abY * cdX;
		if (divisor == 0)
		{
			return Vector2.zero;
		}

		var acX = c.x - a.x;
		var acY = c.y - a.y;

		// t is computed first so that a crossing outside ab is rejected before s is computed.
		var t = (acX * cdY - acY * cdX) / divisor;
		if (t < 0 || t > 1)
		{
			return Vector2.zero;
		}

		var s = (acX * abY - acY * abX) / divisor;
		if (s < 0 || s > 1)
		{
			return Vector2.zero;
		}

		return new Vector2(a.x + t * abX, a.y + t * abY);
	}

	/// <summary>
	/// Adds the filter and renderer that Finalize and the Produce methods read back with
	/// GetComponent.
	/// </summary>
	private static void PrepareComponents(GameObject surface, bool isSurface)
	{
		surface.AddComponent<MeshFilter>();
		var meshRenderer = surface.AddComponent<MeshRenderer>();
		meshRenderer.sortingLayerName = "Ground";
		// Within the "Ground" sorting layer, surfaces (1) draw over walls (0).
		meshRenderer.sortingOrder = isSurface ? 1 : 0;
	}

	/// <summary>
	/// Optimises the mesh, recomputes its bounds and assigns it. The material is assigned only
	/// while playing or exporting, and the renderer is turned off outside export when
	/// SingletonManager.Performance.ground is false.
	/// </summary>
	private static void Finalize(GameObject o, Mesh mesh, Material material)
	{
		mesh.Optimize();
		mesh.RecalculateBounds();

		o.GetComponent<MeshFilter>().mesh = mesh;
		// Outside play and export the renderer's material is left as it was.
		if (LevelManager.IsPlaying || LevelInstance.LevelCurrentlyExportingMesh != null)
		{
			// NOTE: Using shared material to improve rendering performance
			o.renderer.sharedMaterial = material;
		}

		// The mesh stays assigned even when the renderer is disabled.
		if (LevelInstance.LevelCurrentlyExportingMesh == null && !SingletonManager.Performance.ground)
		{
			o.renderer.enabled = false;
		}
	}

		/// <summary>
		/// Looks up the two named children and destroys whichever exist, immediately rather than at
		/// the end of the frame.
		/// </summary>
		static void DestroyPrevious(GameObject go, string surfaceName, string wallName)
	{
		Transform surface = go.transform.FindChild(surfaceName);
		Transform wall = go.transform.FindChild(wallName);

		if (surface != null)
			UnityEngine.Object.DestroyImmediate(surface.gameObject);
		if (wall != null)
			UnityEngine.Object.DestroyImmediate(wall.gameObject);
	}

	/// <summary>
	/// Ceiling to a multiple of ten: 23 → ceil(2.3) × 10 = 30, and -5 → ceil(-0.5) = 0.
	/// </summary>
	private static int RoundUpToTen(float i)
	{
		return (int)(Mathf.Ceil(i / 10.0f) * 10.0f);
	}

	/// <summary>
	/// Plain average of the points, not an area centroid; an empty list divides by zero and gives
	/// NaN components.
	/// </summary>
	public static Vector2 CalculateCenterPoint(IList<SurfaceVertex> vertices)
	{
		Vector2 sum = Vector2.zero;
		for (int i = 0; i < vertices.Count; ++i)
		{
			sum += vertices[i].point;
		}
		return sum / vertices.Count;
	}

	/// <summary>
	/// 2D bounds with z = 0; reads verts[0] first, so an empty list throws.
	/// </summary>
	public static Bounds CalculateBounds(IList<SurfaceVertex> verts)
	{
		float minY = verts[0].point.y;
		float maxY = verts[0].point.y;
		float minX = verts[0].point.x;
		float maxX = verts[0].point.x;
		for (int i = 1; i < verts.Count; ++i)
		{
			if (verts[i].point.x < minX)
				minX = verts[i].point.x;
			if (verts[i].point.x > maxX)
				maxX = verts[i].point.x;
			if (verts[i].point.y < minY)
				minY = verts[i].point.y;
			if (verts[i].point.y > maxY)
				maxY = verts[i].point.y;
		}

		var b = new Bounds();
		b.SetMinMax(new Vector3(minX, minY, 0f), new Vector3(maxX, maxY, 0f));
		return b;
	}

	/// <summary>
	/// Rotates the list so the longest edge's start vertex comes first. The closing edge from last
	/// to first is not measured, ties keep the earliest edge, and an empty list returns empty.
	/// </summary>
	static public List<SurfaceVertex> RearrangeShape(List<SurfaceVertex> shape)
	{
		// Find the longest edge and start there, so that the triangulation algorithm produces most regular triangles possible.
		var maxLen = 0f;
		var iLongest = 0;
		// Squared lengths are enough for comparison; with edges of length 1, 3 and 2, iLongest
		// becomes 1.
		for (var i = 0; i < shape.Count - 1; i++)
		{
			var edgeLen = (shape[i + 1].point - shape[i].point).sqrMagnitude;
			if (edgeLen > maxLen)
			{
				maxLen = edgeLen;
				iLongest = i;
			}
		}

		// Copies from iLongest to the end, then the vertices before it, so the order is kept.
		var result = new List<SurfaceVertex>(shape.Count);
		for (var i = iLongest; i < shape.Count; i++)
			result.Add(shape[i]);
		for (var i = 0; i < iLongest; i++)
			result.Add(shape[i]);
		return result;
	}
}
