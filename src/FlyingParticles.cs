/*
 * Draws flying particles as a single mesh with one quad per particle. The quads are never moved
 * from C#; each quad stores its creation time in vertex z, its start offset in uv1 and a random
 * path value in tangent w. The material also receives _FinalPosition, _FinalScale, _TotalDuration
 * and _SimulationTime. Emit sets the count and timing and rebuilds the mesh only when they change.
 * Update advances _SimulationTime on unscaled time, paces the per-particle sounds, and hides the
 * renderer (optionally destroying the object) after 1 + effectDuration lifetimes.
 */
using UnityEngine;
using DarkTonic.MasterAudio;


[RequireComponent(typeof(MeshRenderer))]
[RequireComponent(typeof(MeshFilter))]
public class FlyingParticles : MonoBehaviour
{
	public int maxNumberOfParticles = 20;
	public float particleLifeTime = 1;
	[Range(0f, 2f)]
	public float finalScale = 1;
	public Vector2 particleMinMaxScale = new Vector2(5,5);
	public float pathVariation;
	public Color tint = Color.white;
	public Material material;
	public Vector2 initialPositionAreaSize;
	public int renderQueue = 3000;
	public Transform target;

	[SoundGroup]
	public string animationStartedSound;

	[SoundGroup]
	public string particleCreatedSound;

	[SoundGroup]
	public string particleDestroyedSound;

	public bool destroyOnFinished;
	
	private int numberOfParticles;
	private float effectDuration;
	private float simulationTime;
	private Material activeMaterial;
	private MeshRenderer cachedRenderer;
	private int particleCount;
	private float delayBetweenParticles;
	private float timeSinceLastParticle;
	private float textureRatio;
	private bool emitting;
	private bool ready;
	private bool initialized;
	
	public float TotalDuration
	{
		get
		{
			// With a lifetime of 1 and an effectDuration of 1, this is 2, matching the point where
			// Update stops.
			return (1 + effectDuration) * particleLifeTime;
		}
	}

	private void Initialize()
	{
		cachedRenderer = GetComponent<MeshRenderer>();
		// Works on a copy, so the tint and property changes do not touch the assigned material
		// asset.
		activeMaterial = new Material(material);
		activeMaterial.SetColor("_Color", tint);
		cachedRenderer.material = activeMaterial;
		activeMaterial.renderQueue = renderQueue;
		
		// Requires a main texture; quads are widened by its width/height ratio.
		textureRatio = (float)activeMaterial.mainTexture.width /(float)activeMaterial.mainTexture.height;

		initialized = true;
	}
	
	public void Emit(float newEffectDuration, int particlesAmount = 0, bool forceRebuild = false)
	{
		if (!initialized)
			Initialize();
		
		activeMaterial.SetFloat("_SimulationTime", 0);
		
		// A zero or negative amount means the maximum; otherwise the maximum caps it, so a request
		// for 5 with a maximum of 20 gives 5.
		int maxParticles = (particlesAmount <= 0) ? maxNumberOfParticles : 
			Mathf.Min(maxNumberOfParticles, particlesAmount);
		// One lifetime divided by the count: 5 particles over a lifetime of 1 gives 0.2. A
		// duration of 0.5 halves that to 0.1.
		delayBetweenParticles = particleLifeTime / maxParticles;
		
		if (newEffectDuration > 0 && newEffectDuration < particleLifeTime)
			delayBetweenParticles *= (newEffectDuration / particleLifeTime);
		
		// Starting at the full delay makes the first particle's sounds play on the first Update.
		timeSinceLastParticle = delayBetweenParticles;
		particleCount = 0;
		
		// Rebuilding regenerates random scales and positions, so it happens only when forced, not
		// yet built, or when the count or duration differs.
		if (forceRebuild || !ready || numberOfParticles != maxParticles || System.Math.Abs(effectDuration - newEffectDuration) > 0.01f)
		{
			numberOfParticles = maxParticles;
			effectDuration = newEffectDuration;
			RebuildMesh(effectDuration);
		}
		
		activeMaterial.SetFloat("_TotalDuration", effectDuration / particleLifeTime);
		
		cachedRenderer.enabled = true;
		
		simulationTime = 0;
		if (animationStartedSound != null)
			MasterAudio.PlaySound(animationStartedSound);

		emitting = true;
	}

	private void StopEmitting()
	{
		if (!emitting)
			return;

		cachedRenderer.enabled = false;

		emitting = false;
		if (destroyOnFinished)
			Destroy(gameObject);
	}
	
