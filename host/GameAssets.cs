// The assets that Unity's editor would have saved with the game, built in code while EngineHost.CreatingAssets: the
// GameLogic prefabs that SingletonManager spawns, StateManager's ScriptableObjects, the birds, the levels and the
// settings they share. Each gets the components and values that the game's code looks up or reads, and no more.
using System.Collections.Generic;
using Generation;
using Performance;
using PlayerPhysics;
using State;
using UnityEngine;

static class GameAssets
{
    public static readonly BirdType[] PlayableBirds =
    {
        BirdType.Franky, BirdType.Frida, BirdType.Brainy, BirdType.Ramses, BirdType.PinkBat, BirdType.Rocky, BirdType.Dragon, BirdType.Phoenix
    };

    static readonly EffectType[] BirdSkills =
    {
        EffectType.Boost, EffectType.ExtraEnergy, EffectType.Teleport, EffectType.SlowMotion, EffectType.SuperMagnet, EffectType.Shield, EffectType.Boost, EffectType.Revival
    };

    public static readonly World[] Worlds = { World.Tropic, World.Mountains, World.Arctic, World.Desert, World.Caves };

    public static void Build()
    {
        EngineHost.CreatingAssets = true;
        try
        {
            Fonts();
            Levels();
            Birds();
            GhostExtras();
            GameLogic();
        }
        finally
        {
            EngineHost.CreatingAssets = false;
        }
    }

    static T Prefab<T>(string path, string tag = "Untagged") where T : Component
    {
        var go = new GameObject(path.Substring(path.LastIndexOf('/') + 1)) { tag = tag };
        T component = Wiring.Serialized(go.AddComponent<T>());
        Resources.Register(path, go);
        return component;
    }

    static T Asset<T>(string name) where T : ScriptableObject, new()
    {
        return Wiring.Serialized(new T { name = name });
    }

    static void GameLogic()
    {
        Prefab<LevelManager>("GameLogic/LevelManager", "LevelManager");
        var camera = Prefab<Camera>("GameLogic/MainCamera", "MainCamera");
        camera.fieldOfView = FollowPlayer.MainCameraDefaultFieldOfView;
        Wiring.Serialized(camera.gameObject.AddComponent<SmartZoom>());
        var follow = Wiring.Serialized(camera.gameObject.AddComponent<FollowPlayer>());
        follow.targetCamera = camera.transform;
        // Tuning: the lookahead (times the zoom's distance factor and the screen's aspect) keeps the bird in the left
        // third of the view, and follows a change of heading within about a second.
        follow.minimumLookahead = 0.5f;
        follow.maximumLookahead = 1.5f;
        follow.reactionSpeed = 1f;
        // A multiplier of the default field of view: the start's close-up opens to the normal view.
        follow.startFieldOfView = new AnimationCurve(new Keyframe(0f, 0.8f, 0f, 0f), new Keyframe(1f, 1f, 0f, 0f));
        Prefab<PoolManager>("GameLogic/PoolManager", "PoolManager");
        StateManager stateManager = Prefab<StateManager>("GameLogic/StateManager", "StateManager");
        stateManager.economyParameters = Economy();
        stateManager.mapDataParameters = Map();
        stateManager.progressionParameters = Asset<ProgressionParameters>("ProgressionParameters");
        stateManager.specialSkillParameters = Skills();
        stateManager.achievementsDefinitions = Asset<AchievementsDefinitions>("AchievementsDefinitions");
        var birdManager = Prefab<BirdManager>("GameLogic/BirdManager", "BirdManager");
        foreach (BirdType bird in PlayableBirds)
            birdManager.birds.Add(new BirdManager.BirdMapping { type = bird, prefabName = "Birds/" + bird });
        Prefab<ParallaxManager2>("GameLogic/ParallaxManager", "ParallaxManager");
        Prefab<TimeManager>("GameLogic/TimeManager", "TimeManager");
        Prefab<PerformanceManager>("GameLogic/PerformanceManager");
        Prefab<TutorialManager>("GameLogic/TutorialManager").tutorialsEnabled = true;
        Prefab<FyberSDKManager>("GameLogic/FyberSDKManager");
        Prefab<SingletonManager>("GameLogic/SingletonManager");
    }

