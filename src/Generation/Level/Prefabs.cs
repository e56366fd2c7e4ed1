/*
 * Holds one prefab reference per spawnable level object, from coins, power-ups and hazards to the
 * ice and pillar cube pieces, as a serializable set. The copying constructor builds a per-world
 * set from a template plus a WorldSettings asset. ToArray flattens the references so the level
 * loader can warm up its object pool before generation.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Generation.Level
{
	[System.Serializable]
	public class Prefabs
	{
		public GameObject coin;

		public GameObject bigCoin;

		public GameObject boost;

		public GameObject shield;

		public GameObject slowMotion;

		public GameObject superMagnet;

		public GameObject teleport;

		public GameObject airbomb;

		public GameObject homingbomb;

		public GameObject energy;

		public GameObject key;

		public GameObject windGenerator;

		public GameObject milestone;

		public GameObject checkpoint;

		public GameObject poisonSprayer;

		public GameObject rollingHazard;

		public GameObject blackHole;

		public GameObject balloon;

		public GameObject terrainHitEffect;

		public GameObject finishLine;

		/// <summary>
		/// Ice and pillar cubes each have a container plus soft, hard and matching end pieces, and
		/// both groups are copied and listed the same way.
		/// </summary>
		public GameObject iceCubeContainer;
		public GameObject iceCubeSoft;
		public GameObject iceCubeSoftEnd;
		public GameObject iceCubeHard;
		public GameObject iceCubeHardEnd;

		public GameObject pillarCubeContainer;
		public GameObject pillarCubeSoft;
		public GameObject pillarCubeSoftEnd;
		public GameObject pillarCubeHard;
		public GameObject pillarCubeHardEnd;
		
		public Prefabs()
		{
		}

		/// <summary>
		/// Copies every template reference except four. terrainHitEffect is always taken from
		/// overrides.hitEffect, even when that is null. windGenerator, milestone and rollingHazard
		/// use the world's asset only when it is set, and fall back to the template otherwise.
		/// </summary>
		public Prefabs(Prefabs template, WorldSettings overrides)
		{
			this.coin = template.coin;
			this.bigCoin = template.bigCoin;
			this.boost = template.boost;
			this.shield = template.shield;
			this.slowMotion = template.slowMotion;
			this.superMagnet = template.superMagnet;
			this.teleport = template.teleport;
			this.airbomb = template.airbomb;
			this.homingbomb = template.homingbomb;
			this.energy = template.energy;
			this.key = template.key;
			this.balloon = template.balloon;
			this.terrainHitEffect = overrides.hitEffect;
			this.windGenerator = ((overrides.windGenerator != null) ? overrides.windGenerator : template.windGenerator);
			this.milestone = ((overrides.milestone != null) ? overrides.milestone : template.milestone);
			this.checkpoint = template.checkpoint;
			this.poisonSprayer = template.poisonSprayer;
			this.rollingHazard = ((overrides.rollingHazard != null) ? overrides.rollingHazard : template.rollingHazard);
			this.blackHole = template.blackHole;

			this.iceCubeContainer = template.iceCubeContainer;
			this.iceCubeSoft = template.iceCubeSoft;
			this.iceCubeSoftEnd = template.iceCubeSoftEnd;
			this.iceCubeHard = template.iceCubeHard;
			this.iceCubeHardEnd = template.iceCubeHardEnd;

			this.pillarCubeContainer = template.pillarCubeContainer;
			this.pillarCubeSoft = template.pillarCubeSoft;
			this.pillarCubeSoftEnd = template.pillarCubeSoftEnd;
			this.pillarCubeHard = template.pillarCubeHard;
			this.pillarCubeHardEnd = template.pillarCubeHardEnd;
			
			this.finishLine = template.finishLine;
		}

		/// <summary>
		/// Despite the name, this returns a fresh GameObject array in declaration order. It has 29
		/// entries and leaves out terrainHitEffect, so that prefab is not warmed up through this
		/// list. Unset fields appear as null entries rather than being skipped.
		/// </summary>
		public IEnumerable<GameObject> ToArray()
		{
			return new GameObject[]
			{
				this.coin,
				this.bigCoin,
				this.boost,
				this.shield,
				this.slowMotion,
				this.superMagnet,
				this.teleport,
				this.airbomb,
				this.homingbomb,
				this.energy,
				this.key,
				this.windGenerator,
				this.milestone,
				this.checkpoint,
				this.poisonSprayer,
				this.rollingHazard,
				this.blackHole,
				this.balloon,
				this.finishLine,

				this.iceCubeContainer,
				this.iceCubeSoft,
				this.iceCubeSoftEnd,
				this.iceCubeHard,
				this.iceCubeHardEnd,

				this.pillarCubeContainer,
				this.pillarCubeSoft,
				this.pillarCubeSoftEnd,
				this.pillarCubeHard,
				this.pillarCubeHardEnd,
			};
		}
	}
}
