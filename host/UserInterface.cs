// The game's scenes, built in code when Application.LoadLevel(Additive)Async asks for them: "_UI" (the menus, kept
// across levels) and "_Gameplay" (the level's scene, which the level prefab fills). A panel gets the child widgets
// that its code looks up; the rest of a panel's references are wired by Wiring.Children.
using System;
using System.Collections.Generic;
using System.Reflection;
using State;
using UnityEngine;
using Object = UnityEngine.Object;

static class UserInterface
{
    public static void Register()
    {
        DialogContents();
        MapBottle();
        EngineHost.RegisterLevel("_UI", BuildUi);
        EngineHost.RegisterLevel("_Gameplay", () => { });
    }

    // The dialogs' contents (DialogManager.DialogResources): their buttons answer the dialog.
    static void DialogContents()
    {
        EngineHost.CreatingAssets = true;
        DialogButtons("UI/DialogYesNo", CommonAction.Action.Yes_OK, CommonAction.Action.No_Cancel);
        DialogButtons("UI/DialogOK", CommonAction.Action.Yes_OK);
        DialogButtons("UI/EnterShopButton", CommonAction.Action.Yes_OK);
        DialogButtons("UI/InvertControlsButtons", CommonAction.Action.Yes_OK, CommonAction.Action.No_Cancel);
        DialogButtons("UI/GiveFeedback", CommonAction.Action.Yes_OK, CommonAction.Action.No_Cancel, CommonAction.Action.Never);
        GameObject chooser = DialogButtons("UI/ProfileChooserContent");
        var panel = chooser.AddComponent<ProfileChooserPanel>();
        Wiring.Children(panel, 3, null, IsPrefab, Dress);
        DialogButton(panel.currentProfileChooser.gameObject, CommonAction.Action.SelectCurrentProfile);
        DialogButton(panel.otherProfileChooser.gameObject, CommonAction.Action.SelectOtherProfile);
        EngineHost.CreatingAssets = false;
    }

    // The bottle that drifts onto the map (Resources "MapBottle"): tapped, it gives coins or keys.
    static void MapBottle()
    {
        EngineHost.CreatingAssets = true;
        var bottle = new GameObject("MapBottle") { layer = LayerMask.NameToLayer("MapIconsLayer") };
        bottle.AddComponent<BoxCollider>();
        var mapBottle = bottle.AddComponent<MapBottle>();
        mapBottle.bottleSprite = new GameObject("bottleSprite");
        mapBottle.bottleSprite.transform.parent = bottle.transform;
        mapBottle.bottleSprite.AddComponent<UISprite>();
        mapBottle.bottleSprite.AddComponent<TweenPosition>().style = UITweener.Style.Loop;
        Resources.Register("MapBottle", bottle);
        EngineHost.CreatingAssets = false;
    }

    static GameObject DialogButtons(string path, params CommonAction.Action[] actions)
    {
        var contents = new GameObject(path.Substring(3));
        foreach (CommonAction.Action action in actions)
            DialogButton(contents, action);
        Resources.Register(path, contents);
        return contents;
    }

    static void DialogButton(GameObject parent, CommonAction.Action action)
    {
        var button = new GameObject(action.ToString());
        button.transform.parent = parent.transform;
        button.AddComponent<BoxCollider>();
        button.AddComponent<CommonAction>().action = action;
    }

    static bool IsPrefab(FieldInfo field)
    {
        return field.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0 || field.Name == "buttonTemplate"
            || typeof(MapLevelIcon).IsAssignableFrom(field.FieldType);
    }

    // The widgets that the game's code looks up on an object beside the one the field names.
    static readonly Dictionary<Type, Type[]> Beside = new Dictionary<Type, Type[]>
    {
        { typeof(TextHandler), new[] { typeof(UILabel) } },
        { typeof(UIScrollView), new[] { typeof(UIPanel) } },
        { typeof(MapDialog), new[] { typeof(UIPanel) } },
        { typeof(PromptText), new[] { typeof(UILabel), typeof(TextHandler) } },
        { typeof(MapRankingButton), new[] { typeof(UILabel), typeof(TextHandler) } },
        { typeof(PressedArea), new[] { typeof(UITexture) } },
        { typeof(SpecialPowerButton), new[] { typeof(BoxCollider), typeof(UIPanel) } },
        { typeof(MapRacingLevelIcon), new[] { typeof(UIPanel) } },
        { typeof(LightweightFireworks), new[] { typeof(MeshFilter), typeof(MeshRenderer) } },
    };