    // The fonts that each script's marker font stands for.
    static void Fonts()
    {
        var fonts = Asset<FontSubstitutionSettings>("FontSubstitutionSettings");
        foreach (System.Reflection.FieldInfo field in typeof(FontSubstitutionSettings).GetFields())
            field.SetValue(fonts, field.FieldType == typeof(Font) ? (object)new Font { name = field.Name } : new FreetypeFont());
        Resources.Register("FontSubstitutionSettings", fonts);
    }

    static EconomyParameters Economy()
    {
        var economy = Asset<EconomyParameters>("EconomyParameters");
        // The economy's own JSON form, as the server would send it. Tuning: the special skill's first charge costs one
        // key, what a first flight brings home.
        for (int i = 0; i < PlayableBirds.Length; i++)
        {
            economy.birdParameters.Add(new EconomyParameters.BirdEconomyParameters(new JSONObject(string.Format(
                "{{\"birdType\":\"{0}\",\"birdPrice\":{1},\"basicParameter\":{{\"upgradeCount\":5,\"pricePoints\":[10,100,250,500,1000]}}," +
                "\"specialityParameter\":{{\"upgradeCount\":5,\"startingPrice\":1,\"firstIncrement\":1,\"cumulativeIncrement\":1}}}}",
                PlayableBirds[i], i == 0 ? 0 : 5 * i))));
        }
        for (int i = 0; i < Worlds.Length; i++)
        {
            economy.levelParameters.Add(new EconomyParameters.LevelEconomyParameters(new JSONObject(string.Format(
                "{{\"world\":\"{0}\",\"priceEndlessLevel\":{1},\"xpLevelToUnlockEndlessLevel\":{2},\"initialTargetDistance\":500,\"targetIncreaseDistance\":250}}",
                Worlds[i], 100 * i, 2 * i))));
        }
        return economy;
    }

    static SpecialSkillParameters Skills()
    {
        var skills = Asset<SpecialSkillParameters>("SpecialSkillParameters");
        var infos = new List<SpecialSkillInfo>();
        var birds = new List<BirdSpecialSkill>();
        for (int i = 0; i < PlayableBirds.Length; i++)
        {
            if (!infos.Exists(info => info.specialSkill == BirdSkills[i]))
                infos.Add(new SpecialSkillInfo { specialSkill = BirdSkills[i], skillSymbolName = BirdSkills[i].ToString(), color = Color.white });
            birds.Add(new BirdSpecialSkill { bird = PlayableBirds[i], specialSkill = BirdSkills[i] });
        }
        skills.specialSkills = infos.ToArray();
        skills.birdSkills = birds.ToArray();
        return skills;
    }

    // One area of the map for each world: its endless level and its challenge levels (stunt and race).
    static MapData Map()
    {
        var map = Asset<MapData>("MapData");
        map.mapVersion = "1";
        for (int i = 0; i < Worlds.Length; i++)
        {
            var area = Wiring.Serialized(new MapData.MapArea { areaCamera = new Rect(i * 100f, 0f, 100f, 100f) });
            area.mainLevel = Location(Worlds[i] + "_Endless", i, 0);
            area.stuntLevels.Add(Location(Worlds[i] + "_Stunt1", i, 1));
            area.stuntLevels.Add(Location(Worlds[i] + "_Race1", i, 2));
            area.stuntLevels.Add(Location(Worlds[i] + "_Stunt2", i, 3));
            map.levels.Add(area);
        }
        return map;
    }

    static MapData.MapLocationParameters Location(string level, int area, int index)
    {
        return Wiring.Serialized(new MapData.MapLocationParameters { levelName = level, location = new Vector3(area * 100f + index * 20f, 10f * index, 0f) });
    }

