using DarkTonic.MasterAudio;
using UnityEngine;

// Dust and debris where a body part hits the ground or the ceiling: more particles for a harder hit; the object
// removes itself when the particles are done.
public class TerrainHitParticles : MonoBehaviour
{
	[SoundGroup]
	public string hitSound;
	public float fullEffectVelocity = 20f;

	public void PlayHitEffect(Vector3 point, bool isCeiling, float velocity)
	{
		float strength = Mathf.Clamp01(velocity / fullEffectVelocity);
		transform.position = point;
		transform.rotation = Quaternion.Euler(isCeiling ? 180f : 0f, 0f, 0f);
		ParticleSystem particles = GetComponent<ParticleSystem>();
		float duration = 1f;
		if (particles != null)
		{
			particles.emissionRate *= strength;
			particles.Play();
			duration = particles.duration;
		}
		MasterAudio.PlaySoundAndForget(hitSound, strength);
		Destroy(gameObject, duration);
	}
}
