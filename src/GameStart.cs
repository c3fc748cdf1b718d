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
        root.SetActive(true);
    }

    static void BuildMenu()
    {
        var root = Root("Menu");
        var menu = Add<MenuViewController>(root, "MenuViewController");
        foreach (var field in typeof(MenuViewController).GetFields())
        {
            if (field.FieldType != typeof(MatchViewController))
            {
                var controller = (MonoBehaviour)Add(root, field.Name, field.FieldType);
                SetField(controller, "menuViewController", menu);
                field.SetValue(menu, controller);
            }
        }
        menu.cardInfoViewController.cardsViewController = menu.cardsViewController;
        menu.matchViewController = AddMatchView(root, menu);

        FillLayout(root);
        root.SetActive(true);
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

    static void AddSingletons(GameObject root)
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

    static MatchViewController AddMatchView(GameObject parent, MenuViewController menu)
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
        match.emoteButton.AddComponent<UnityEngine.UI.Button>().onClick.AddListener(match.emoteViewController.Toggle);
        return match;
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
    /// Gives every empty layout field of the game's components under root a blank object named
    /// after the field, with the component the field asks for, and fills those in turn. Panels
    /// (TransitionObservers) start closed. Controllers are set by the scene code, not here.
    /// </summary>
    static void FillLayout(GameObject root)
    {
        foreach (var component in root.GetComponentsInChildren<MonoBehaviour>(true))
        {
            FillLayout(component);
        }
    }

    static void FillLayout(Component component)
    {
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
                            array.SetValue(Blank(component, field.Name + i, field.FieldType.GetElementType()), i);
                        }
                        field.SetValue(component, array);
                    }
                }
                else if (IsLayout(field.FieldType) && field.GetValue(component) as UnityEngine.Object == null)
                {
                    field.SetValue(component, Blank(component, field.Name, field.FieldType));
                }
            }
        }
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

    static object Blank(Component owner, string name, Type type)
    {
        var go = new GameObject(name);
        go.transform.SetParent(owner.transform, false);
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