    static void Levels()
    {
        CommonSettings();
        // The coins that the coins tutorial points at, in the end tunnel (past 560) on the way down to the energy bubble.
        Place(Level("Tutorial", World.Tropic, LevelType.Tutorial, 1), BandAidType.Coin, 584f, 31f, 600f, 26f, 616f, 21f, 632f, 26f);
        for (int i = 0; i < Worlds.Length; i++)
        {
            LevelParameters endless = Level(Worlds[i] + "_Endless", Worlds[i], LevelType.Endless, 10 + i);
            if (i == 0)
            {
                // Placed by hand near the start: power-ups high up along a steep climb, with a black hole where the
                // climb stalls and falls back; bombs across a held level flight; a poison sprayer under a shallow dive; two
                // big coins (50 coins, what the game over panel's coin doubler asks for) on the dive after a short climb.
                Place(endless, BandAidType.Shield, 115f, 65.4f);
                Place(endless, BandAidType.SlowMotion, 135f, 69.9f);
                Place(endless, BandAidType.Teleport, 186f, 120.5f);
                Place(endless, BandAidType.SuperMagnet, 228f, 173.3f);
                Place(endless, BandAidType.Coin, 236f, 160f, 240f, 156f);
                Place(endless, BandAidType.Energy, 245f, 149f);
                Place(endless, BandAidType.BlackHole, 246.5f, 128f);
                Place(endless, BandAidType.Bombs, 168f, 16.5f);
                Place(endless, BandAidType.Poison, 120f, 0f);
                Place(endless, BandAidType.BigCoin, 206f, 25f, 215f, 17f);
            }
            LevelParameters stunt = Level(Worlds[i] + "_Stunt1", Worlds[i], LevelType.Stunt, 20 + i,
                new GoalDefinition { type = GoalType.ReachFinishLine },
                new GoalDefinition { type = GoalType.CollectAllItems, itemType = BandAidType.Coin },
                new GoalDefinition { type = GoalType.FinishWithinTime, seconds = 40f });
            // Its coins, placed by hand along a steady climb, but the last one low over the ground.
            Place(stunt, BandAidType.Coin, 200f, 32f, 300f, 40f, 400f, 48f, 500f, 5f);
            Level(Worlds[i] + "_Race1", Worlds[i], LevelType.Racing, 30 + i, new GoalDefinition { type = GoalType.FinishWithinTime, seconds = 60f });
            Level(Worlds[i] + "_Stunt2", Worlds[i], LevelType.Stunt, 40 + i,
                new GoalDefinition { type = GoalType.ReachFinishLine },
                new GoalDefinition { type = GoalType.AvoidGround },
                new GoalDefinition { type = GoalType.FinishWithinTime, seconds = 50f });
        }
    }

    // A level as the level designers save it: a LevelInstance with its parameters and its areas as children.
    static LevelParameters Level(string name, World world, LevelType type, int seed, params GoalDefinition[] goals)
    {
        var level = Prefab<LevelInstance>("Levels/" + name);
        LevelParameters parameters = level.levelParameters;
        parameters.levelName = name;
        parameters.world = world;
        parameters.levelType = type;
        parameters.version = GameProgress.LevelVersionJune2015;
        parameters.seed = seed;
        parameters.mission = new LevelMissionDefinition { goals = goals };
        parameters.energyParameters.enabled = parameters.keyParameters.enabled = parameters.boostParameters.enabled = true;
        // A challenge level's coins are those placed by hand.
        parameters.groundCoinParameters.enabled = parameters.islandCoinParameters.enabled = type == LevelType.Endless || type == LevelType.Tutorial;
        if (type == LevelType.Endless)
            parameters.checkpointPositions.AddRange(new[] { 500, 750, 1000, 1250 });
        else if (type != LevelType.Tutorial)
            parameters.finishLine = new Vector2(600f, 0f);
        Hazards(parameters, world);
        var area = new GameObject("Area").AddComponent<AreaDefinition>();
        area.areaDefinitionData.type = AreaTypeTag.TypeA;
        // Tuning: the tutorial's cave descends, as the hand-made tutorial level did, to its energy bubble at (675, -103)
        // (EnergyTutorial), some 15 units over the ground there.
        area.areaDefinitionData.ascensionWithDelta = new DeltableParam(type == LevelType.Tutorial ? -0.175f : 0.05f, 0);
        area.areaDefinitionData.generators.Add(new GeneratorDefinition { enabled = true, wavelength = new GeneratorParamDelta(60, 0, false) });
        area.areaDefinitionData.islandParameters.enabled = type != LevelType.Tutorial;
        // The tutorial flies through a cave, 50 high, above the bird's start: its rewind puts the bird back between
        // ground and ceiling.
        area.areaDefinitionData.ceilingParameters.enabled = type == LevelType.Tutorial;
        area.areaDefinitionData.ceilingParameters.caveHeight = 20f;
        area.areaDefinitionData.ceilingParameters.generatorLift = 30f;
        area.transform.parent = level.transform;
        area.areaDefinitionData.iceCubeObstacleParameters.enabled = world == World.Arctic;
        area.areaDefinitionData.pillarParameters.enabled = world == World.Arctic || world == World.Caves;
        return parameters;
    }

