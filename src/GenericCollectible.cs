using State;
using UnityEngine;

// A pickup of the given type (energy, boost, power bubbles, key, big coin, balloon). Collecting it raises the
// game event for its type and counts it for the level's goals; then it flies into the bird and shrinks away.
public class GenericCollectible : AbstractCollectible
{
	public Type type;
	// Energy restored, power duration or teleport distance; 0 takes the power's default.
	public float value;
	public float vanishSeconds = 0.3f;

	public override Type CollectibleType
	{
		get { return type; }
	}

	public override void Collected()
	{
		StateManager stateManager = SingletonManager.StateManager;
		switch (type)
		{
			case Type.Energy:
				stateManager.TriggerEvent(new ValueEvent<float>(GameEventType.CollectEnergy, Value(1f)));
				break;
			case Type.Boost:
				stateManager.TriggerEvent(new ValueEvent<EffectType>(GameEventType.CollectEffect, EffectType.Boost));
				break;
			case Type.Shield:
				CollectEffect(EffectType.Shield, ShieldEffectLogic.DefaultSecondsActive);
				break;
			case Type.SlowMotion:
				CollectEffect(EffectType.SlowMotion, SlowMotionEffectLogic.DefaultSecondsActive);
				break;
			case Type.SuperMagnet:
				CollectEffect(EffectType.SuperMagnet, SuperMagnetEffectLogic.DefaultSecondsActive);
				break;
			case Type.Teleport:
				CollectEffect(EffectType.Teleport, TeleportEffectLogic.DefaultTeleportDistance);
				break;
			case Type.Key:
				stateManager.TriggerEvent(new ValueEvent<int>(GameEventType.CollectKey, id));
				break;
			case Type.Coin:
				stateManager.TriggerEvent(GameEventType.CollectCoin);
				break;
			case Type.BigCoin:
				stateManager.TriggerEvent(new ValueEvent<int>(GameEventType.MultiCoinsCollected, ConfigurationManager.EconomyParameters.bigCoinsValue));
				break;
		}
		stateManager.GoalManager.TrackCollection(type);
	}

	private void CollectEffect(EffectType effect, float defaultValue)
	{
		SingletonManager.StateManager.TriggerEvent(new ValueEvent<EffectType, float>(GameEventType.CollectEffect, effect, Value(defaultValue)));
	}

	private float Value(float defaultValue)
	{
		return value > 0f ? value : defaultValue;
	}

	public override bool UpdateVanishing()
	{
		float progress = Mathf.Clamp01((Time.time - vanishStartTime) / vanishSeconds);
		Bird player = SingletonManager.Player;
		Vector3 target = player != null ? player.transform.position : vanishStartPosition;
		transform.position = Vector3.Lerp(vanishStartPosition, target, progress);
		transform.localScale = (prefab != null ? prefab.transform.localScale : Vector3.one) * (1f - progress);
		return progress >= 1f;
	}

	protected override bool CollectWhenDead()
	{
		return false;
	}
}
