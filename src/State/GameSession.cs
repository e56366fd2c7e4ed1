/*
 * Holds the player's per-run state: energy, special power charges, timed effects and replay
 * ghosts. InitializationCompleted sets up the bird and the ghosts; until it runs the physics
 * controller is null and Update does nothing. Each Update advances effects, drops expired ones,
 * drains the energy reported by the controller and samples the ghosts at the session time. Effects
 * come from pickups through EffectCollected or from spending a charge through SpecialPowerStarted,
 * and both go through StartEffect. Reset freezes the session and removes the ghosts.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace State
{
    public class GameSession
    {
        public enum GroundCollisionState
        {
            SoftDeath,
            GainingAltitude,
            Alive
        }

        public float timeToHeartAttack = float.NaN;

        public float hazardCollisionTimer;
		/// <summary>
		/// When a revival starts during SoftDeath this timer is passed to the revival effect; in
		/// any other state it receives 0.
		/// </summary>
		public float groundCollisionTimer;
        /// <summary>
        /// Holds at most one logic per effect type; triggering a type that is already active
        /// restarts it instead of adding another.
        /// </summary>
        private readonly IDictionary<EffectType, IEffectLogic> activeEffects = new Dictionary<EffectType, IEffectLogic>();
        public float energy;
        /// <summary>
        /// Makes the out-of-energy message fire only on the call where energy first reaches zero.
        /// </summary>
        bool wasOutOfEnergy;
        /// <summary>
        /// Limits the low-energy warning to one message per drop below 0.2; RestoreEnergy re-arms
        /// it.
        /// </summary>
        bool energyWarningTriggered;
        public bool capturedByBlackhole;
        EffectType speciality;
        public GroundCollisionState groundCollisionState = GroundCollisionState.Alive;
        PlayerPhysics.AbstractPhysicsController controller;
        /// <summary>
        /// Starts at 1 so EnergyWasLow reports false before any refill.
        /// </summary>
        float energyBeforeRefill = 1;
        private readonly Messenger messenger;

        public bool consumeEnergyDisabledForTutorial = false;

        public bool justFinishedStuntLevel;

        public GameSession(Messenger messenger)
        {
            energy = 1;
            this.messenger = messenger;
        }

        public bool OutOfEnergy
        {
            // Energy runs from 0 to 1; anything below 0.01 counts as empty.
            get { return energy < 0.01; }
        }

        public int specialPowerCount
        {
            get; private set;
        }

        public void AddSpecialPower(int count)
        {
            specialPowerCount += count;
        }

        /// <summary>
        /// Ghost bodies and name labels sit under these two roots so they can be hidden or
        /// destroyed together; the font and material are shared by every ghost name.
        /// </summary>
        Transform replayBirdsRoot;
        Transform birdNameRoot;
        Material birdNameMaterial;
        DynamicFont birdNameFont;

        DynamicFont playerNameFont;
        Material playerNameMaterial;

        /// <summary>
        /// Once Reset sets this, Update, ConsumeEnergy and EffectCollected return at once for the
        /// rest of this session object.
        /// </summary>
        bool resetTriggered;

        bool startScreamDone;

        /// <summary>
        /// InitializeBird must run first because it fetches the physics controller that Update and
        /// Boost effects rely on. The start sound is re-armed for the next Update.
        /// </summary>
        public void InitializationCompleted(ReplayBirdUserInterface replayBirdUserInterface)
        {
            InitializeBird();
            InitializeReplayBirds(replayBirdUserInterface);

            startScreamDone = false;
        }

        private void InitializeBird()
        {
            Bird player = SingletonManager.Player;

            // Power charges restart at the bird's speciality level each time this runs, including
            // after a rewind.
            speciality = player.speciality;
            specialPowerCount = player.specialityLevel;

            // Energy is not drained in tutorial levels while the coins tutorial is not completed.
            consumeEnergyDisabledForTutorial = SingletonManager.LevelManager.currentLevel.levelParameters.Identifier.levelType == LevelType.Tutorial
                && !SingletonManager.TutorialManager.IsTutorialCompleted(TutorialType.Coins);

            controller = SingletonManager.Player.GetComponent<PlayerPhysics.AbstractPhysicsController>();

            // In racing levels the player also gets a name label, set empty here, with its own
            // cached font and material.
            if (SingletonManager.LevelManager.currentLevel.levelParameters.levelType == LevelType.Racing)
            {
                GameObject playerName = UnityEngine.Object.Instantiate(SingletonManager.StateManager.MenuManager.playerNamePrefab) as GameObject;
                playerName.transform.parent = SingletonManager.StateManager.MenuManager.replayBirdUserInterface.replayBirdNameContainer.transform;
                playerName.transform.localScale = UnityEngine.Vector3.one;
                player.playerNameLabel = playerName.GetComponent<UILabel>();
                player.playerNameLabel.text = string.Empty;
                InitializeFont(ref player.playerNameLabel, ref playerNameFont, ref playerNameMaterial);
                playerName.GetComponent<ReplayBirdName>().birdTransform = player.transform;
            }
        }

        /// <summary>
        /// Reruns only the bird setup, which resets power charges and, in racing levels, creates
        /// another player name label; ghosts and active effects stay.
        /// </summary>
        public void ReinitializeWhenRewind()
        {
            InitializeBird();
        }

        /// <summary>
        /// Builds one ghost per active replay whose bird type has a mapping with a loadable prefab;
        /// replays without one get no ghost, so replayBirdsTransforms can be shorter than the
        /// replay list.
        /// </summary>
        private void InitializeReplayBirds(ReplayBirdUserInterface replayBirdUserInterface)
        {
            replayBirdsRoot = new GameObject("ReplayBirds").transform;
            birdNameRoot = new GameObject("BirdNames").transform;
            birdNameRoot.parent = replayBirdUserInterface.replayBirdNameContainer.transform;
            birdNameRoot.localScale = UnityEngine.Vector3.one;

            // Ghosts start hidden when the debug flag is set.
            HideReplayBirds(DebugManager.hideReplayGhosts);

            this.replayBirdsTransforms = new List<Transform>();

            ReplayManager.Replay[] replays = SingletonManager.ReplayManager.ActiveReplays;

            for (int i = 0; i < replays.Length; i ++)
            {
                ReplayManager.Replay replay = replays[i];

                foreach (BirdManager.BirdMapping mapping in SingletonManager.BirdManager.birds)
                {
                    if (mapping.type != replay.birdType)
                    {
                        continue;
                    }

                    GameObject birdPrefab = Resources.Load<GameObject>(mapping.prefabName);

                    if (birdPrefab == null)
                    {
                        continue;
                    }

                    GameObject playerBody = UnityEngine.Object.Instantiate(birdPrefab) as GameObject;

                    // Only the Mesh child is kept: it is moved under the ghost root before the
                    // rest of the instance is destroyed, and its name carries the replay index to
                    // tell ghosts apart.
                    Transform birdMesh = playerBody.transform.FindChildByName("Mesh");
                    birdMesh.parent = replayBirdsRoot;
                    birdMesh.name = replay.birdType + "_replay_" + i;

                    this.replayBirdsTransforms.Add(birdMesh);

                    ReplayBird replayBird = birdMesh.gameObject.AddComponent<ReplayBird>();
                    LookAtController lookatController = playerBody.GetComponent<LookAtController>();

                    Transform primaryHead = null;
                    Transform secondaryHead = null;

                    // Head transforms are read before the body is destroyed; either stays null
                    // when the look-at controller or its target is missing.
                    if (lookatController != null)
                    {
                        primaryHead = lookatController.headLookAtPrimary != null ? lookatController.headLookAtPrimary.transform : null;
                        secondaryHead = lookatController.headLookAtSecondary != null ? lookatController.headLookAtSecondary.transform : null;
                    }

                    EyeModifier replayEyeModifier = playerBody.GetComponent<EyeModifier>();

                    if (replayEyeModifier != null)
                    {
                        UnityEngine.Object.Destroy(replayEyeModifier.leftEye.gameObject);
                    }

                    // Unity defers Destroy to the end of the frame, and the mesh was already
                    // reparented, so it survives.
                    UnityEngine.Object.Destroy(playerBody);

                    GameObject playerName = (GameObject)UnityEngine.Object.Instantiate(replayBirdUserInterface.replayBirdNamePrefab.gameObject);
                    ReplayBirdName replayBirdName = playerName.GetComponent<ReplayBirdName>();
                    playerName.transform.parent = birdNameRoot;
                    playerName.transform.localScale = UnityEngine.Vector3.one;
                    UILabel nameLabel = playerName.GetComponent<UILabel>();
                    InitializeFont(ref nameLabel, ref birdNameFont, ref birdNameMaterial);
                    nameLabel.text = replay.playerName;
                    // The label follows the ghost mesh, which carries the ReplayBird component.
                    replayBirdName.birdTransform = replayBird.transform;

                    replayBird.Init(replay.birdType, primaryHead, secondaryHead, replayBirdName);

                    replay.StartReplay(replayBird);

                    // Stops at the first mapping that produced a ghost, so each replay gets at
                    // most one.
                    break;
                }
            }
        }

        /// <summary>
        /// Copies font atlas to the material of the label, so the text is shown correctly.
        /// </summary>
        /// <param name="uiLabel">Label</param>
        /// <param name="font">Cached font shared with some other copy of this label</param>
        /// <param name="material">Cached material shared with some other copy of this label</param>
        private void InitializeFont(ref UILabel uiLabel, ref DynamicFont font, ref Material material)
        {
            if (font == null)
            {
                material = new Material(uiLabel.material);
                font = FontManager.GetDynamicFont(uiLabel.trueTypeFont);
                font.RequestCharactersInTexture(".", 10, FontStyle.Normal);
                material.mainTexture = font.material.mainTexture;
            }

            uiLabel.material = material;
        }

        /// <summary>
        /// Example: energy 0.3 with a drain of 0.15 leaves 0.15 and sends the warning; a drain of
        /// 0.3 or more clamps to 0 and sends out-of-energy only if the previous call had not
        /// already.
        /// </summary>
        internal void ConsumeEnergy(float energyConsumption)
        {
            if (consumeEnergyDisabledForTutorial || resetTriggered)
            {
                return;
            }

            if (energyConsumption >= energy)
            {
                energy = 0;
                if (!wasOutOfEnergy)
                {
                    messenger.EnergyUpdated(EnergyUpdateType.OutOfEnergy);
                }
                wasOutOfEnergy = true;
            }
            else
            {
                wasOutOfEnergy = false;
                energy -= energyConsumption;

                if (!energyWarningTriggered && energy < 0.2f)
                {
                    messenger.EnergyUpdated(EnergyUpdateType.Warning);
                    energyWarningTriggered = true;
                }
            }
        }

        /// <summary>
        /// Reads the level saved by the latest RestoreEnergy, not the current energy.
        /// </summary>
        public bool EnergyWasLow()
        {
            return energyBeforeRefill < 0.25f;

        }

        /// <summary>
        /// Example: 0.9 plus 0.3 caps at 1, while energyBeforeRefill keeps 0.9.
        /// </summary>
        public void RestoreEnergy(float amount)
        {
            energyBeforeRefill = energy;
            energy = Mathf.Min(1, energy + amount);
            energyWarningTriggered = false;
        }

        /// <summary>
        /// Pickups start their effect without spending a power charge.
        /// </summary>
        public void EffectCollected(EffectType effectType, float value)
        {
            if (resetTriggered)
            {
                return;
            }
            StartEffect(effectType, false, value);
        }

        /// <summary>
        /// Returns 0 when the speciality effect is not active.
        /// </summary>
        public float GetSpecialPowerRelativeTimeLeft()
        {
            IEffectLogic logic;
            if (activeEffects.TryGetValue(speciality, out logic))
            {
                return logic.relativeTimeLeft;
            }
            return 0;
        }

        /// <summary>
        /// Each speciality passes its own value to its effect logic. Types that fall to the default
        /// pass -1; Boost reads its duration from the controller and ExtraEnergy takes no value, so
        /// -1 is unused for them.
        /// </summary>
        public void SpecialPowerStarted()
        {
            switch (speciality)
            {
                case EffectType.Shield:
                    StartEffect(speciality, true, 7);
                    break;
                case EffectType.Teleport:
                    StartEffect(speciality, true, 45);
                    break;
                case EffectType.SuperMagnet:
                    StartEffect(speciality, true, 5);
                    break;
                case EffectType.SlowMotion:
                    StartEffect(speciality, true, 8);
                    break;
                case EffectType.Revival:
                    StartEffect(speciality, true, 2);
                    break;
                default:
                    StartEffect(speciality, true, -1);
                    break;
            }
        }

        /// <summary>
        /// A black hole capture blocks every effect, picked up or spent. Spending needs a charge
        /// and plays the success sound except for Revival. An effect already running is restarted
        /// without its new value; otherwise its logic is created, initialized, stored and recorded
        /// as started in the replay. Types outside the switch throw.
        /// </summary>
        private void StartEffect(EffectType effectType, bool consumePower, float value)
        {
            // BlackHoles block the speciality from working
            if (capturedByBlackhole)
            {
                return;
            }

            if (consumePower)
            {
                if (specialPowerCount <= 0)
                {
                    return;
                }

                specialPowerCount--;

                Bird player = SingletonManager.Player;
                if (player != null && effectType != EffectType.Revival)
                {
                    player.Talk(BirdSoundType.Success);
                }
            }

            IEffectLogic logic;
            if (activeEffects.TryGetValue(effectType, out logic))
            {
                logic.Restart();
            }
            else {
                switch (effectType) {
                   case EffectType.Boost:
                        logic = new BoostEffectLogic(controller.boostDuration);
                        break;
                    case EffectType.Shield:
                        logic = new ShieldEffectLogic(value);
                        break;
                    case EffectType.SlowMotion:
                        logic = new SlowMotionEffectLogic(value);
                        break;
                    case EffectType.SuperMagnet:
                        logic = new SuperMagnetEffectLogic(value);
                        break;
                    case EffectType.Teleport:
                        logic = new TeleportEffectLogic(value);
                        break;
                    case EffectType.ExtraEnergy:
                        logic = new ExtraEnergyEffectLogic();
                        break;
                    case EffectType.Revival:
                        logic = new RevivalEffectLogic(value, groundCollisionState == GroundCollisionState.SoftDeath ? groundCollisionTimer : 0);
                        break;
                    default:
                        throw new Exception("Unknown effect type: " + effectType);
                }
                logic.Initialize(SingletonManager.Player, messenger);
                activeEffects.Add(effectType, logic);
                SetReplayEffect(effectType, true);
            }
        }

        /// <summary>
        /// Filled by UpdateEffects and removed from the dictionary by RemoveExpiredEffects, because
        /// the dictionary cannot be changed while it is being enumerated.
        /// </summary>
        List<EffectType> expiredEffects = new List<EffectType>();

        public void Update()
        {
            if (controller == null || resetTriggered)
            {
                return;
            }

            // Expired effects are removed in the same update that detected them, before energy is
            // drained.
            UpdateEffects();

            RemoveExpiredEffects();

            float energyConsumption = controller.CollectEnergyConsumption();

            ConsumeEnergy(energyConsumption);

            UpdateReplayBirds();

            // The start sound plays on the first update after initialization once a player exists.
            if (!startScreamDone && SingletonManager.Player != null)
            {
                SingletonManager.Player.Talk(BirdSoundType.Success);
                startScreamDone = true;
            }
        }

        /// <summary>
        /// The list is cleared only at the start of UpdateEffects, so a second call without an
        /// update removes nothing new.
        /// </summary>
        private void RemoveExpiredEffects()
        {
            for (int i = 0; i < expiredEffects.Count; ++i)
            {
                activeEffects.Remove(expiredEffects[i]);
            }
        }

        /// <summary>
        /// Notifies every effect of a collision, then updates and removes those that expired, so
        /// effects ended by the collision are gone when this returns.
        /// </summary>
        public void RemoveActiveEffects()
        {
            if (activeEffects.Count > 0)
            {
                foreach (var kvp in activeEffects)
                {
                    IEffectLogic logic = kvp.Value;
                    logic.OnCollision();
                }
            }

            UpdateEffects();

            RemoveExpiredEffects();
        }

        private void UpdateEffects()
        {
            expiredEffects.Clear();
            foreach (var kvp in activeEffects)
            {
                IEffectLogic logic = kvp.Value;
                logic.Update();
                if (logic.expired)
                {
                    expiredEffects.Add(kvp.Key);
                    SetReplayEffect(kvp.Key, false);
                }
            }
        }

        /// <summary>
        /// Only the listed types are recorded for replays; others such as ExtraEnergy are ignored.
        /// </summary>
        private void SetReplayEffect(EffectType effectType, bool isActive)
        {
            float time = SingletonManager.StateManager.TimeSpentInGameSession;

            switch (effectType)
            {
                case EffectType.Boost: SingletonManager.ReplayManager.RecordEffectState(ReplayManager.ReplayEffectType.Boost, time, isActive); break;
                case EffectType.Shield: SingletonManager.ReplayManager.RecordEffectState(ReplayManager.ReplayEffectType.Shield, time, isActive); break;
                case EffectType.SlowMotion: SingletonManager.ReplayManager.RecordEffectState(ReplayManager.ReplayEffectType.SlowMotion, time, isActive); break;
                case EffectType.SuperMagnet: SingletonManager.ReplayManager.RecordEffectState(ReplayManager.ReplayEffectType.SuperMagnet, time, isActive); break;
                case EffectType.Teleport: SingletonManager.ReplayManager.RecordEffectState(ReplayManager.ReplayEffectType.Teleport, time, isActive); break;
                case EffectType.Revival: SingletonManager.ReplayManager.RecordEffectState(ReplayManager.ReplayEffectType.Revival, time, isActive); break;
            }
        }

        /// <summary>
        /// Returns true when the collision is absorbed, by god mode or by the first effect that
        /// prevents it. Otherwise every active effect is told of the collision and false is
        /// returned.
        /// </summary>
        public bool HandleCollision()
        {
            if (DebugManager.godMode)
            {
                return true;
            }

            foreach (var logic in activeEffects.Values)
            {
                if (logic.PreventCollision())
                {
                    return true;
                }
            }

            foreach (var logic in activeEffects.Values)
            {
                logic.OnCollision();
            }
            return false;
        }

        /// <summary>
        /// Runs only once a ghost name has set up the shared font and material, so without ghosts
        /// no replay is sampled. The font texture is copied again each update, and shaders get the
        /// player's clip position and the clip-space length of 20 world units to the right as the
        /// ghost name fade distance.
        /// </summary>
        private void UpdateReplayBirds()
        {
            if (birdNameMaterial == null || birdNameFont == null)
            {
                return;
            }

            birdNameMaterial.mainTexture = birdNameFont.material.mainTexture;

            Camera mainCamera = SingletonManager.MainCamera;
            Matrix4x4 worldToClipMatrix = mainCamera.projectionMatrix * mainCamera.worldToCameraMatrix;
            Vector3 playerPosition = SingletonManager.Player.transform.position;
            Vector3 playerClipPosition = worldToClipMatrix.MultiplyPoint(playerPosition);
            Vector3 playerRightPlus3Clip = worldToClipMatrix.MultiplyPoint(playerPosition + Vector3.right * 20);
            Shader.SetGlobalVector("_ActivePlayerClipPosition", playerClipPosition);
            Shader.SetGlobalFloat("_GhostNameFadeOutDistance", Vector3.Distance(playerRightPlus3Clip, playerClipPosition));

            ReplayManager.Replay[] replays = SingletonManager.ReplayManager.ActiveReplays;

            for (int i = 0; i < replays.Length; i ++)
            {
                replays[i].SampleReplay(SingletonManager.StateManager.TimeSpentInGameSession);
            }
        }

        /// <summary>
        /// Ends every active replay and destroys both ghost roots; does nothing if ghosts were
        /// never built.
        /// </summary>
        public void KillReplayBirds()
        {
            if (replayBirdsRoot == null)
            {
                return;
            }

            foreach (ReplayManager.Replay replay in SingletonManager.ReplayManager.ActiveReplays)
            {
                replay.EndReplay();
            }

            UnityEngine.Object.Destroy(replayBirdsRoot.gameObject);
            UnityEngine.Object.Destroy(birdNameRoot.gameObject);
        }

        public void HideReplayBirds(bool hide)
        {
            if (replayBirdsRoot != null)
            {
                replayBirdsRoot.gameObject.SetActive(!hide);
                birdNameRoot.gameObject.SetActive(!hide);
            }
        }

        /// <summary>
        /// Ghost mesh transforms in replay order, one per ghost actually built.
        /// </summary>
        public List<Transform> replayBirdsTransforms;

        /// <summary>
        /// Freezes the session before removing the ghosts; see resetTriggered.
        /// </summary>
        public void Reset()
        {
            resetTriggered = true;
            KillReplayBirds();
        }

        public bool IsEffectActive(EffectType effect)
        {
            return activeEffects.ContainsKey(effect);
        }
    }
}