    // The hazards each world adds at random (the Tropic has none): rolling rocks and bombs in the mountains, ice cubes
    // and pillars in the arctic (the area's), poison and black holes in the desert, bombs, pillars and black holes in
    // the caves.
    static void Hazards(LevelParameters level, World world)
    {
        level.bushParameters.enabled = world == World.Mountains;
        level.airbombParameters.enabled = world == World.Mountains || world == World.Caves;
        level.poisonSprayerParameters.enabled = world == World.Desert;
        level.blackHoleParameters.enabled = world == World.Desert || world == World.Caves;
    }

    // Items placed by hand (band-aids): pairs of x and height above the ground there.
    static void Place(LevelParameters level, BandAidType type, params float[] places)
    {
        for (int i = 0; i + 1 < places.Length; i += 2)
            level.customizationData.Add(new BandAid { type = type, x = places[i], height = places[i + 1] });
    }

    // Levels/CommonSettings: every item the levels place, each poolable, and each world's look.
    static void CommonSettings()
    {
        var settings = Asset<CommonLevelSettings>("CommonSettings");
        Generation.Level.Prefabs prefabs = settings.prefabs;
        prefabs.coin = Item<CoinCollectible>("Coin", AbstractCollectible.Type.Coin);
        prefabs.coin.AddComponent<SimpleAnimator>();
        prefabs.bigCoin = Item<GenericCollectible>("BigCoin", AbstractCollectible.Type.BigCoin);
        prefabs.boost = Item<GenericCollectible>("Boost", AbstractCollectible.Type.Boost);
        prefabs.shield = Item<GenericCollectible>("Shield", AbstractCollectible.Type.Shield);
        prefabs.slowMotion = Item<GenericCollectible>("SlowMotion", AbstractCollectible.Type.SlowMotion);
        prefabs.superMagnet = Item<GenericCollectible>("SuperMagnet", AbstractCollectible.Type.SuperMagnet);
        prefabs.teleport = Item<GenericCollectible>("Teleport", AbstractCollectible.Type.Teleport);
        prefabs.energy = Item<GenericCollectible>("Energy", AbstractCollectible.Type.Energy);
        // The energy tutorial loads its bubble by itself.
        Resources.Register("Energy", prefabs.energy);
        prefabs.key = Item<GenericCollectible>("Key", AbstractCollectible.Type.Key);
        prefabs.balloon = Item<GenericCollectible>("Balloon", AbstractCollectible.Type.Balloon);
        prefabs.checkpoint = Checkpoint("Checkpoint");
        prefabs.finishLine = Checkpoint("FinishLine");
        prefabs.milestone = Poolable<Milestone>("Milestone", 1);
        prefabs.windGenerator = Poolable<Wind>("Wind", 1);
        // The hazards: triggers on layer Hazard that leave a blast when they go off.
        GameObject blast = Poolable<ParticleSystem>("Blast", 0);
        prefabs.airbomb = prefabs.homingbomb = Hazard<Airbomb>("Airbomb", blast, new Vector3(2f, 2f, 2f));
        prefabs.rollingHazard = Hazard<RollingHazard>("RollingHazard", blast, Vector3.one);
        prefabs.blackHole = Hazard<BlackHole>("BlackHole", blast, new Vector3(4f, 4f, 4f));
        // A sprayer on the ground and its spray, 16 units up (tuning: it reaches a bird diving low over it).
        prefabs.poisonSprayer = Hazard<PoisonSprayer>("PoisonSprayer", blast, new Vector3(2f, 16f, 4f));
        prefabs.poisonSprayer.GetComponent<BoxCollider>().center = new Vector3(0f, 8f, 0f);
        // Rows of cubes: the soft ones break as the bird flies through, the hard ones throw it back.
        prefabs.iceCubeContainer = Cubes(IceCubeData.CubeSize, blast, out prefabs.iceCubeSoft, out prefabs.iceCubeSoftEnd, out prefabs.iceCubeHard, out prefabs.iceCubeHardEnd);
        prefabs.pillarCubeContainer = Cubes(PillarCubeData.CubeSize, blast, out prefabs.pillarCubeSoft, out prefabs.pillarCubeSoftEnd, out prefabs.pillarCubeHard, out prefabs.pillarCubeHardEnd);
        prefabs.iceCubeContainer.AddComponent<Rotater>();
        GameObject element = Poolable<SpriteRenderer>("ParallaxElement", 0);
        element.GetComponent<SpriteRenderer>().sharedMaterial = new Material((Shader)null) { name = "Sprites-Default" };
        foreach (World world in Worlds)
        {
            var look = Asset<WorldSettings>(world + "Settings");
            look.world = world;
            look.playlistName = world.ToString();
            look.parallax = Parallax(world, element);
            look.groundRendering.wallMaterial = new Material((Shader)null) { name = world + "Wall" };
            look.groundRendering.surfaceMaterial = new Material((Shader)null) { name = world + "Surface" };
            look.groundRendering.surfaceFogMaterial = new Material((Shader)null) { name = world + "Fog" };
            look.hitEffect = Poolable<TerrainHitParticles>(world + "HitEffect", 0);
            settings.worldSettings.Add(look);
        }
        Resources.Register("Levels/CommonSettings", settings);
    }

