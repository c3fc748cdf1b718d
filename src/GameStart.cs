/*
 * The start. Unity started the game by loading its first scene, and the scenes held the game's
 * objects; there are no scene files here, so this code does the scenes' part. It creates the
 * controllers each scene holds, sets the references between them that the code reads, registers
 * each scene under its name, loads "Splash" and runs the player loop. Fields that a scene filled
 * with layout (labels, images, buttons, panels, positions, card templates) get blank objects named
 * after the field (FillLayout): the art is not part of this source.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.SceneManagement;
using WebSocketEvents;

public static class GameStart
{
    public static void Main(string[] args)
    {
        RegisterScenes();
        Device.Start();
        SceneManager.LoadScene("Splash");
        EngineLoop.Run();
    }

    public static void RegisterScenes()
    {
        SceneManager.RegisterScene("Splash", BuildSplash);
        SceneManager.RegisterScene("General", BuildGeneral);
        SceneManager.RegisterScene("Menu", BuildMenu);
        SceneManager.RegisterScene("MatchTest", BuildMatchTest);
        SceneManager.RegisterScene("Empty", () => { });
    }

    static void BuildSplash()
    {
        var root = Root("Splash");
        var splash = Add<SplashViewController>(root, "SplashViewController");
        splash.splashes = new[] { Add<TransitionObserver>(root, "Splash0"), Add<TransitionObserver>(root, "Splash1"), Add<TransitionObserver>(root, "Splash2") };
        splash.splashes[1].gameObject.SetActive(false);
        splash.splashes[2].gameObject.SetActive(false);

        var resources = Root("Resources");
        resources.AddComponent<DontDestroyOnLoad>();
        FillLayout(resources.AddComponent<ResourcesController>());

        resources.SetActive(true);
        root.SetActive(true);
    }

    static void BuildGeneral()
    {
        var root = Root("General");
        AddSingletons(root);
        FillLayout(root);
        var socket = root.GetComponentInChildren<WebSocketEventManager>(true);
        socket.connectAttemptLabel.transform.SetParent(socket.reconnectPanel.transform, false);
        root.SetActive(true);
    }

    static void BuildMenu()
    {
        var root = Root("Menu");
        var menu = Add<MenuViewController>(root, "MenuViewController");
        foreach (var field in typeof(MenuViewController).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
        {
            if (field.FieldType != typeof(MatchViewController))
            {
                var controller = (MonoBehaviour)Add(root, field.Name, field.FieldType);
                SetField(controller, "menuViewController", menu);
                field.SetValue(menu, controller);
            }
        }
        menu.cardInfoViewController.cardsViewController = menu.cardsViewController;
        menu.starterKitViewController.kitIapType = KitIapType.STARTER;
        menu.proKitViewController.kitIapType = KitIapType.PRO;
        menu.matchViewController = AddMatchView(root, menu);

        // The footer's tabs (the Home tab selected) and the cells of the Cards screen; the footer
        // is shown as the scene starts.
        var footer = menu.footerViewController;
        footer.toggleContainer = Add<RectTransform>(LayoutParent(footer).gameObject, "toggleContainer");
        var tabs = footer.toggleContainer.gameObject.AddComponent<UnityEngine.UI.ToggleGroup>();
        foreach (FooterSection section in Enum.GetValues(typeof(FooterSection)))
        {
            var tab = (FooterNavigationSection)Add(footer.toggleContainer.gameObject, section.ToString(), typeof(FooterNavigationSection), typeof(UnityEngine.UI.Toggle), typeof(TransitionObserver));
            tab.section = section;
            tab.GetComponent<UnityEngine.UI.Toggle>().group = tabs;
            tab.GetComponent<UnityEngine.UI.Toggle>().SetIsOnWithoutNotify(section == FooterSection.HOME);
            SetField(menu.menuTutorialViewController, section.ToString().ToLowerInvariant() + "Toggle", tab);
        }
        footer.panel.gameObject.SetActive(true);

        // Reward templates carry the components the code looks up on their clones.
        var pack = menu.packRewardViewController;
        menu.coinRewardViewController.coinRewardTemplate = Template(menu.coinRewardViewController, "coinRewardTemplate", typeof(RewardCoin));
        menu.trophyRewardViewController.trophyRewardTemplate = Template(menu.trophyRewardViewController, "trophyRewardTemplate", typeof(RewardTrophy));
        menu.fanBoostRewardViewController.rewardFanBoostTemplate = Template(menu.fanBoostRewardViewController, "rewardFanBoostTemplate", typeof(RewardFanBoost));
        pack.coinCardRewardTemplate = Template(pack, "coinCardRewardTemplate", typeof(RewardCoinCardItem), typeof(AnchoredPositionTransition), typeof(FadeTransition));
        pack.trophyCardRewardTemplate = Template(pack, "trophyCardRewardTemplate", typeof(RewardTrophyCardItem), typeof(AnchoredPositionTransition), typeof(FadeTransition));
        pack.commonCardRewardTemplate = Template(pack, "commonCardRewardTemplate", typeof(RewardCommonCardItem), typeof(AnchoredPositionTransition), typeof(FadeTransition));
        pack.specialCardRewardTemplate = Template(pack, "specialCardRewardTemplate", typeof(RewardSpecialCardItem), typeof(AnchoredPositionTransition), typeof(FadeTransition));
        AddPackLayout(pack);
        foreach (CardType card in Singleton<InformationController>.Instance.GameData.CardDatas.Keys.Concat(Enum.GetValues(typeof(CardType)).Cast<CardType>().Where(c => c.IsSpecial())))
        {
            var item = Add<CommonCardItem>(LayoutParent(menu.cardsViewController).gameObject, card.ToString());
            item.cardType = card;
            Add<UnityEngine.UI.Button>(item.gameObject, "button").onClick.AddPersistentListener(item.ButtonClick_Open);
        }
        AddCardsLayout(menu.cardsViewController);
        FillLayout(root);
        AddMenuTutorialLayout(menu);
        AddEmoteButtons(menu.matchViewController.emoteViewController);
        menu.cardInfoViewController.assignButton.onClick.AddPersistentListener(menu.cardInfoViewController.ButtonClick_Assign);
        menu.dailyRewardViewController.collectButton.onClick.AddPersistentListener(menu.dailyRewardViewController.ButtonClick_Collect);
        menu.homeViewController.prevArenaButton.onClick.AddPersistentListener(menu.homeViewController.ButtonClick_PrevArena);
        menu.homeViewController.nextArenaButton.onClick.AddPersistentListener(menu.homeViewController.ButtonClick_NextArena);

        // The arenas of the home screen's carousel.
        var arenas = menu.homeViewController.arenaScrollRectSnap;
        arenas.scrollRect.content = Add<RectTransform>(arenas.scrollRect.gameObject, "content");
        foreach (ArenaType arena in Enum.GetValues(typeof(ArenaType)))
        {
            if (arena != ArenaType.TUTORIAL)
            {
                Add<ArenaItem>(arenas.scrollRect.content.gameObject, arena.ToString()).arenaType = arena;
            }
        }

        root.SetActive(true);
    }

    /// <summary>
    /// The card info's upgrade button (greyed through its image; the menu tutorial's too) and the
    /// special cards deck on the Cards screen, a slot per card the deck holds.
    /// </summary>
    static void AddCardsLayout(CardsViewController cards)
    {
        var info = cards.menuViewController.cardInfoViewController;
        info.upgradeButton = (UnityEngine.UI.Button)Add(LayoutParent(info).gameObject, "upgradeButton", typeof(UnityEngine.UI.Button), typeof(UnityEngine.UI.Image));
        cards.menuViewController.menuTutorialViewController.upgradeCardButton = info.upgradeButton;
        var deck = Add<SpecialDeckItem>(LayoutParent(cards).gameObject, "specialDeck");
        deck.slotLabels = new TMPro.TextMeshProUGUI[4];
        for (int i = 0; i < deck.slotLabels.Length; i++)
        {
            deck.slotLabels[i] = Add<TMPro.TextMeshProUGUI>(deck.gameObject, "slot" + i);
        }
    }

    /// <summary>
    /// The reward screen's books (hidden templates that OpenPanel clones, each with its cover) and
    /// the hand that shows the swipe over them.
    /// </summary>
    static void AddPackLayout(PackRewardViewController pack)
    {
        pack.platinumBookTemplate = Template(pack, "platinumBookTemplate", typeof(Book)).GetComponent<Book>();
        pack.goldBookTemplate = Template(pack, "goldBookTemplate", typeof(Book)).GetComponent<Book>();
        pack.silverBookTemplate = Template(pack, "silverBookTemplate", typeof(Book)).GetComponent<Book>();
        pack.hand = Add<AnimationController>(LayoutParent(pack).gameObject, "hand").gameObject;
    }

    /// <summary>
    /// What the menu tutorial looks up: the card info panel's
    /// second child is the window with the card (the first, a backdrop, closes the panel); the Cards
    /// screen's second Toggle is the special cards tab. Each tutorial panel closes with its button.
    /// </summary>
    static void AddMenuTutorialLayout(MenuViewController menu)
    {
        var info = menu.cardInfoViewController;
        var tutorial = menu.menuTutorialViewController;
        info.upgradeButton.onClick.AddPersistentListener(info.ButtonClick_Upgrade);
        var window = Add<RectTransform>(info.panel.gameObject, "window").transform;
        foreach (Transform child in info.panel.transform.Cast<Transform>().ToList())
        {
            if (child != window)
            {
                child.SetParent(window, false);
            }
        }
        var backdrop = Add<UnityEngine.UI.Button>(info.panel.gameObject, "backdrop");
        backdrop.onClick.AddPersistentListener(info.Close);
        backdrop.transform.SetSiblingIndex(0);

        var cardsPanel = LayoutParent(menu.cardsViewController).gameObject;
        var tabs = cardsPanel.AddComponent<UnityEngine.UI.ToggleGroup>();
        foreach (string name in new[] { "specialCardsTab", "commonCardsTab" })
        {
            var tab = Add<UnityEngine.UI.Toggle>(cardsPanel, name);
            tab.group = tabs;
            tab.SetIsOnWithoutNotify(name == "commonCardsTab");
            tab.transform.SetSiblingIndex(0);
        }

        foreach (var panel in new[] { tutorial.packPanel, tutorial.commonCardPanel, tutorial.specialCardsPanel, tutorial.specialCardsClickPanel, tutorial.shopPanel, tutorial.letsWinPanel })
        {
            var button = Add<UnityEngine.UI.Button>(panel.gameObject, "closeButton");
            button.onClick.AddPersistentListener(panel.Close);
            button.onClick.AddPersistentListener(tutorial.ButtonClick_PanelClose);
        }
    }

    /// <summary>
    /// The emote picker's buttons, one per emote, a picture emote's with the image of its picture;
    /// they wake when the picker first opens, as in the game, so the user's picture id is there.
    /// Made after the layout is filled: a text emote's button has no image.
    /// </summary>
    static void AddEmoteButtons(EmoteViewController emotes)
    {
        foreach (EmoteType emote in Enum.GetValues(typeof(EmoteType)))
        {
            var button = Add<EmoteButton>(emotes.panel.gameObject, emote.ToString());
            button.emoteType = emote;
            if (emote.IsImageEmote())
            {
                button.emoteImage = button.gameObject.AddComponent<UnityEngine.UI.Image>();
            }
        }
    }

    /// <summary>
    /// The tutorial match's panels: each closes with its button; the half-time panel holds its label
    /// and the keep playing and skip buttons.
    /// </summary>
    static void AddTutorialLayout(TutorialViewController tutorial)
    {
        foreach (var panel in new[] { tutorial.welcomePanel, tutorial.flowPanel, tutorial.shootPanel, tutorial.recoverPanel, tutorial.upsideDownPanel })
        {
            Add<UnityEngine.UI.Button>(panel.gameObject, "closeButton").onClick.AddPersistentListener(panel.Close);
        }
        var halfTime = tutorial.halfTimePanel.transform;
        tutorial.halfTimeLabel.transform.SetParent(halfTime, false);
        Add<UnityEngine.UI.Button>(halfTime.gameObject, "keepPlayingButton").onClick.AddPersistentListener(tutorial.ButtonClick_KeepPlaying);
        var skip = Add<UnityEngine.UI.Button>(halfTime.gameObject, "skipButton");
        skip.onClick.AddPersistentListener(tutorial.ButtonClick_Skip);
        tutorial.skipButtonLabel.transform.SetParent(skip.transform, false);
    }

    /// <summary>
    /// What the match test classes load: the match view and the singletons. The game configuration
    /// reaches InformationController as the INITIAL_DATA message does, from the default file.
    /// </summary>
    static void BuildMatchTest()
    {
        var singletons = Root("Singletons");
        AddSingletons(singletons);
        singletons.AddComponent<ResourcesController>();

        var root = Root("MatchTest");
        AddMatchView(root, null);

        FillLayout(singletons);
        FillLayout(root);
        singletons.SetActive(true);
        root.SetActive(true);

        MEC.Timing.RunCoroutine(_DeliverDefaultGameData());
    }

    static System.Collections.Generic.IEnumerator<float> _DeliverDefaultGameData()
    {
        // One frame, so that InformationController has started listening.
        yield return 0f;

        var message = new
        {
            type = GameMessageType.INITIAL_DATA.ToString(),
            // The test user; properties that need a running game are left out.
            userInfoJson = JsonConvert.SerializeObject(UserInfo.GetTestData(), new JsonSerializerSettings { Error = (sender, e) => e.ErrorContext.Handled = true }),
            gameDataJson = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "GameData.json"))
        };
        WebSocketEventManager.Instance.OnMessageReceivedEvent.Invoke(Message.ParseMessage(JsonConvert.SerializeObject(message)));
    }

    public static void AddSingletons(GameObject root)
    {
        root.AddComponent<DontDestroyOnLoad>();
        Add<InformationController>(root, "InformationController");
        Add<WebSocketEventManager>(root, "WebSocketEventManager");
        Add<Phantom.PhantomManager>(root, "PhantomManager");
        Add<Phantom.ImageManager>(root, "ImageManager");
        Add<PurchaseManager>(root, "PurchaseManager");
        Add<AdmobAdProvider>(Add<AdController>(root, "AdController").gameObject, "AdmobAdProvider");
        Add<AnalyticsManager>(root, "AnalyticsManager");
        Add<FocusController>(root, "FocusController");
        Add<MatchmakingManager>(root, "MatchmakingManager");
        Add<ActionFactory>(root, "ActionFactory");
        Add<AlertViewController>(root, "AlertViewController");

        var sounds = Add<SoundController>(root, "SoundController");
        foreach (SFX sfx in Enum.GetValues(typeof(SFX)))
        {
            var properties = new SoundProperties();
            properties.clips.Add(AudioClip.Create(sfx.ToString(), 0, 1, 44100, false));
            sounds.sounds[sfx] = properties;
        }
    }

    public static MatchViewController AddMatchView(GameObject parent, MenuViewController menu)
    {
        var match = Add<MatchViewController>(parent, "MatchViewController");
        match.menuViewController = menu;
        foreach (var field in typeof(MatchViewController).GetFields())
        {
            if (field.FieldType.Name.EndsWith("ViewController") && field.FieldType != typeof(MenuViewController))
            {
                var controller = (MonoBehaviour)Add(match.gameObject, field.Name, field.FieldType);
                SetField(controller, "matchViewController", match);
                field.SetValue(match, controller);
            }
        }

        var playCardTool = Add<PlayCardTool>(match.gameObject, "PlayCardTool");
        playCardTool.matchViewController = match;
        match.tools[ToolType.PLAY_CARD] = playCardTool;
        var remoteTool = Add<RemotePlayerTool>(match.gameObject, "RemotePlayerTool");
        remoteTool.matchViewController = match;
        match.tools[ToolType.REMOTE] = remoteTool;

        // Card templates are inactive: a card shows once Initialize puts it in the hand.
        match.commonCardTemplate = Add(match.gameObject, "commonCardTemplate", typeof(MatchCommonCardItem), typeof(CardAnimator), typeof(CanvasGroup)).gameObject;
        match.specialCardTemplate = Add(match.gameObject, "specialCardTemplate", typeof(MatchSpecialCardItem), typeof(CardAnimator), typeof(CanvasGroup)).gameObject;
        match.commonCardTemplate.SetActive(false);
        match.specialCardTemplate.SetActive(false);
        var headline = match.headlineViewController;
        headline.headlineLetter = Add(headline.gameObject, "headlineLetter", typeof(TMPro.TextMeshProUGUI), typeof(Canvas), typeof(TransitionObserver)).transform;
        headline.headlineLetter.gameObject.SetActive(false);

        FillLayout(match.gameObject);
        AddTutorialLayout(match.tutorialViewController);
        // The two drop zones side by side: a card dropped on one is not on the other.
        match.cardDropZoneNormal.transform.localPosition = new Vector3(-150f, 0f, 0f);
        match.cardDropZoneUpsideDown.transform.localPosition = new Vector3(150f, 0f, 0f);
        for (int i = 0; i < 6; i++)
        {
            Add<JokerChooserCardItem>(match.jokerChooserViewController.container.gameObject, "JokerCard" + i);
        }
        for (int i = 0; i < 8; i++)
        {
            Add<LuckChooserCardItem>(match.luckChooserViewController.panel.gameObject, "LuckCard" + i);
        }
        Add<UnityEngine.UI.Image>(match.coinLocalGo, "Picture");
        Add<UnityEngine.UI.Image>(match.coinRemoteGo, "Picture");
        match.luckChooserViewController.spinWheelHand.AddComponent<AnimationController>();
        match.luckChooserViewController.swipeDetector.scrollRect = match.luckChooserViewController.luckScrollRect;
        match.emoteButton.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(match.emoteViewController.Toggle);
        var end = match.endGameViewController;
        end.skipButtonGo.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(end.GoToMenu);
        end.duplicateEarningsButtonGo.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(end.DuplicateEarnings);
        end.backToMenuButtonGo.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(end.GoToMenu);
        Add<UnityEngine.UI.Button>(end.losePanel.gameObject, "recoverCoinsButton").onClick.AddPersistentListener(end.RecoverCoins);
        Add<UnityEngine.UI.Button>(end.losePanel.gameObject, "backToMenuButton").onClick.AddPersistentListener(end.GoToMenu);
        Add<UnityEngine.UI.Button>(end.tiePanel.gameObject, "backToMenuButton").onClick.AddPersistentListener(end.GoToMenu);
        return match;
    }

    /// <summary>
    /// A hidden template in the owner's layout, with the components its clones need.
    /// </summary>
    static GameObject Template(Component owner, string name, params Type[] components)
    {
        var template = Add(LayoutParent(owner).gameObject, name, components).gameObject;
        template.SetActive(false);
        return template;
    }

    static GameObject Root(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go;
    }

    static T Add<T>(GameObject parent, string name) where T : Component
    {
        return (T)Add(parent, name, typeof(T));
    }

    static Component Add(GameObject parent, string name, params Type[] components)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        Component first = null;
        foreach (var type in components)
        {
            var component = go.AddComponent(type);
            first = first ?? component;
        }
        return first;
    }

    static void SetField(object target, string name, object value)
    {
        var field = target.GetType().GetField(name);
        if (field != null)
        {
            field.SetValue(target, value);
        }
    }

    /// <summary>
    /// Lengths of the layout arrays the code indexes.
    /// </summary>
    static readonly System.Collections.Generic.Dictionary<string, int> ArrayLengths = new System.Collections.Generic.Dictionary<string, int>
    {
        { "commonSlots", MatchPlayer.COMMON_CARD_HAND_SIZE },
        { "specialSlots", MatchPlayer.SPECIAL_CARD_HAND_SIZE },
        { "localBallStages", 4 }, { "remoteBallStages", 4 }, { "localFieldBallStages", 4 }, { "remoteFieldBallStages", 4 },
        { "dailyRewardItems", 7 },
        { "packFilledGos", 2 }, { "packEmptyGos", 2 },
        { "buttons", 2 }, { "buttonLabels", 2 },
    };

    /// <summary>
    /// Layout fields that lie inside another of their component's (field, the one it lies in): the
    /// object that the code shows and hides for them.
    /// </summary>
    static readonly System.Collections.Generic.Dictionary<string, string> Homes = new System.Collections.Generic.Dictionary<string, string>
    {
        { "winScoreLabel", "winPanel" }, { "winLevelBar", "winPanel" }, { "winCoinsContainer", "winPanel" }, { "winXpBoostRays", "winPanel" }, { "winXpBoostLabel", "winPanel" },
        { "skipButtonGo", "winPanel" }, { "duplicateEarningsButtonGo", "winPanel" }, { "backToMenuButtonGo", "winPanel" }, { "winCoinsLabel", "winCoinsContainer" },
        { "loseScoreLabel", "losePanel" }, { "loseLevelBar", "losePanel" }, { "loseXpBoostRays", "losePanel" }, { "loseXpBoostLabel", "losePanel" }, { "loseCoinsLabel", "losePanel" },
        { "tieScoreLabel", "tiePanel" }, { "tieLevelBar", "tiePanel" }, { "tieXpBoostRays", "tiePanel" }, { "tieXpBoostLabel", "tiePanel" },
        { "experienceAmountLabel", "experienceAmount" }, { "popupLabel", "popup" },
        { "firstPlayerLabel", "startPanel" }, { "statusLabel", "statusPanel" }, { "turnLabel", "turnAnimation" }, { "topPopupLabel", "topPopup" },
        { "localPlayedCardLabel", "localPlayedCardPanel" }, { "remotePlayedCardLabel", "remotePlayedCardPanel" },
        { "localEmoteText", "localEmoteTextAnimation" }, { "enemyEmoteText", "enemyEmoteTextAnimation" },
        { "modifierPositiveLabel", "modifierPositiveAnimation" }, { "modifierNegativeLabel", "modifierNegativeAnimation" },
        { "cardLevelLabel", "cardLevelContainer" }, { "upgradeLabel", "upgradeButton" },
        { "timeForNewPackLabel", "timePackNotAvailableGo" }, { "goalCountLabel", "goalPackAvailableGo" }, { "timeForNewGoalPackLabel", "goalPackNotAvailableGo" },
        { "titleLabel", "levelUpLabelTransition" }, { "cardLabel", "cardLabelTransition" }, { "buttonLabels", "buttons" },
    };

    /// <summary>
    /// Gives every empty layout field of the game's components under root a blank object named
    /// after the field, with the component the field asks for, and fills those in turn. Panels
    /// (TransitionObservers) start closed. Controllers are set by the scene code, not here.
    /// </summary>
    public static void FillLayout(GameObject root)
    {
        foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true))
        {
            FillLayout(component);
        }
    }

    static void FillLayout(Component component)
    {
        var parent = LayoutParent(component);
        for (var type = component.GetType(); type.Assembly == typeof(GameStart).Assembly; type = type.BaseType)
        {
            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (!field.IsPublic && !field.IsDefined(typeof(SerializeField)))
                {
                    continue;
                }
                if (field.FieldType.IsArray && IsLayout(field.FieldType.GetElementType()))
                {
                    int length;
                    var array = (Array)field.GetValue(component);
                    if ((array == null || array.Length == 0) && ArrayLengths.TryGetValue(field.Name, out length))
                    {
                        array = Array.CreateInstance(field.FieldType.GetElementType(), length);
                        for (int i = 0; i < length; i++)
                        {
                            array.SetValue(Blank(parent, field.Name + i, field.FieldType.GetElementType()), i);
                        }
                        field.SetValue(component, array);
                    }
                }
                else if (IsLayout(field.FieldType) && field.GetValue(component) as UnityEngine.Object == null)
                {
                    field.SetValue(component, Blank(parent, field.Name, field.FieldType));
                }
            }
        }
        foreach (var home in Homes)
        {
            var field = component.GetType().GetField(home.Key);
            var container = component.GetType().GetField(home.Value);
            if (field != null && container != null)
            {
                MoveInto(field.GetValue(component), container.GetValue(component));
            }
        }
    }

    /// <summary>Puts a layout object (or each of an array) inside the container (or the one of the same index).</summary>
    static void MoveInto(object item, object container)
    {
        var items = item as Array;
        if (items != null)
        {
            for (int i = 0; i < items.Length && i < ((Array)container).Length; i++)
            {
                MoveInto(items.GetValue(i), ((Array)container).GetValue(i));
            }
            return;
        }
        var child = item is GameObject ? ((GameObject)item).transform : ((Component)item).transform;
        child.SetParent(container is GameObject ? ((GameObject)container).transform : ((Component)container).transform, false);
    }

    static bool IsLayout(Type type)
    {
        if (type == typeof(GameObject))
        {
            return true;
        }
        return typeof(Component).IsAssignableFrom(type) && !type.IsAbstract
            && !type.Name.EndsWith("Controller") && !typeof(LocalPlayerTool).IsAssignableFrom(type);
    }

    /// <summary>
    /// Where a component's layout goes: a screen's (or popup's) layout lies in its panel, so that
    /// it shows and hides with it.
    /// </summary>
    static Transform LayoutParent(Component owner)
    {
        var field = owner.GetType().GetField("panel");
        if (field == null || field.FieldType != typeof(TransitionObserver))
        {
            return owner.transform;
        }
        if (field.GetValue(owner) as TransitionObserver == null)
        {
            field.SetValue(owner, Blank(owner.transform, "panel", typeof(TransitionObserver)));
        }
        return ((TransitionObserver)field.GetValue(owner)).transform;
    }

    static object Blank(Transform parent, string name, Type type)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        if (type == typeof(GameObject))
        {
            return go;
        }
        var component = go.AddComponent(type);
        if (component is TransitionObserver)
        {
            go.SetActive(false);
        }
        FillLayout(component);
        return component;
    }
}