    // What the game's code looks up (GetComponent) on the object of a field of that name.
    static readonly Dictionary<string, Type[]> FieldComponents = new Dictionary<string, Type[]>
    {
        { "settingsPanel", new[] { typeof(SettingsPanel) } },
        { "mapDialogPreviewPrefab", new[] { typeof(MapDialogPreview) } },
        { "defaultButtonPrefab", new[] { typeof(InAppProductButton), typeof(BoxCollider) } },
        { "goalPrefab", new[] { typeof(MissionGoal) } },
        { "playerNamePrefab", new[] { typeof(UILabel), typeof(ReplayBirdName) } },
        { "replayBirdNamePrefab", new[] { typeof(UILabel) } },
        { "coinsRewardPrefab", new[] { typeof(MapBottleReward) } },
        { "keysRewardPrefab", new[] { typeof(MapBottleReward) } },
        { "radioButtonPrefab", new[] { typeof(PlatformRadioButton), typeof(BoxCollider) } },
        { "adRewardLabel", new[] { typeof(TextHandler) } },
        { "arrow", new[] { typeof(TweenScale), typeof(UISprite) } },
        { "backButtonHandler", new[] { typeof(UISprite) } },
        { "bestDistanceLabel", new[] { typeof(TextHandler), typeof(TweenAlpha) } },
        { "bestTimeLabel", new[] { typeof(TextHandler), typeof(TweenAlpha) } },
        { "bigDialog", new[] { typeof(BigDialog) } },
        { "buttonLabel", new[] { typeof(TextHandler) } },
        { "buttonsList", new[] { typeof(UIGrid) } },
        { "characterSprite", new[] { typeof(UISprite) } },
        { "claimRewardButton", new[] { typeof(TweenAlpha) } },
        { "coinDoublerAdButton", new[] { typeof(TweenScale) } },
        { "coinDoublerAdMessage", new[] { typeof(TweenAlpha), typeof(TweenScale) } },
        { "connectTextLabel", new[] { typeof(TextHandler) } },
        { "countLabel", new[] { typeof(TextHandler) } },
        { "countdown", new[] { typeof(UISprite) } },
        { "descriptionLabel", new[] { typeof(TextHandler) } },
        { "dialogDimmer", new[] { typeof(ClickToCloseDialogs), typeof(UISprite) } },
        { "distance", new[] { typeof(TextHandler) } },
        { "distanceLabel", new[] { typeof(TextHandler), typeof(TweenScale) } },
        { "eyeGameObject", new[] { typeof(UISprite) } },
        { "fill", new[] { typeof(UISprite) } },
        { "friendName", new[] { typeof(TextHandler) } },
        { "gameplayPanel", new[] { typeof(LowEnergyIndicators) } },
        { "targetBar", new[] { typeof(UISlider), typeof(DistanceMeter2) } },
        { "energyBar", new[] { typeof(UISlider), typeof(EnergyBar) } },
        { "weldingEffect", new[] { typeof(TweenScale) } },
        { "glowSprite", new[] { typeof(TweenRotation) } },
        { "goalText", new[] { typeof(TextHandler) } },
        { "heartIcon", new[] { typeof(TweenScale) } },
        { "helperText", new[] { typeof(UILabel) } },
        { "indicator", new[] { typeof(TweenAlpha) } },
        { "keyRewardLabel", new[] { typeof(TweenAlpha) } },
        { "label", new[] { typeof(TextHandler) } },
        { "labelNextTargetNumber", new[] { typeof(TextHandler) } },
        { "labelNextTargetText", new[] { typeof(TextHandler) } },
        { "languageButton", new[] { typeof(UISprite) } },
        { "languagePicker", new[] { typeof(LanguagePicker) } },
        { "lastUpdateLabel", new[] { typeof(TextHandler) } },
        { "levelLabel", new[] { typeof(TweenAlpha) } },
        { "levelNameLabel", new[] { typeof(TextHandler) } },
        { "levelNameTitle", new[] { typeof(TextHandler) } },
        { "lowEnergyVignette", new[] { typeof(TweenAlpha), typeof(UISprite) } },
        { "mainMessage", new[] { typeof(UILabel) } },
        { "messageLabel", new[] { typeof(TextHandler) } },
        { "pauseButton", new[] { typeof(TweenScale) } },
        { "playerName", new[] { typeof(UILabel) } },
        { "promptText", new[] { typeof(TextHandler), typeof(UILabel) } },
        { "rankingListTitle", new[] { typeof(TextHandler) } },
        { "recordLabel", new[] { typeof(TextHandler) } },
        { "refillButton", new[] { typeof(BoxCollider), typeof(UISprite) } },
        { "refillPriceLabel", new[] { typeof(TextHandler) } },
        { "revealingGlow", new[] { typeof(TweenScale) } },
        { "rewardLabel", new[] { typeof(TextHandler), typeof(TweenAlpha) } },
        { "smallDialog", new[] { typeof(BoxCollider), typeof(SmallDialog), typeof(UISprite) } },
        { "smallDialogXButton", new[] { typeof(ClickToCloseDialogs) } },
        { "specialPowerButton", new[] { typeof(UIPanel) } },
        { "statusText", new[] { typeof(TextHandler) } },
        { "statusTitleLabel", new[] { typeof(TextHandler) } },
        { "subMessage", new[] { typeof(UILabel) } },
        { "textBox", new[] { typeof(TextBox) } },
        { "ticketLabel", new[] { typeof(UILabel) } },
        { "timeCounter", new[] { typeof(UILabel) } },
        { "timeLabel", new[] { typeof(TextHandler) } },
        { "titleLabel", new[] { typeof(TextHandler) } },
        { "touchBox", new[] { typeof(PressedArea), typeof(TweenAlpha) } },
        { "unlockedIcon", new[] { typeof(TweenPosition) } },
        { "warningVignette", new[] { typeof(TweenAlpha) } },
        { "watchAdButton", new[] { typeof(BoxCollider), typeof(UISprite) } },
    };