    // A world's background: far mountains and nearer hills, each a row of sprites (a 256 by 128 texture at 100 pixels a
    // unit), scaled up and raised above the lowest ground under them the further back their layer.
    static ParallaxDefinition Parallax(World world, GameObject element)
    {
        var parallax = Asset<ParallaxDefinition>(world + "Parallax");
        parallax.elementPrefab = element;
        parallax.layers = new List<LayerDefinition>();
        foreach (var layer in new[] { ("Far", 80f), ("Near", 30f) })
        {
            var sprite = Sprite.Create(new Texture2D(256, 128), new Rect(0f, 0f, 256f, 128f), new Vector2(0.5f, 0.5f), 100f);
            sprite.name = world + layer.Item1;
            parallax.layers.Add(new LayerDefinition
            {
                name = layer.Item1,
                baseTransform = new Vector3(0f, 0f, layer.Item2),
                elements = new List<ElementDefinition> { new ElementDefinition { sprite = sprite, yRange = new Range(0f, 4f), rightPadding = 2f } }
            });
        }
        return parallax;
    }

    // A sign on the ground with its laser, a trigger that reaches far above the ground, across the bird's flight.
    static GameObject Checkpoint(string name)
    {
        GameObject marker = Poolable<CheckpointMarker>(name, 2);
        GameObject laser = marker.GetComponent<CheckpointMarker>().laser;
        laser.AddComponent<CheckpointLaser>();
        laser.transform.localPosition = new Vector3(0f, 150f, 0f);
        var beam = laser.AddComponent<BoxCollider>();
        beam.isTrigger = true;
        beam.size = new Vector3(1f, 400f, 10f);
        return marker;
    }

    static GameObject Hazard<T>(string name, GameObject blast, Vector3 size) where T : Hazard
    {
        GameObject hazard = Poolable<T>(name, 0);
        hazard.layer = LayerMask.NameToLayer("Hazard");
        var trigger = hazard.AddComponent<BoxCollider>();
        trigger.isTrigger = true;
        trigger.size = size;
        hazard.GetComponent<T>().explosionEffect = blast;
        return hazard;
    }

