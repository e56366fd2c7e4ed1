/*
 * Turns one generated segment model into live game objects and later releases them. After
 * Initialize, OnModelGenerated only raises a flag. On its next run, Update starts ModelUpdated as
 * a coroutine, or runs it through MiscUtils.ExecuteCoroutine when updateModelImmediately is set.
 * ModelUpdated spreads ground and ceiling meshes, hazards, collectibles, coin batches, obstacles,
 * winds, decorations, play-mode markers and islands over several frames, then marks the view
 * Ready. Objects are taken from the pool with this view as owner and recorded in reservedObjects.
 * SegmentDestroyed returns them to the pool, or hands decorations on to NextSegmentView at most
 * twice.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Generation;
using Generation.Decorations;
using Level = Generation.Level;

public partial class SegmentView : MonoBehaviour {
    /// <summary>
    /// Factory type handed to movable hazard data. DelegateForPrefab builds one that creates a
    /// reserved pooled object at the origin.
    /// </summary>
    public delegate GameObject CreateObjectDelegate();

    /// <summary>
    /// Created lasts until FinaliseGeneration sets Ready. SelfDestruct moves to Dying, and the next
    /// Update turns that into Dead and runs the cleanup.
    /// </summary>
    enum State {
        Created,
        Ready,
        Dying,
        Dead
    };

    /// <summary>
    /// Set by OnModelGenerated. Update reads it, starts generation and clears it.
    /// </summary>
    bool invokeModelUpdated;
    // Variable to track if the model should be updated immediately or through a coroutine.
    bool updateModelImmediately;

    //fields
    Level.Prefabs prefabs;
    /// <summary>
    /// Takes the islands, winds, rolling hazards and movable hazards that may span segments, and is
    /// told this segment's LastX when the segment is destroyed.
    /// </summary>
    MultiSegmentObjects multiSegmentObjects;
    GroundRenderingParameters groundRendering;
    State state = State.Created;
    /// <summary>
    /// Every object created with reserve set. OnCollision scans this list, and SegmentDestroyed
    /// releases or transfers its entries.
    /// </summary>
    readonly List<GameObject> reservedObjects = new List<GameObject>();
    /// <summary>
    /// Maps each decoration to the number of remaining hand-overs to the next segment. It starts at
    /// 2, so a decoration is passed on twice and returned to the pool on the third destruction.
    /// </summary>
    readonly Dictionary<GameObject, int> ownedDecorations = new Dictionary<GameObject, int>();
    /// <summary>
    /// Shared by all views and cycles through 0 to 4. It offsets the sorting order of successive
    /// decorations that fall in the same depth step.
    /// </summary>
    static int decorationSpriteOrder;

    //methods

    public SegmentModel2 model {
        get;
        set;
    }

    public SegmentView NextSegmentView {
        get; set;
    }

    public void Start() {
        // Paired with the unsubscribe in OnDestroy, so the messenger stops calling this view after
        // it is destroyed.
        global::State.Messenger.collided += OnCollision;
    }

    public void OnDestroy() {
        global::State.Messenger.collided -= OnCollision;
    }

    /// <summary>
    /// Both need model to be assigned.
    /// </summary>
    public float FirstX {get { return model.FirstX; }}
    public float LastX {get { return model.LastX; }}



    /// <summary>
    /// Must run before generation starts, because ModelUpdated uses prefabs, groundRendering and
    /// multiSegmentObjects.
    /// </summary>
    public void Initialize(Level.Prefabs prefabs, GroundRenderingParameters groundRendering, MultiSegmentObjects multiSegmentObjects) {
        this.prefabs = prefabs;
        this.groundRendering = groundRendering;
        this.multiSegmentObjects = multiSegmentObjects;
        state = State.Created;
    }


    /// <summary>
    /// Only raises a flag. ModelUpdated starts from Update on its next run, never inside this call.
    /// </summary>
    public void OnModelGenerated() {
        // Unity3d is stupid when it comes to coroutines, it complains that collider mesh changes after the
        // body has been created by the StartCoroutine cal even when it has not. We use a trick here.
        invokeModelUpdated = true;
    }

    /// <summary>
    /// Uses the half-open range (FirstX, LastX], so a finish line exactly on a border goes to the
    /// earlier segment only. With segments 0 to 32 and 32 to 64, x = 32 is placed by the first
    /// segment, because 32 &gt; 32 fails for the second.
    /// </summary>
    void AddFinishLine(GameObject prefab) {
        Vector2 pos = SingletonManager.LevelManager.currentLevel.levelParameters.finishLine;
        if(pos.x > FirstX && pos.x <= LastX) {
            GameObject go = CreateObject(prefab, pos, true);
            CheckpointMarker checkpointMarker = go.GetComponent<CheckpointMarker>();
            checkpointMarker.SetActive(true);
            checkpointMarker.textHandler.Key = new TextKey("gameplay.sign.finish");
        }
    }

    /// <summary>
    /// Order matters. Each collider coroutine is awaited after its mesh, coins are spread one batch
    /// per frame, and FinaliseGeneration sets Ready only when every step has finished.
    /// StopAllCoroutines in SegmentDestroyed cuts this short, leaving the state at Created.
    /// </summary>
    public IEnumerator ModelUpdated() {
        // Move the GameObject to correct position and name it.
        Vector3 origo = model.Get<GroundData>().vertices[0].point;
        // The segment's transform is placed at the first ground vertex.
        transform.position = origo;
        name = "Segment " + model.Index;

        // Generate ground mesh
        int repetitions = Mathf.RoundToInt(model.FirstX * groundRendering.wallMaterialInstance.mainTextureScale.x);
        // Sets the offset to minus the rounded repetition count at FirstX. Example: FirstX 64 with
        // scale x 0.25 gives 16 repetitions and an offset of (-16, 0).
        groundRendering.wallMaterialInstance.mainTextureOffset = new Vector2(-repetitions, 0);
        GameObject groundWallObject = null;
        // Only the first ground shape is built. The out parameter returns the wall object that
        // receives the collision mesh below.
        MeshHelpers.ShapeFromPoints(gameObject, name + "_Ground", model.Get<GroundMeshData>().shapes[0], groundRendering, out groundWallObject);
        yield return null;
        // Yielding the nested coroutine makes the following steps wait until the ground collider
        // is assigned.
        yield return StartCoroutine(MeshHelpers.AssignThickCollisionMesh(name + "_Ground", model.Get<GroundMeshData>().shapes[0].wall, groundWallObject, false)); // It can yield

        // Ceiling may be null, in which case we just don't add the ceiling mesh at all.
        CeilingData ceilingData = model.Get<CeilingData>();
        if(ceilingData != null && ceilingData.vertices != null) {
            GameObject ceilingWallObject = null;
            MeshHelpers.ShapeFromPoints(gameObject, name + "_Ceiling", model.Get<CeilingMeshData>().shapes[0], groundRendering, out ceilingWallObject);
            yield return null;
            yield return StartCoroutine(MeshHelpers.AssignThickCollisionMesh(name + "_Ceiling", model.Get<CeilingMeshData>().shapes[0].wall, ceilingWallObject, false)); // It can yield
        }

        // Add hazards (set up AirBombs)
        AirbombParameters airbombParameters = model.Get<AreaData>().current.AirbombParameters;
        bool homing = airbombParameters.homingBombs;
        // The current area's AirbombParameters choose between the homing and the normal bomb
        // prefab. At most three are instantiated per frame.
        yield return StartCoroutine(AddMovableHazard("View.Airbombs", model.Get<AirbombData>(), homing ? prefabs.homingbomb : prefabs.airbomb, maxCountPerFrame : 3));
        // Poison sprayers and rolling hazards are created in this same frame, without batching.
        AddPoisonSprayers(model.Get<PoisonSprayerData>().points, "PoisonSprayers", prefabs.poisonSprayer);
        AddRollingHazard(model.Get<RollingHazardData>(), "RollingHazards", prefabs.rollingHazard);
        yield return StartCoroutine(AddMovableHazard("View.BlackHoles", model.Get<BlackHoleData>(), prefabs.blackHole, maxCountPerFrame : 3));

        // Add blue & shield powerups
        AddCollectibles(model.Get<BoostData>().points, "Boosts", prefabs.boost);
        AddCollectibles(model.Get<ShieldData>().points, "Shields", prefabs.shield);
        AddCollectibles(model.Get<SlowMotionData>().points, "Slow Motions", prefabs.slowMotion);
        AddCollectibles(model.Get<SuperMagnetData>().points, "Super Magnets", prefabs.superMagnet);
        AddCollectibles(model.Get<TeleportData>().points, "Teleports", prefabs.teleport);
        AddKeys(model.Get<KeyData>().keys, "Keys", prefabs.key);
        AddCollectibles(model.Get<EnergyData>().points, "Energies", prefabs.energy);
        AddCollectibles(model.Get<BalloonData>().points, "Ballons", prefabs.balloon);
        AddCollectibles(model.Get<BigCoinData>().points, "BigCoins", prefabs.bigCoin);

        // NB: Adding coins takes loads of time based on extensive profiling, to avoid frame skips, create them gradually
        yield return null;

        // Add coins 3 at a batch to avoid framedrops
        CoinData coinData = model.Get<CoinData>();
        int coinCount = coinData.coins.Count;
        if(coinCount > 0) {
            // Ranges are [i*3, min(count, i*3+3)) with one frame per batch. For 7 coins the loop
            // runs i = 0, 1, 2, giving [0,3), [3,6) and [6,7). The count guard matters because (0
            // - 1) / 3 is 0 in C#, which would add one empty batch and an extra frame.
            for(int i = 0; i <= (coinCount - 1) / 3; ++i) {
                AddCoins(coinData, i*3, Mathf.Min(coinCount, (i + 1)*3), "Coins", prefabs.coin);
                yield return null;
            }
        }

        // Add obstacles that are cube-shaped
        AddObstacleCubes<IceCubeData, IceCubeParameters>();
        AddObstacleCubes<PillarCubeData, PillarParameters>();
        AddWindGenerators(model.Get<WindData>().windInfos, "Winds", prefabs.windGenerator);

        // Procedural level objects are generated among above
        yield return null;

        // Decorations are added only while playing. AddDecorations returns at once otherwise.
        AddDecorations();

        // Playing phase specific non procedural additions
        if (LevelManager.IsPlaying) {
            // Endless levels get checkpoints and milestones. Every other level type gets only the
            // finish line.
            switch(SingletonManager.LevelManager.currentLevel.levelParameters.levelType) {
                case LevelType.Endless:
                    AddCheckpoints(prefabs.checkpoint);
                    AddMilestones(prefabs.milestone);
                    break;
                default:
                    AddFinishLine(prefabs.finishLine);
                    break;
            }

        }

        // Generate Shapes
        MeshData.Shape[] islandShapes = model.Get<IslandMeshData>().shapes;
        for(int i = 0; i < islandShapes.Length; ++i) {
            GameObject currentIsland = null;
            GameObject islandWallObject = null;

            // Islands are created without a parent, unlike the ground and ceiling. They are handed
            // to multiSegmentObjects as static objects using the bounds of their wall mesh.
            currentIsland = MeshHelpers.ShapeFromPoints(null, name + "_Island_" + i, islandShapes[i], groundRendering, out islandWallObject);
            multiSegmentObjects.AddStatic(currentIsland, islandWallObject.GetComponent<MeshFilter>().mesh.bounds);

            yield return null;
            // Unlike ground and ceiling, islands pass true as the last argument to
            // AssignThickCollisionMesh. Each island costs at least one frame.
            yield return StartCoroutine(MeshHelpers.AssignThickCollisionMesh(name + "_Island_" + i, islandShapes[i].wall, islandWallObject, true));
        }

        FinaliseGeneration();
    }

    /// <summary>
    /// Also resets the global generation state that Update set to LevelInstantiation before
    /// starting the coroutine.
    /// </summary>
    public void FinaliseGeneration() {
        state = State.Ready;
        LevelInstance.levelGenerationState = LevelInstance.LevelGenerationState.Default;
    }

    void AddDecorations() {
        // Not in editor mode
        if (!LevelManager.IsPlaying) {
            return;
        }

        foreach(DecorationInfo info in model.Get<DecorationData>().decorations) {
            // Chooses the asset from the current area's decorations for the info's stage and
            // index.
            DecorationAsset asset = info.areaData.current.GetDecorations(info.stage)[info.index];
            if(asset.sprite == null) {
                // This can happen in editor when the sprite is deleted or renamed.
                if(SingletonManager.debug) {
                    Debug.LogWarning("Null decoration sprite in editor!");
                }
                continue;
            }

            SurfaceVertex v = info.vertex;

            // The normal's angle in degrees minus 90, so a normal at 90 degrees gives a rotation
            // of 0.
            float angle = VectorHelpers.Angle(v.normal) * Mathf.Rad2Deg - 90;

            // This removes decorations that are at 70 degree angle or more. Generates only a few decorations, but these are edge cases.
            if(Mathf.Abs(angle) > 70) {
                continue;
            }
            // A negative angleLimit leaves the angle unclamped. With a limit of 20, an angle of 35
            // becomes 20.
            if(info.angleLimit >= 0) {
                angle = Mathf.Clamp(angle, -info.angleLimit, info.angleLimit);
            }

            // The decoration sits 2.25 units against the surface normal, plus the asset's own
            // displacement. Its z is pushed back by 2 plus the random z offset.
            Vector2 normalDisplacement = v.normal * 2.25f;
            Vector3 tangentDisplacement = asset.displacement;
            tangentDisplacement.z += 2f + info.zRandomDisplacement;

            GameObject prefabToUse = Resources.Load<GameObject>("DecorationPrefab");
            // A missing prefab logs an error and returns, so the rest of this segment's
            // decorations are skipped as well.
            if (prefabToUse == null) {
                Debug.LogError("DecorationPrefab not found in Resources folder");
                return;
            }

            GameObject newGameObject = CreateObject(prefabToUse, (Vector3)(v.point - normalDisplacement) + tangentDisplacement, true);
            newGameObject.name = asset.sprite.name;
            newGameObject.tag = "Decoration";
            newGameObject.renderer.enabled = SingletonManager.Performance.decorations;
            Vector3 newScale = asset.scale * info.scaleModifier;
            // flipX scales only x. A value of -1 mirrors the sprite horizontally.
            newScale.x *= info.flipX;
            newGameObject.transform.localScale = newScale;
            newGameObject.transform.rotation = Quaternion.Euler(0, 0, angle);
            SpriteRenderer spriteRenderer = newGameObject.GetComponent<SpriteRenderer>();
            if(spriteRenderer != null) {
                spriteRenderer.sprite = asset.sprite;
                spriteRenderer.sortingLayerName = "Decorations";
                // Each 0.05 of depth changes the base by 5, and the shared counter adds 0 to 4
                // inside that step. Example: z 2.5 with a counter of 3 gives (int)(-50) * 5 - 3 =
                // -253. Deeper decorations sort further back.
                spriteRenderer.sortingOrder = (int)(-tangentDisplacement.z * 20) * 5 - decorationSpriteOrder;
                decorationSpriteOrder = (decorationSpriteOrder + 1) % 5;
            }
            // Allows two hand-overs in SegmentDestroyed.
            ownedDecorations[newGameObject] = 2;
        }
    }

    void AddMilestones(GameObject prefab) {
        // Even segments start at 0 and odd ones at 100, so milestones in neighbouring segments use
        // separate sorting ranges.
        int order = (model.Index % 2) * 100;
        foreach(PlayerMilestoneInfo info in model.Get<PlayerMilestoneData>().milestones) {

            SurfaceVertex v = info.vertex;
            float angle = VectorHelpers.Angle(v.normal) * Mathf.Rad2Deg - 90;

            GameObject newGameObject = CreateObject(prefab, v.point, true);
            newGameObject.transform.rotation = Quaternion.Euler(0, 0, angle);
            Milestone milestoneObject = newGameObject.GetComponent<Milestone>();

            milestoneObject.distance.text = Language.GetFormattedDistance(Mathf.RoundToInt(info.distance));
            milestoneObject.friendName.text = info.name;
            milestoneObject.coinsReward = info.rewardCoins;

            LazyImage image = SingletonManager.AccountManager.GetProfileImage(info.playerId, true);
            if (image != null) {
                // The profile image arrives asynchronously. The callback first checks whether the
                // milestone or its picture has been destroyed in the meantime.
                image.Await(image2 => {
                    // The milestone might have already been killed
                    if (milestoneObject == null || milestoneObject.gameObject == null || milestoneObject.picture == null) {
                        return;
                    }

                    int size = Mathf.Min(image2.width, image2.height);
                    // Crops a centred square of side min(width, height). For 200x128 the crop
                    // starts at (36, 0) with side 128. Pixels per unit scale with the side, so the
                    // sprite always spans 128/100 = 1.28 world units.
                    milestoneObject.picture.sprite = Sprite.Create(image2, new Rect((image2.width - size) >> 1, (image2.height - size) >> 1, size, size), new Vector2(0.5f, 0.5f), 100.0f * size / 128);
                });
            }
            // Each milestone uses two consecutive orders. The background takes n and the picture
            // and texts take n+1.
            milestoneObject.background.sortingOrder = order;
            ++order;
            milestoneObject.picture.sortingOrder = order;
            milestoneObject.distance.renderer.sortingOrder = order;
            milestoneObject.friendName.renderer.sortingOrder = order;
            ++order;
        }
    }

    void AddCheckpoints(GameObject prefab) {
        // Checkpoint distances are shown relative to the player's start x.
        float distanceOrigo = SingletonManager.LevelManager.currentLevel.levelParameters.playerPosition.x;

        CheckpointData checkpointData = model.Get<CheckpointData>();

        // Iterates over distances and indexes vertices in step, so vertices needs at least as many
        // entries.
        for(int i = 0; i < checkpointData.distances.Count; ++i) {
            GameObject newGameObject = CreateObject(prefab, checkpointData.vertices[i].point, true);

            SurfaceVertex v = checkpointData.vertices[i];
            float distance = checkpointData.distances[i];
            float distToBest = distance - distanceOrigo;

            CheckpointMarker markerObject = newGameObject.GetComponent<CheckpointMarker>();
            markerObject.SetDistance((int)distToBest);
            // The marker is active only beyond the player's best distance.
            markerObject.SetActive(distToBest > SingletonManager.DistanceTracker.BestDistance());

            // Rotating the sign
            float angle = VectorHelpers.Angle(v.normal) * Mathf.Rad2Deg - 90;
            markerObject.sign.transform.rotation = Quaternion.Euler(0, 0, angle);
        }
    }

    public void AddCollectibles(IList<ProviderPoint> points, string parentName, GameObject prefab) {
        for(int i = 0; i < points.Count; i++) {
            ProviderPoint point = points[i];
            // Vector3.back moves each collectible 0.5 units toward negative z.
            Vector3 zShiftedPoint = point.position + Vector3.back * 0.5f;
            if (InsideNullZone(point)) {
                continue;
            }
            CreateObject(prefab, zShiftedPoint, true);
        }
    }

    /// <summary>
    /// Points flagged custom are never filtered. Other points are tested against each band-aid
    /// registered for this segment's index, and the first match returns true.
    /// </summary>
    bool InsideNullZone(ProviderPoint point) {
        if (point.custom) {
            return false;
        }
        LevelInstance level = SingletonManager.LevelManager.currentLevel;
        List<BandAid> nulls;
        if (!level.segmentIndexToNullZoneBandaids.TryGetValue(index, out nulls)) {
            return false;
        }
        foreach (BandAid ban in nulls) {
            if (level.GetWithinAreaBandAid(point.position, ban)) {
                return true;
            }
        }
        return false;
    }

    public void AddCoins(CoinData coinData, int startIndex, int endIndex, string parentName, GameObject prefab) {
        // endIndex is exclusive. This is what lets ModelUpdated pass back-to-back batch ranges.
        for(int i = startIndex; i < endIndex; ++i) {
            ProviderPoint point = coinData.coins[i].pos;
            if (InsideNullZone(point)) {
                continue;
            }
            Vector3 zShiftedPoint = point.position + Vector3.back * 0.5f;
            GameObject newCoin = CreateObject(prefab, zShiftedPoint, true);
            CoinCollectible coinCollectible = newCoin.GetComponent<CoinCollectible>();
            coinCollectible.RegisterToGroup();

            SimpleAnimator animator = newCoin.GetComponent<SimpleAnimator>();
            if(animator != null) {
                // Coins in the same run of lanes consecutive indices share an animation frame.
                // With 3 lanes, indices 0 to 2 get frame 0 and indices 3 to 5 get frame 1.
                animator.SetFrame(i / coinData.lanes);
            }
        }
    }

    /// <summary>
    /// Takes an instance of a prefab from the pool with this segment as owner and optionally
    /// reserves it so it is returned when the segment is destroyed.
    /// </summary>
    GameObject CreateObject(GameObject prefab, Vector3 zShiftedPoint, bool reserve) {
        GameObject go = SingletonManager.PoolManager.Take(prefab, this, zShiftedPoint);
        if(reserve)
            reservedObjects.Add(go);
        return go;
    }

    void AddObstacleCubes<T, P>() where P : ObstacleParameters where T : ObstacleCubeData<P> {
        T data = model.Get<T>();
        // The data builds its own objects, given the null-zone points to leave out. Objects with a
        // CubeContainer are then set up as movable using the data's parameters, and every returned
        // object is reserved.
        List<GameObject> objects = data.Generate(this, prefabs, FindInvalidObstacleCubes<T, P>());
        foreach (GameObject obj in objects) {
            var container = obj.GetComponent<CubeContainer>();
            if (container != null) {
                MovableHazardParameters common = data.parameters;
                container.ConfigureMovable(obj.transform.position, common, 0.0f);
            }
        }
        reservedObjects.AddRange(objects);
    }

    /// <summary>
    /// Collects the data's points that lie in a null zone, for AddObstacleCubes to pass to
    /// Generate.
    /// </summary>
    List<ProviderPoint> FindInvalidObstacleCubes<T, P>() where P : ObstacleParameters where T : ObstacleCubeData<P> {
        var invalidCubes = new List<ProviderPoint>();
        foreach (ProviderPoint point in model.Get<T>().Points) {
            if (InsideNullZone(point)) {
                invalidCubes.Add(point);
            }
        }
        return invalidCubes;
    }

    /// <summary>
    /// Points are filtered first, so the missing-prefab warning fires only when hazards remain
    /// after filtering. Instantiation gets a factory for reserved pooled objects and is limited to
    /// maxCountPerFrame per frame.
    /// </summary>
    IEnumerator AddMovableHazard(string profileName, AbstractMovableHazardData movableHazardData, GameObject prefab, int maxCountPerFrame) {
        FilterData(movableHazardData);
        if (movableHazardData.points.Count > 0 && prefab == null) {
            if(SingletonManager.debug) {
                Debug.LogWarning("Prefab not defined for: " + movableHazardData.GetType());
            }
            yield break;
        }
        yield return StartCoroutine(movableHazardData.Instantiate(profileName, DelegateForPrefab(prefab), maxCountPerFrame, multiSegmentObjects));
    }

    private void FilterData(AbstractMovableHazardData movableHazardData) {
        List<ProviderPoint> invalidPositions = new List<ProviderPoint>();
        foreach (ProviderPoint point in movableHazardData.points) {
            if (InsideNullZone(point)) {
                invalidPositions.Add(point);
            }
        }
        // Invalid points are gathered first and handed over in one FilterPoints call. This changes
        // the data's points before AddMovableHazard checks their count.
        movableHazardData.FilterPoints(invalidPositions);
    }

    CreateObjectDelegate DelegateForPrefab(GameObject prefab) {
        // Objects are created at the origin and reserved.
        return () => CreateObject(prefab, Vector3.zero, true);
    }

    void AddPoisonSprayers(IList<PoisonSprayerPoint> poisonSprayers, string parentName, GameObject prefab) {
        // An empty list with no prefab passes silently. A non-empty list with no prefab warns in
        // debug and adds nothing.
        if(poisonSprayers.Count > 0 && prefab == null) {
            if(SingletonManager.debug) {
                Debug.LogWarning("Null Poison sprayer prefab");
            }
            return;
        }

        foreach(var point in poisonSprayers) {
            if (InsideNullZone(point.providerPoint)) {
                continue;
            }
            // Each sprayer is placed on its surface vertex and rotated by the same normal-angle
            // formula used for decorations.
            float angle = VectorHelpers.Angle(point.surfaceVertex.normal) * Mathf.Rad2Deg - 90;
            GameObject go = CreateObject(prefab, point.surfaceVertex.point, true);
            go.transform.rotation = Quaternion.Euler(0, 0, angle);
        }
    }

    void AddRollingHazard(RollingHazardData rollingHazardData, string parentName, GameObject prefab) {
        IList<RollingHazardItem> rollingHazards = rollingHazardData.rollingHazards;
        for(int i = 0; i < rollingHazards.Count; i++) {
            var point = rollingHazards[i].point;
            if (InsideNullZone(point)) {
                continue;
            }
            var hazard = CreateObject(prefab, point.position, true).GetComponent<RollingHazard>();
            // Every hazard shares the data's overtake, speed and reverse settings. Only the scale
            // modifier comes from the individual item.
            hazard.InitializeHazard(rollingHazardData.overtakeEnabled, rollingHazardData.overtakeOffset, rollingHazardData.absoluteOvertakeMeters, rollingHazardData.speed, rollingHazardData.reverse, rollingHazards[i].scaleModifier);
            // Also registered as a dynamic multi-segment object.
            multiSegmentObjects.AddDynamic(hazard.gameObject);
        }
    }

    void AddWindGenerators(IList<WindData.WindInfo> infos, string parentName, GameObject prefab) {
        if(prefab == null) {
            if(SingletonManager.debug) {
                Debug.Log("Null Wind prefab");
            }
            return;
        }
        for (int i = 0; i < infos.Count; i++) {
            Vector2 position = infos[i].position;
            Vector2 vector = infos[i].endPosition - infos[i].position;
            if (infos[i].backwards) {
                // Backwards winds start at the end point and point the other way. From (0,0) to
                // (10,0) this gives position (10,0) and vector (-10,0).
                position = infos[i].endPosition;
                vector *= -1;
            }

            // Created through multiSegmentObjects instead of CreateObject, so winds are never
            // added to reservedObjects.
            GameObject go = multiSegmentObjects.CreatePoolableObject(prefab, position);
            if(!SingletonManager.Performance.winds) {
                // With wind disabled in performance settings, the object is deactivated but still
                // configured and registered.
                go.SetActive(false);
            }
            var wind = go.GetComponent<Wind>();
            wind.length = vector.magnitude;
            wind.width = infos[i].width;
            wind.force = infos[i].force;
            go.transform.rotation = Quaternion.Euler(-VectorHelpers.Angle(vector) * Mathf.Rad2Deg, 90, 0);
            wind.Reinitialize();

            // Center is half the start-to-end delta and size is that delta widened by 80 in x. A
            // delta of (40, 10) gives center (20, 5) and size (120, 10).
            Bounds bounds = new Bounds((infos[i].endPosition - infos[i].position) / 2, infos[i].endPosition - infos[i].position + new Vector2(80, 0));
            multiSegmentObjects.AddStatic(go, bounds);
        }
    }

    public int index {
        // The segment index, used by InsideNullZone to find this segment's band-aids.
        get { return model.Index; }
    }

    // Used when we gradually want to fade old ones away
    public void SelfDestruct() {
        // Cleanup is deferred to the next Update.
        state = State.Dying;
    }

    internal void OnCollision() {
        // Only reserved objects that carry an AbstractCollectible react. Winds and objects in
        // other segments are not scanned.
        foreach(GameObject go in reservedObjects) {
            AbstractCollectible collectible = go.GetComponent<AbstractCollectible>();
            if(collectible != null) {
                collectible.VanishOnCollision();
            }
        }
    }

    /// <summary>
    /// Stays true after the view reaches Ready, including Dying and Dead.
    /// </summary>
    public bool IsGenerated() {return state != State.Created;}

    public void UpdateModelImmediatelyWithoutYielding() {
        // Hands ModelUpdated to MiscUtils.ExecuteCoroutine instead of StartCoroutine. The
        // generation state is then reset here as well.
        MiscUtils.ExecuteCoroutine(ModelUpdated());
        LevelInstance.levelGenerationState = LevelInstance.LevelGenerationState.Default;
    }

    // Used initialization
    public void SelfDestructImmediately() {
        // Skips Dying and releases everything within this call.
        state = State.Dead;
        SegmentDestroyed();
    }

    public void Update() {
        // Dying is handled before generation, so a view marked for destruction is torn down on the
        // next frame.
        if(state == State.Dying) {
            state = State.Dead;
            SegmentDestroyed();
        }

        if(invokeModelUpdated) {
            if (updateModelImmediately) {
                UpdateModelImmediatelyWithoutYielding();
            } else {
                // FinaliseGeneration resets this state when the coroutine completes.
                LevelInstance.levelGenerationState = LevelInstance.LevelGenerationState.LevelInstantiation;
                StartCoroutine(ModelUpdated());
            }
            // Clearing the flag after starting means each OnModelGenerated call triggers a single
            // generation run.
            invokeModelUpdated = false;
        }
    }

    void SegmentDestroyed() {
        // Stop all coroutines to prevent ModelUpdated. Would cause lots of NullRef spam.
        StopAllCoroutines();

        foreach(GameObject go in reservedObjects) {
            // Object might have been destroyed by another owner, so we must check.
            Poolable poolable = go.GetComponent<Poolable>();
            // Only objects this view still owns are released or passed on.
            if(poolable.IsOwner(this)) {
                int decorationTransferLimit;
                // Tag "Decoration" is set in AddDecorations. Without a next view or remaining
                // hand-overs, the decoration goes back to the pool like any other object. A
                // transferred decoration also joins the next view's reserved list with one less
                // hand-over.
                if (poolable.tag == "Decoration" && NextSegmentView != null && ownedDecorations.TryGetValue(go, out decorationTransferLimit) && decorationTransferLimit > 0) {
                    poolable.ChangeOwner(NextSegmentView);
                    NextSegmentView.reservedObjects.Add(go);
                    NextSegmentView.ownedDecorations[go] = decorationTransferLimit - 1;
                } else {
                    SingletonManager.PoolManager.Return(go, this);
                }
            }
        }
        // Cleared after releasing, so OnCollision ignores objects this view no longer owns.
        reservedObjects.Clear();
        if (multiSegmentObjects != null) {
            // Null check, because the field is empty until Initialize has run.
            multiSegmentObjects.OnSegmentDestroyed(model.LastX);
        }
        model.RemoveSegment();
        // Runs last, after the model is detached and the pooled objects are released.
        Destroy(gameObject);
    }
}