    // The children that the game's code finds by name under an object.
    static readonly Dictionary<string, Type[][]> NamedChildren = new Dictionary<string, Type[][]>
    {
        { "specialPowerButton", new[] { new[] { typeof(Transform) }, new[] { typeof(UISprite) } } },
        { "energyBar", new[] { new[] { typeof(TweenPosition) } } },
    };

    static readonly Dictionary<string, string[]> ChildNames = new Dictionary<string, string[]>
    {
        { "specialPowerButton", new[] { "TutorialIndicator", "Fill" } },
        { "energyBar", new[] { "PositionTweener" } },
    };

    // A GameObject field is dressed as what its name says it is: a label, a button (with its caption), a list.
    static void Dress(FieldInfo field, GameObject target)
    {
        string name = field.Name.ToLowerInvariant();
        string[] childNames;
        if (ChildNames.TryGetValue(field.Name, out childNames))
        {
            for (int i = 0; i < childNames.Length; i++)
            {
                var child = new GameObject(childNames[i]);
                child.transform.parent = target.transform;
                foreach (Type type in NamedChildren[field.Name][i])
                {
                    if (type != typeof(Transform))
                        child.AddComponent(type);
                }
            }
        }
        if (field.FieldType == typeof(GameObject))
        {
            if (name.EndsWith("label") || name.EndsWith("text"))
                target.AddComponent<UILabel>();
            else if (name.EndsWith("button"))
            {
                target.AddComponent<UISprite>();
                target.AddComponent<BoxCollider>();
                target.AddComponent<UIButton>();
                target.AddComponent<TweenScale>();
                var caption = new GameObject("Label");
                caption.transform.parent = target.transform;
                caption.AddComponent<UILabel>();
                caption.AddComponent<TextHandler>().fontType = FontType.Squada;
            }
            else if (name.EndsWith("sprite") || name.StartsWith("eye"))
                target.AddComponent<UISprite>();
            else if (name.EndsWith("list") || name.EndsWith("grid"))
                target.AddComponent<UIGrid>();
        }
        Type[] components;
        if (FieldComponents.TryGetValue(field.Name, out components))
        {
            foreach (Type type in components)
            {
                if (target.GetComponent(type) != null)
                    continue;
                var added = target.AddComponent(type) as MonoBehaviour;
                if (added != null && !(added is UIRect || added is UITweener || added is TextHandler))
                    Wiring.Children(added, 2, shared, IsPrefab, Dress);
            }
        }
        foreach (Component component in target.GetComponents<Component>())
        {
            // NGUI sends clicks to the colliders under the finger.
            if (HasClick(component.GetType()) && target.GetComponent<Collider>() == null)
                target.AddComponent<BoxCollider>();
            if (component is TextHandler)
                ((TextHandler)component).fontType = FontType.Squada;
            Type[] needed = null;
            for (Type type = component.GetType(); type != null && needed == null; type = type.BaseType)
                Beside.TryGetValue(type, out needed);
            if (needed == null)
                continue;
            foreach (Type type in needed)
            {
                if (target.GetComponent(type) == null)
                    target.AddComponent(type);
                if (type == typeof(TextHandler))
                    target.GetComponent<TextHandler>().fontType = FontType.Squada;
            }
        }
    }