    static GameObject Cubes(Vector2 size, GameObject blast, out GameObject soft, out GameObject softEnd, out GameObject hard, out GameObject hardEnd)
    {
        soft = Cube("SoftCube", size, blast, false);
        softEnd = Cube("SoftCube", size, blast, false);
        hard = Cube("HardCube", size, blast, true);
        hardEnd = Cube("HardCube", size, blast, true);
        GameObject container = Poolable<CubeContainer>("CubeRow", 0);
        container.GetComponent<CubeContainer>().explosionEffect = blast;
        return container;
    }

    static GameObject Cube(string kind, Vector2 size, GameObject blast, bool dangerous)
    {
        GameObject cube = Hazard<ObstacleCube>(kind, blast, new Vector3(size.x, size.y, 4f));
        cube.tag = kind;
        cube.GetComponent<ObstacleCube>().dangerous = dangerous;
        return cube;
    }

    static GameObject Item<T>(string name, AbstractCollectible.Type type) where T : GenericCollectible
    {
        GameObject item = Poolable<T>(name, 0);
        item.GetComponent<T>().type = type;
        item.AddComponent<SpriteRenderer>();
        item.AddComponent<BoxCollider>().isTrigger = true;
        return item;
    }

    static GameObject Poolable<T>(string name, int depth) where T : Component
    {
        var item = new GameObject(name);
        T component = item.AddComponent<T>();
        // A text in the world is drawn by the renderer beside it.
        Wiring.Children(component, depth, null, null, (field, child) =>
        {
            if (child.GetComponent<TextMesh>() != null)
                child.AddComponent<MeshRenderer>();
        });
        if (!(component is Poolable))
            item.AddComponent<Poolable>();
        return item;
    }

