/*
 * Builds mesh data for one segment from a shape provider's optimised vertex lists, producing one
 * Shape per non-null list. Ground-style shapes share the segment's first ground point as origin.
 * They also receive the first vertex list of the previous and next segments for joining edges.
 * Island shapes are each centred on their own vertices and get no neighbours. Two running length
 * fields are passed by reference into every shape build, so results depend on the order in which
 * segments are generated.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Generation {
	internal abstract class MeshProvider<T> : AbstractProvider<T> where T : MeshData, new() {
		readonly IShapeProvider shapeProvider;
		readonly GroundPointProvider groundPointProvider;
		readonly GroundRenderingParameters groundRenderingParams;
		float cumulativeLength, cumulativeFogLength;

		protected MeshProvider(CommonParameters commonParams, IShapeProvider shapeProvider, GroundPointProvider groundPointProvider) : base(commonParams) {
			this.shapeProvider = shapeProvider;
			this.groundPointProvider = groundPointProvider;

			// Rendering parameters come from the current level while playing, otherwise from the
			// level exporting a mesh; if neither applies they stay null.
			if(LevelManager.IsPlaying)
				groundRenderingParams = SingletonManager.LevelManager.currentLevel.levelAssets.groundRendering;
			else if(LevelInstance.LevelCurrentlyExportingMesh != null)
				groundRenderingParams = LevelInstance.LevelCurrentlyExportingMesh.levelAssets.groundRendering;
		}

		protected MeshData.Shape GenerateShape(IList<SurfaceVertex> vertices,
																					 IList<SurfaceVertex> verticesPrev,
		                                       IList<SurfaceVertex> verticesNext,
																					 MeshHelpers.ShapeType shapeType,
																					 Vector3 origo,
																					 Bounds shapeBounds,
		                                       Bounds nextShapeBounds) {
			return MeshHelpers.ShapeMeshDataFromPoints(origo, vertices, verticesPrev, verticesNext, shapeType, groundRenderingParams, shapeBounds, nextShapeBounds, ref cumulativeLength, ref cumulativeFogLength);
		}

		protected override T Generate(int segmentIndex) {
			var shapeType = shapeProvider.GetShapeType();
			bool isIsland = shapeType == MeshHelpers.ShapeType.Island;
			var pointBasedVertices = shapeProvider.GetOptimisedVertexData(segmentIndex);

			var prevVertices = (!isIsland && segmentIndex > 0) ? shapeProvider.GetOptimisedVertexData(segmentIndex - 1)[0] : null;
			// The following segment's vertices and bounds are requested, so the shape provider
			// must be able to produce segmentIndex + 1.
			var nextVertices = !isIsland? shapeProvider.GetOptimisedVertexData(segmentIndex + 1)[0] : null;

			var bounds = shapeProvider.GetShapeBounds(segmentIndex);
			var nextBounds = shapeProvider.GetShapeBounds(segmentIndex + 1);

			var origo = (Vector3) groundPointProvider.DataFor(segmentIndex).points[0];
			var shapes = new List<MeshData.Shape>(pointBasedVertices.Count);

			foreach (var vertices in pointBasedVertices)
				if (vertices != null) {
					var adjustedOrigo = isIsland ? (Vector3) MeshHelpers.CalculateCenterPoint(vertices) : origo;
					shapes.Add(GenerateShape(vertices, prevVertices, nextVertices, shapeType, adjustedOrigo, bounds, nextBounds));
				}

			return new T {shapes = shapes.ToArray()};
		}

		public override void DebugDraw(int index) { }
	}
}