    // The menus' panels, which the objects that refer to one of them share.
    static Dictionary<Type, Component> shared;

    static bool HasClick(Type type)
    {
        for (; type != null && type != typeof(MonoBehaviour); type = type.BaseType)
        {
            if (type.GetMethod("OnClick", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly) != null)
                return true;
        }
        return false;
    }

    static void BuildUi()
    {
        Wiring.ListSize = field => field.Name == "previewItems" ? 4 : field.Name == "attributeLevelLabels" ? 5 : field.Name == "stars" ? 3 : field.FieldType.IsArray ? 0 : 3;
        var root = new GameObject("UI Root");
        root.SetActive(false);
        root.AddComponent<UIRoot>();
        root.AddComponent<UIPanel>();
        Object.DontDestroyOnLoad(root);
        var camera = new GameObject("Camera");
        camera.transform.parent = root.transform;
        camera.AddComponent<Camera>();
        camera.AddComponent<UICamera>();
        var fade = new GameObject("FadePlane") { tag = "FadePlane" };
        fade.transform.parent = root.transform;
        fade.AddComponent<UISprite>();
        var menus = new GameObject("MenuManager") { tag = "MenuManager" };
        menus.transform.parent = root.transform;
        MenuManager menuManager = menus.AddComponent<MenuManager>();
        Wiring.Serialized(menus.AddComponent<TouchArea>());
        shared = new Dictionary<Type, Component> { { typeof(MenuManager), menuManager } };
        Wiring.Children(menuManager, 1, shared, IsPrefab, Dress);
        // The panels wait, inactive, until a state shows them; the map and the counters are up from the start, the skill
        // button (in the gameplay panel) shows itself for a bird with a skill.
        foreach (FieldInfo field in typeof(MenuManager).GetFields())
        {
            object value = field.GetValue(menuManager);
            var panel = value as Component;
            if (panel != null && !(panel is Transform))
                shared[panel.GetType()] = panel;
            GameObject panelObject = panel != null ? panel.gameObject : value as GameObject;
            if (panelObject != null && !(panel is Map3D || panel is ScoreCountersPanel || panel is LifeLevelIndicator || panel is SpecialPowerButton))
                panelObject.SetActive(false);
        }
        foreach (Component panel in new List<Component>(shared.Values))
            Wiring.Children(panel, 3, shared, IsPrefab, Dress);
        Wiring.Children(menus.GetComponent<TouchArea>(), 2, shared, IsPrefab, Dress);
        // What the widgets added beside others still lack.
        foreach (MonoBehaviour behaviour in root.GetComponentsInChildren<MonoBehaviour>(true))
            Wiring.Children(behaviour, 1, shared, IsPrefab, Dress);
        PlaceButtons(menuManager);
        menuManager.specialPowerButton.transform.parent = menuManager.gameplayPanel.specialSkillLeftPosition;
        // Each world's island on the map, under the clouds that part when its endless level is revealed; tapped before
        // the player's level reveals it, they offer the island for keys (the instant unlock panel, hidden until then).
        var islands = new GameObject("Islands").transform;
        islands.parent = menuManager.map3D.transform;
        foreach (Generation.World world in GameAssets.Worlds)
        {
            var island = new GameObject(world + "_Endless").transform;
            island.parent = islands;
            var clouds = new GameObject("Clouds");
            clouds.transform.parent = island;
            clouds.transform.localPosition = new Vector3((int)world * 100f, 0f, 0f);
            clouds.AddComponent<BoxCollider>();
            clouds.AddComponent<IslandClouds>();
        }
        MapInstantIslandUnlockPanel instantUnlock = menuManager.mapPanel.instantIslandUnlockPanel;
        instantUnlock.gameObject.SetActive(false);
        Button<UIButton>(instantUnlock.gameObject, "CloseInstantUnlock").onClick.Add(new EventDelegate(instantUnlock.Hide));
        // The level preview's backgrounds, one for each look a level's preview names, which the instant unlock panel shows too.
        MapDialogPreview preview = menuManager.mapPanel.mapDialog.mapDialogPreviewPrefab.GetComponent<MapDialogPreview>();
        EngineHost.CreatingAssets = true;
        for (int i = 0; i < 4; i++)
        {
            var background = new GameObject("previewBackground" + i);
            background.transform.parent = preview.transform;
            background.AddComponent<UISprite>().spriteName = "PreviewBackground" + i;
            preview.previewBackgrounds.Add(background.transform);
        }
        EngineHost.CreatingAssets = false;
        // The fonts of the names over the ghosts and over the player in a race, whose atlas the game copies.
        menuManager.replayBirdUserInterface.replayBirdNamePrefab.GetComponent<UILabel>().trueTypeFont = new Font { name = "ReplayBirdNames" };
        menuManager.playerNamePrefab.GetComponent<UILabel>().trueTypeFont = new Font { name = "PlayerName" };
        // The panels' items that their panel shows or hides together.
        foreach (MapEndlessLevelPanel panel in root.GetComponentsInChildren<MapEndlessLevelPanel>(true))
        {
            panel.buyLevelButton.transform.parent = panel.levelLockedPurchaseItems.transform;
            panel.friendsBoard.transform.parent = panel.levelUnlockedItems.transform;
        }
        foreach (MapStuntLevelPanel panel in root.GetComponentsInChildren<MapStuntLevelPanel>(true))
            panel.unlockButton.transform.parent = panel.levelLockedItems.transform;
        foreach (MapRaceLevelPanel panel in root.GetComponentsInChildren<MapRaceLevelPanel>(true))
            panel.unlockButton.transform.parent = panel.levelLockedItems.transform;
        LifeStatus(menuManager.lifeStatusPanel);
        menuManager.dialogs.bigDialogAnchor.transform.parent = menuManager.dialogs.bigDialog.transform;
        // Where bottles may land: the first island's part of the map.
        menuManager.map3D.bottlePositions.AddRange(new[] { new Vector3(10f, 0f, 10f), new Vector3(30f, 0f, 20f), new Vector3(50f, 0f, 40f), new Vector3(70f, 0f, 60f) });
        // The menus sit apart from the levels, on the UI layer, with the map's icons on theirs; the UI camera faces
        // away from the widgets, whose places on the screen are not laid out here, so that a touch meant for the map
        // does not land on them.
        root.transform.position = new Vector3(0f, -10000f, 0f);
        camera.transform.localPosition = new Vector3(0f, 0f, 10f);
        MiscUtils.SetLayerRecursively(root, LayerMask.NameToLayer("UI Layer"));
        foreach (MapLevelIcon icon in new MapLevelIcon[] { menuManager.map3D.mapEndlessLevelIcon, menuManager.map3D.mapStuntLevelIcon, menuManager.map3D.mapRacingLevelIcon })
            MiscUtils.SetLayerRecursively(icon.gameObject, LayerMask.NameToLayer("MapIconsLayer"));
        root.SetActive(true);
    }