	private void Update()
	{
		if (!emitting || !ready)
			return;

		float simulationRatio = simulationTime / particleLifeTime;
		activeMaterial.SetFloat ("_SimulationTime", simulationRatio);
		
		// Checked before advancing time; StopEmitting ignores repeated calls.
		if (simulationRatio > 1 + effectDuration)
			StopEmitting();

		simulationTime += RealTime.deltaTime;
		
		timeSinceLastParticle += RealTime.deltaTime;
		// Sounds are paced one per particle at the same spacing as the creation times written into
		// the mesh.
		if (particleCount < numberOfParticles && (timeSinceLastParticle >= delayBetweenParticles))
		{
			particleCount++;
			timeSinceLastParticle = 0;

			if (particleCreatedSound != null)
				MasterAudio.PlaySound(particleCreatedSound);

			if (particleDestroyedSound != null)
				SingletonManager.TimeManager.NotifyAfter(particleLifeTime, () => { MasterAudio.PlaySound(particleDestroyedSound); });
		}
	}
	
	[ContextMenu("Rebuild Mesh")]
	public void Prepare()
	{
		Initialize();
		numberOfParticles = maxNumberOfParticles;

		RebuildMesh();
	}
	
	private void RebuildMesh(float effectDuration = 0f)
	{
		ready = false;
		
		Vector3 localTarget = transform.InverseTransformPoint(target.position);
		activeMaterial.SetVector("_FinalPosition", localTarget);
		activeMaterial.SetFloat("_FinalScale", finalScale);
			
		Mesh mesh = new Mesh();
		Vector3[] vertices = new Vector3[numberOfParticles * 4];
		Vector2[] uvs = new Vector2[numberOfParticles * 4];
		int[] triangles = new int[numberOfParticles * 6];
		Vector4[] tangents = new Vector4[numberOfParticles * 4];
		Vector2[] uv2s = new Vector2[numberOfParticles * 4];
		
		for (int n=0; n<numberOfParticles; n++)
		{
			//Particle vertices
			float creationTime = ((float)(numberOfParticles - 1 - n)) / numberOfParticles;
			// Particle n is created at (count − 1 − n)/count lifetimes: for 5 particles that is
			// 0.8, 0.6, 0.4, 0.2, 0, and a duration of 0.5 with a lifetime of 1 halves each.
			if (effectDuration > 0 && effectDuration < particleLifeTime)
				creationTime *= (effectDuration / particleLifeTime);

			float scale = Random.Range(particleMinMaxScale.x, particleMinMaxScale.y);
			// z carries the creation time rather than depth.
			vertices[n*4]        = new Vector3(-scale * textureRatio, -scale, creationTime);
			vertices[n*4+1]      = new Vector3( scale * textureRatio, -scale, creationTime);
			vertices[n*4+2]      = new Vector3( scale * textureRatio,  scale, creationTime);
			vertices[n*4+3]      = new Vector3(-scale * textureRatio,  scale, creationTime);
			//Texture co-coordinates
			uvs[n*4]             = new Vector2(0,0);
			uvs[n*4+1]           = new Vector2(1,0);
			uvs[n*4+2]           = new Vector2(1,1);
			uvs[n*4+3]           = new Vector2(0,1);
			//Triangles
			triangles[n*6]       = n*4;
			triangles[n*6+1]     = n*4+1;
			triangles[n*6+2]     = n*4+2;
			triangles[n*6+3]     = n*4+2;
			triangles[n*6+4]     = n*4+3;
			triangles[n*6+5]     = n*4;
			
			// Start offsets are uniform within initialPositionAreaSize, centred on this object.
			Vector2 initialPosition = new Vector2( Random.Range(-initialPositionAreaSize.x * 0.5f, initialPositionAreaSize.x * 0.5f),
			                                      Random.Range(-initialPositionAreaSize.y * 0.5f, initialPositionAreaSize.y * 0.5f));
			uv2s[n * 4]			 = initialPosition;
			uv2s[n * 4 + 1]      = initialPosition;
			uv2s[n * 4 + 2]      = initialPosition;
			uv2s[n * 4 + 3]      = initialPosition;
			
			//Create random orbits for the particles (saved as tangents)
			Vector4 tangent      = new Vector4(0, 0, 0, Random.Range(-pathVariation, pathVariation));
			
			tangents[n*4]        = tangent;
			tangents[n*4+1]      = tangent;
			tangents[n*4+2]      = tangent;
			tangents[n*4+3]      = tangent;
		}
		
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.uv1 = uv2s;
		mesh.tangents = tangents;
		mesh.triangles = triangles;
		// Bounds are set by hand around the local target, not computed from vertices whose z holds
		// times.
		mesh.bounds = new Bounds(localTarget, Vector3.one);
		
		GetComponent<MeshFilter>().mesh = mesh;

		ready = true;
	}
	
	private void OnDrawGizmosSelected()
	{
		Gizmos.color = new Color(0.5f, 1f, 1f, 0.75f);
		Gizmos.DrawCube(transform.position, Vector3.Scale(transform.lossyScale, initialPositionAreaSize));
		Gizmos.DrawLine(transform.position, transform.InverseTransformPoint(target.position));
	}
}