    // A bird as its prefab is saved: the body with its physics controller and logics, the ragdoll, the sounds, and
    // the mesh's body parts on layer PlayerMesh.
    static void Birds()
    {
        foreach (BirdType type in PlayableBirds)
        {
            var bird = Prefab<Bird>("Birds/" + type);
            GameObject body = bird.gameObject;
            bird.type = type;
            bird.upgradeParameters = Upgrades(type);
            // Flight turns in the screen's plane only, as the ragdoll leaves it after a crash.
            body.AddComponent<Rigidbody>().constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationY | RigidbodyConstraints.FreezePositionZ;
            var controller = Wiring.Serialized(body.AddComponent<BirdPhysicsController>());
            controller.liftLogic = new LiftLogic();
            controller.rotationLogic = new RotationLogic();
            controller.forwardLogic = new ForwardLogic();
            controller.dragLogic = new DragLogic();
            controller.brakingLogic = new BrakingLogic();
            controller.boostParticleEffect = new GameObject("Boost").AddComponent<ParticleSystem>();
            controller.boostParticleEffect.transform.parent = body.transform;
            Wiring.Serialized(body.AddComponent<SimpleRagdoll>());
            Wiring.Serialized(body.AddComponent<BirdSounds>());
            // The face: eyes that roll and close, the animation that drives them, the poison's look.
            Wiring.Children(body.AddComponent<EyeModifier>(), 1, null, null,
                (field, child) => child.AddComponent<MeshRenderer>().sharedMaterial = new Material((Shader)null) { name = field.Name });
            Wiring.Children(body.AddComponent<AnimationController>(), 1, null);
            Wiring.Children(body.AddComponent<PoisonEffect>(), 1, null);
            Effect<ControlsArrow>(body, "ControlsArrow").gameObject.AddComponent<SpriteRenderer>();
            Effect<Magnet>(body, "Magnet");
            // The effects' objects that the skill logics find by name, hidden until a power shows them. The shield's
            // bubble is a trigger on layer Shield: it hands collectibles to the magnet and bursts hazards.
            Effect<SlowMotion>(body, "SlowMotion").gameObject.SetActive(false);
            Effect<Flame>(body, "Flame").gameObject.AddComponent<ParticleSystem>();
            Effect<RevivalFlame>(body, "FlameShield").gameObject.SetActive(false);
            Effect<Teleport>(body, "Teleport").gameObject.SetActive(false);
            GameObject shield = Effect<Shield>(body, "Shield").gameObject;
            shield.layer = LayerMask.NameToLayer("Shield");
            shield.AddComponent<BoxCollider>().isTrigger = true;
            shield.SetActive(false);
            Effect<SuperMagnet>(body, "SuperMagnet").gameObject.SetActive(false);
            Effect<ExtraEnergy>(body, "ExtraEnergy").gameObject.SetActive(false);
            // The mesh as a ghost takes it: the animated armature, the skinned body and its animations.
            var mesh = new GameObject("Mesh") { layer = LayerMask.NameToLayer("PlayerMesh") };
            mesh.transform.parent = body.transform;
            mesh.AddComponent<Animation>();
            new GameObject("Armature").transform.parent = mesh.transform;
            var skin = new GameObject("body").AddComponent<SkinnedMeshRenderer>();
            skin.transform.parent = mesh.transform;
            skin.sharedMaterial = new Material((Shader)null) { name = type + "Skin", mainTexture = new Texture2D(4, 4) };
            // Head and torso collide in flight; the wings only as a ragdoll (their colliders start disabled).
            foreach (string part in new[] { "Head", "Torso", "WingL", "WingR" })
            {
                var piece = new GameObject(part) { layer = mesh.layer };
                piece.transform.parent = mesh.transform;
                var box = piece.AddComponent<BoxCollider>();
                box.size = new Vector3(part == "Torso" ? 1.2f : 0.6f, 0.6f, 0.6f);
                box.enabled = part == "Head" || part == "Torso";
                piece.transform.localPosition = new Vector3(part == "Head" ? 0.7f : 0f, 0f, part == "WingL" ? 0.5f : part == "WingR" ? -0.5f : 0f);
                piece.AddComponent<SimpleBodyPart>();
            }
            // Poison swells the head.
            var poison = body.GetComponent<PoisonEffect>();
            poison.poisonEffectAnimation = AnimationCurve.EaseInOut(0f, 1f, 1f, 1f);
            poison.poisonableBodyParts = new[] { new PoisonEffect.PoisonableBodyPart { transform = mesh.transform.Find("Head") } };
        }
    }

    // Tuning that the first commit lacks: each bird's flight from no upgrade to the full one. Top speed in units a
    // second, turning in radians a second at top speed (RotationLogic), drag along the heading, the seconds a full
    // throttle lasts on a full energy bar, and the magnet's radius.
    static BirdUpgradeParameters Upgrades(BirdType type)
    {
        var upgrades = Asset<BirdUpgradeParameters>(type + "Upgrades");
        upgrades.topSpeed = new Range(24f, 32f);
        upgrades.rotation = new Range(3f, 4.5f);
        upgrades.drag = new Range(0.002f, 0.001f);
        upgrades.energyDrainTime = new Range(30f, 60f);
        upgrades.magnetism = new Range(4f, 8f);
        return upgrades;
    }

    // What a ghost (ReplayBird) loads: its see-through material and the effects it shows.
    static void GhostExtras()
    {
        Resources.Register("ReplayBirdMaterial", new Material((Shader)null) { name = "ReplayBirdMaterial" });
        foreach (string extra in new[] { "ReplayDeath", "ReplayBoost", "ReplayEnergyWarning", "ReplayTrail" })
            Resources.Register("Extras/" + extra, new GameObject(extra));
        var engine = new GameObject("ReplayBoostEngine");
        engine.AddComponent<ParticleSystem>();
        Resources.Register("Extras/ReplayBoostEngine", engine);
    }

    static T Effect<T>(GameObject bird, string name) where T : Component
    {
        var effect = new GameObject(name);
        effect.transform.parent = bird.transform;
        T component = effect.AddComponent<T>();
        Wiring.Children(component, 1, null);
        return component;
    }
}
