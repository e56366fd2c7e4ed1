/*
 * Loads a world's visual settings into one level. Initialize copies the gradient, parallax, ground
 * rendering and particle prefab from WorldSettings, clones the wall material, recenters the
 * camera, sizes the background gradient to the view, parents a particle instance to the main
 * camera and refreshes parallax. Unload tears down the gradient object and the particle instance,
 * so it has to follow Initialize.
 */
using System.Collections.Generic;
using Generation.Decorations;
using UnityEngine;
using Object = UnityEngine.Object;

[System.Serializable]
public class LevelAssets
{
	[System.NonSerialized] public BackgroundGradient gradient;
	[System.NonSerialized] public ParallaxDefinition parallax;
	[System.NonSerialized] public GameObject particles;

	private GameObject particlesInstance;

	public List<DecorationAsset> decorations = new List<DecorationAsset>();
	public List<DecorationAsset> frontPoolDecorations = new List<DecorationAsset>();
	public List<DecorationAsset> backPoolDecorations = new List<DecorationAsset>();

	[System.NonSerialized] public Generation.GroundRenderingParameters groundRendering =
		new Generation.GroundRenderingParameters ();

	public void Initialize(Generation.WorldSettings worldSettings)
	{
		this.gradient = worldSettings.gradient;
		this.parallax = worldSettings.parallax;
		this.groundRendering = worldSettings.groundRendering;
		this.particles = worldSettings.particles;

		// Instantiate yields a copy, so edits to wallMaterialInstance leave the shared
		// wallMaterial asset unchanged.
		this.groundRendering.wallMaterialInstance = Object.Instantiate (this.groundRendering.wallMaterial) as Material;

		ResetCamera ();

		float aspect = (float)Screen.width / (float)Screen.height;
		float viewHalfAngle = Mathf.Deg2Rad * 30f;
		// Frustum height at the background depth for a 60° vertical view is 2 * tan(30°) * depth,
		// about 1.155 * depth; at 16:9 the width becomes about 2.05 * depth.
		float viewHeight = 2f * Mathf.Tan (viewHalfAngle) * BackgroundAsset.depthPosition;
		float viewWith = viewHeight * aspect;
		var gradientSize = new Vector2 (viewWith, viewHeight);
		gradient.Initialize (gradientSize, 100);

		if (particles != null)
		{
			this.particlesInstance = Object.Instantiate (particles) as GameObject;
			this.particlesInstance.transform.parent = SingletonManager.MainCamera.transform;
		}

		if (!SingletonManager.Performance.gradient)
		{
			SingletonManager.Performance.gradient = true;
			SingletonManager.Performance.gradient = false;
		}

		SingletonManager.ParallaxManager.UpdateParallax (parallax);
	}


	public void Unload()
	{
		gradient.DestroyGameObject ();
		Object.Destroy (particlesInstance);
	}

	private static void ResetCamera()
	{
		Transform cameraTransform = SingletonManager.MainCamera.transform;
		cameraTransform.position = Vector3.zero;
		cameraTransform.rotation = Quaternion.identity;
	}
}
