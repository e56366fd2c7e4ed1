/*
 * Implementers return the SurfaceVertex at a given x coordinate.
 */
namespace Generation {	public interface ICollectiblePathBaseSurface {
		SurfaceVertex SurfaceVertexAtX(float x);
	}
}