    // The buttons that raise the menus' events, each on the panel that shows it, named after what it does.
    static void PlaceButtons(MenuManager menus)
    {
        foreach (BirdType bird in GameAssets.PlayableBirds)
            Button<BirdCard>(menus.birdSelectionPanel, "BirdCard_" + bird).birdType = bird;
        EventButtons(menus.birdSelectionPanel, GameEventType.GoToMap, GameEventType.OpenShop);
        foreach (BirdAttribute attribute in Enum.GetValues(typeof(BirdAttribute)))
        {
            var upgrade = Button<UpgradeButton>(menus.upgradePanel.gameObject, "Upgrade" + attribute);
            upgrade.attribute = attribute;
            menus.upgradePanel.attributeLevelLabels[(int)attribute].transform.parent = upgrade.transform;
        }
        EventButtons(menus.upgradePanel.gameObject, GameEventType.SelectBird, GameEventType.GoToMap, GameEventType.OpenShop, GameEventType.Continue);
        EventButtons(menus.mapPanel.gameObject, GameEventType.ShowSettings, GameEventType.OpenShop);
        menus.mapPanel.gameObject.AddComponent<TimeLimitedOffer>();
        Settings(menus.settingsPanel.GetComponent<SettingsPanel>());
        EventButtons(menus.creditsPanel, GameEventType.HideCredits);
        menus.creditsPanel.AddComponent<UIPanel>().depth = 2;
        menus.settingsPanel.AddComponent<UIPanel>().depth = 1;
        menus.creditsPanel.transform.Find("HideCredits").gameObject.AddComponent<BackButtonHandler>().gameObject.AddComponent<UISprite>();
        // The panels that open over a screen, each closed by its button as the settings are: the shop (in front of the
        // others), the wings panel, the daily reward and the level-up reward, whose button also counts the level-up's
        // keys into the game over panel's total.
        menus.shopPanel.gameObject.AddComponent<UIPanel>().depth = 2;
        CloseButton(menus.shopPanel.gameObject, "CloseShop");
        foreach (GameObject panel in new[] { menus.lifeStatusPanel.gameObject, menus.dailyRewardPanel, menus.newLevelRewardPanel })
            panel.AddComponent<UIPanel>().depth = 1;
        CloseButton(menus.lifeStatusPanel.gameObject, "CloseLifeStatus");
        CloseButton(menus.dailyRewardPanel, "CloseDailyReward");
        CloseButton(menus.newLevelRewardPanel, "CloseNewLevelReward").AddComponent<UIButton>().onClick.Add(new EventDelegate(menus.gameOverPanel.ReceiveNewLevelRewardKeys));
        EventButtons(menus.gameplayPanel.pauseButton, GameEventType.Pause);
        EventButtons(menus.pausePanel.gameObject, GameEventType.ShowSettings, GameEventType.GoToMap, GameEventType.Restart, GameEventType.Continue);
        EventButtons(menus.gameOverPanel.endlessLevelNavigationButtons, GameEventType.SelectBird, GameEventType.GoToMap, GameEventType.Restart);
        EventButtons(menus.gameOverPanel.stuntLevelNavigationButtons, GameEventType.SelectBird, GameEventType.GoToMap);
        // A stunt level's restart, one of the results' navigation buttons, and the one after a crash: each with the count
        // of retries left before a retry costs a wing (then the wing's icon).
        GameObject stuntRestart = menus.gameOverPanel.stuntRestartNavigationButton;
        stuntRestart.transform.parent = menus.gameOverPanel.stuntLevelNavigationButtons.transform;
        stuntRestart.AddComponent<GameEventButton>().eventType = GameEventType.Restart;
        Wiring.Children(stuntRestart.AddComponent<StuntLevelRestartButton>(), 1, shared, IsPrefab, Dress);
        menus.gameOverPanel.filmPlayButton.AddComponent<GameEventButton>().eventType = GameEventType.PlayBackVideo;
        // The coin doubler's video: its first child, with the sprite, takes the click.
        GameObject doubler = menus.gameOverPanel.coinDoublerAdButton.transform.GetChild(0).gameObject;
        doubler.name = "WatchVideoDoubleCoins";
        doubler.AddComponent<BoxCollider>();
        menus.gameOverPanel.coinDoublerSprite.transform.parent = doubler.transform;
        EventButtons(menus.preGameOverPanel.gameObject, GameEventType.PlayBackVideo, GameEventType.GoToMap, GameEventType.Restart);
        GameObject restart = menus.preGameOverPanel.transform.Find("Restart").gameObject;
        restart.AddComponent<UIButton>();
        Wiring.Children(restart.AddComponent<StuntLevelRestartButton>(), 1, shared, IsPrefab, Dress);
    }

    // The wings panel: the video offer with its button, the refill with its countdown, the full-wings text (anchored)
    // and the wing indicator on its widget.
    static void LifeStatus(LifeStatusPanel panel)
    {
        panel.watchAdButton.transform.parent = panel.videoAdsElements.transform;
        panel.adRewardLabel.transform.parent = panel.videoAdsElements.transform;
        panel.refillButton.transform.parent = panel.notFullLifesElements.transform;
        panel.timeToNextCountLabel.transform.parent = panel.notFullLifesElements.transform;
        var fullText = new GameObject("FullText");
        fullText.transform.parent = panel.fullLifesElements.transform;
        fullText.AddComponent<UIAnchor>();
        var indicator = new GameObject("LifeIndicator");
        indicator.transform.parent = panel.transform;
        indicator.AddComponent<UISprite>();
        panel.lifeIndicatorTween.transform.parent = indicator.transform;
    }

    // The settings: sensitivity, the skill button's side, the Google Play sign-in, the sign-in platforms, the language
    // (SettingsPanel's own button), the credits, and the close button (NGUI's UIButtonActivate, also the back key).
    static void Settings(SettingsPanel settings)
    {
        GameObject contents = settings.settingsContents;
        var sensitivity = new GameObject("Sensitivity");
        sensitivity.transform.parent = contents.transform;
        sensitivity.AddComponent<UIScrollBar>();
        sensitivity.AddComponent<SensitivityScroll>();
        var skillSide = Button<SpecialSkillSettingsButton>(contents, "SkillButtonSide");
        skillSide.toggledTextKey = "settings.skillbutton.right";
        skillSide.untoggledTextKey = "settings.skillbutton.left";
        Wiring.Children(skillSide, 1, shared, IsPrefab, Dress);
        var googlePlay = Button<PlaySettingsButton>(contents, "GooglePlay");
        googlePlay.toggledTextKey = "settings.googleplay.on";
        googlePlay.untoggledTextKey = googlePlay.notLinkedTextKey = "settings.googleplay.off";
        googlePlay.gameObject.AddComponent<ButtonDisabler>();
        Wiring.Children(googlePlay, 1, shared, IsPrefab, Dress);
        var platforms = new GameObject("Platforms");
        platforms.transform.parent = contents.transform;
        platforms.AddComponent<UITable>();
        Wiring.Children(platforms.AddComponent<PlatformSelector>(), 1, shared, IsPrefab, Dress);
        EventButtons(contents, GameEventType.ShowCredits);
        CloseButton(settings.gameObject, "CloseSettings");
    }

    // A panel's close button, NGUI's UIButtonActivate, which the back key clicks while the panel is the one in front
    // (the depth of its UIPanel).
    static GameObject CloseButton(GameObject panel, string name)
    {
        var close = Button<UIButtonActivate>(panel, name);
        close.target = panel;
        close.state = false;
        close.gameObject.AddComponent<UISprite>();
        close.gameObject.AddComponent<BackButtonHandler>();
        return close.gameObject;
    }

    static T Button<T>(GameObject panel, string name) where T : Component
    {
        var button = new GameObject(name);
        button.transform.parent = panel.transform;
        button.AddComponent<BoxCollider>();
        return button.AddComponent<T>();
    }

    static void EventButtons(GameObject panel, params GameEventType[] events)
    {
        foreach (GameEventType gameEvent in events)
            Button<GameEventButton>(panel, gameEvent.ToString()).eventType = gameEvent;
    }
}
