/*
 * Builds every scene and loadable asset in code. Register hands each scene builder to Host.Scene
 * under its scene name, and each asset factory to Host.Asset under a resource path. The builders
 * create GameObjects, add components and fill the public fields the game's controllers read. Small
 * helpers (Node, Label, Btn, Bar, Prefab, AddCamera, AddCanvas, Clip) keep that wiring short.
 * Button listeners capture components made earlier in the same builder, such as player, main and
 * lucky in BuildMainScene. The names in stickerActions feed both the sticker scene and the icon
 * scene.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Honeti;

/// <summary>
/// What the Unity scene files and the inspector would hold: each scene's objects and components,
/// their fields wired, the buttons' onClick, and the blank placeholder assets.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Also the names given to the controllers that Controllers makes, so the icon scene's action
    /// names and the sticker scene's controllers line up in the same order: Idle, Walk, Jump.
    /// </summary>
    public static readonly string[] stickerActions = { "Idle", "Walk", "Jump" };

    public static void Register()
    {
        Host.Scene("LoadScene", BuildLoadScene);
        Host.Scene("MainScene", BuildMainScene);
        Host.Scene("StoreScene", BuildStoreScene);
        Host.Scene("StickerScene", BuildStickerScene);
        Host.Scene("IconScene", BuildIconScene);

        Host.Asset("Selrelia/Prefabs/LoadScreenImage", () => Node("LoadScreenImage").AddComponent<Image>().gameObject);
        // The children must keep the names Title, Text and OkBtn, because
        // GlobalHelper.PopMsgWithTitle finds them by those names.
        Host.Asset("Selrelia/Prefabs/PopMsg", () =>
        {
            var pop = Node("PopMsg");
            Label("Title", pop.transform);
            Label("Text", pop.transform);
            Btn("OkBtn", pop.transform);
            return pop;
        });
        // Each sprite is named after the part of its path past the last slash; for example,
        // Selrelia/Images/Btn/Btn_WatchAd0 gives Btn_WatchAd0.
        foreach (var sprite in new[] { "Selrelia/Images/Btn/Btn_WatchAd0", "Selrelia/Images/Btn/Btn_CoinContinue", "Xydw/Images/Btn/SpeedFast", "Xydw/Images/Btn/SpeedNormal" })
            Host.Asset(sprite, () => new Sprite { name = sprite.Substring(sprite.LastIndexOf('/') + 1) });
        // Registers paths 3rd/Stick/Butterfly_1 through 3rd/Stick/Butterfly_57, both ends
        // included.
        for (int i = 1; i <= 57; i++)
            Host.Asset("3rd/Stick/Butterfly_" + i, () => Node("Butterfly_" + i));
        // D2 pads to two digits, giving paths Stick/Hamsto00 through Stick/Hamsto92 for i from 0
        // to 92; each asset carries an Animator.
        for (int i = 0; i < 93; i++)
            Host.Asset("Stick/Hamsto" + i.ToString("D2"), () => Node("Hamsto" + i.ToString("D2")).AddComponent<Animator>().gameObject);
    }

    /// <summary>
    /// Parents with worldPositionStays false, so the child keeps its local defaults under the
    /// parent. Activation is applied after parenting, and components later added to an inactive
    /// node wait for activation before their Awake runs.
    /// </summary>
    static GameObject Node(string name, Transform parent = null, bool active = true)
    {
        var g = new GameObject(name);
        if (parent)
            g.transform.SetParent(parent, false);
        g.SetActive(active);
        return g;
    }

    static Text Label(string name, Transform parent, string text = "")
    {
        var label = Node(name, parent).AddComponent<Text>();
        label.text = text;
        return label;
    }

    /// <summary>
    /// The Image is added before the Button. A listener is attached only when click is given, so
    /// buttons built without one get their behaviour from other components, such as BtnManager.
    /// </summary>
    static Button Btn(string name, Transform parent, UnityAction click = null)
    {
        var g = Node(name, parent);
        g.AddComponent<Image>();
        var button = g.AddComponent<Button>();
        if (click != null)
            button.onClick.AddListener(click);
        return button;
    }

    static Image Bar(string name, Transform parent) => Node(name, parent).AddComponent<Image>();

    static T Prefab<T>(Func<T> make) where T : UnityEngine.Object => Host.Asset(null, make);

    static Camera AddCamera(Vector3 position)
    {
        var cam = Node("Main Camera").AddComponent<Camera>();
        cam.transform.localPosition = position;
        return cam;
    }

    /// <summary>
    /// Sizes the canvas rect to the current screen, the same size LoadScene gives its FirstPanel.
    /// </summary>
    static Canvas AddCanvas()
    {
        var canvas = Node("Canvas").AddComponent<Canvas>();
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        return canvas;
    }

    static AudioClip Clip(string name) => new AudioClip { name = name };

    /// <summary>
    /// LoadScene: the loader with its progress panel and first panel, plus the store, sound, game
    /// and language helpers.
    /// </summary>
    static void BuildLoadScene()
    {
        var loader = Node("Loader").AddComponent<LoadSceneManager>();
        var panel = Node("LoadPanel", loader.transform);
        loader.loadPanelObject = panel;
        loader.percentText = Label("Percent", panel.transform, "0%");
        loader.percentBar = Bar("PercentBar", panel.transform);
        loader.loadingObjects = new[] { Node("Spinner", panel.transform) };
        var first = Node("FirstPanel", loader.transform);
        ((RectTransform)first.transform).sizeDelta = new Vector2(Screen.width, Screen.height);
        Label("Title", first.transform, "Loading");
        loader.loadFirstPanelObject = first;

        Node("GlobalStoreHelper").AddComponent<GlobalStoreHelper>();

        var soundObject = Node("SoundManager");
        var sound = soundObject.AddComponent<SoundManager>();
        sound.musicSource = soundObject.AddComponent<AudioSource>();
        sound.effectSource = soundObject.AddComponent<AudioSource>();
        sound.beginMusic = Clip("BeginMusic");
        sound.gameMusic = Clip("GameMusic");
        sound.tapAudio = Clip("Tap");
        sound.breakAudio = Clip("Break");
        sound.gameOver = Clip("GameOver");
        sound.gameOverSuccess = Clip("GameOverSuccess");
        // Five score clips, indexes 0 to 4.
        sound.gameGetScore = new[] { Clip("Score1"), Clip("Score2"), Clip("Score3"), Clip("Score4"), Clip("Score5") };

        // GlobalGameHelper.Awake keeps the first instance across scene loads and destroys later
        // ones. Building LoadScene again therefore leaves the first instance, with its four
        // background colours, in place.
        Node("GlobalGameHelper").AddComponent<GlobalGameHelper>().colors = new[] { new Color(0.4f, 0.7f, 0.9f), new Color(0.9f, 0.6f, 0.4f), new Color(0.5f, 0.8f, 0.5f), new Color(0.8f, 0.5f, 0.8f) };
        Node("I18N").AddComponent<I18N>();
    }

    /// <summary>
    /// MainScene: UI pages under one canvas, the game controllers and the online room, and the 3D
    /// field with its prefabs.
    /// </summary>
    static void BuildMainScene()
    {
        var cam = AddCamera(new Vector3(0f, 0.5f, -12f));
        var canvas = AddCanvas().transform;

        var mainObject = Node("MainController");
        var main = mainObject.AddComponent<MainController>();
        var player = Node("PlayerController").AddComponent<PlayerController>();
        Node("MainSceneController").AddComponent<MainSceneController>();
        Node("ScoreManager").AddComponent<ScoreManager>();
        // Both network components set their static instance in Awake; the online page buttons and
        // Program's peer command reach them through it.
        var lucky = Node("LuckyP2PNet").AddComponent<LuckyP2PNet>();
        var online = Node("PlayerP2PNet").AddComponent<PlayerP2PNet>();
        main.cam = cam;
        main.mainCanvas = canvas.GetComponent<Canvas>();
        main.mainCanvasRect = (RectTransform)canvas;
        player.gameCameraMain = cam;

        player.bgPanel0 = Bar("Background", canvas).gameObject;
        player.loadScreenParent = Node("LoadScreenParent", canvas);
        player.loadScreenPrefab = Prefab(() => Node("LoadScreen").AddComponent<Image>().gameObject);

        // Page(id) indexes this list, so the numbered sections below follow this order. Reordering
        // the names moves each section, and the targets of the numbers passed to GamePrepare and
        // GamePrepareHide, onto different pages.
        string[] pageNames = { "TopBar", "Menu", "PlayHud", "ContinuePanel", "GameOverPanel", "HowToPlay", "Language", "Help", "OnlineRoom", "OnlineRank", "OnlineRule", "OnlineScore" };
        var pages = new List<GameObject>();
        foreach (var pageName in pageNames)
            pages.Add(Node(pageName, canvas));
        main.gamePages = pages;
        Transform Page(int id) => pages[id].transform;

        // 0 top bar
        main.coinText = Label("Coins", Page(0));
        main.coinAddTextPrefab = Prefab(() => Node("CoinAdd").AddComponent<Text>().gameObject);

        // 1 menu
        Btn("StartBtn", Page(1), player.GameStart);
        Btn("HowToPlayBtn", Page(1), () => main.GamePrepare(5));
        Btn("LanguageBtn", Page(1), () => main.GamePrepare(6));
        Btn("OnlineBtn", Page(1), () => main.GamePrepare(8));
        Btn("StoreBtn", Page(1), () => LoadSceneManager.instance.LoadScene("StoreScene"));

        // 2 play HUD
        player.scoreTxt = Label("Score", Page(2));
        player.levelTxt = Label("Level", Page(2));
        player.moveTxt = Label("Moves", Page(2));
        // Starts the GamePowerUp coroutine on the player object; the button's icon is a child
        // named Image.
        player.hintBtn = Btn("HintBtn", Page(2), () => player.StartCoroutine(player.GamePowerUp()));
        Bar("Image", player.hintBtn.transform);
        player.hintStorePanel = Node("HintStore", Page(2));
        player.gameDrawAddScorePrefab = Prefab(() => Node("AddScore").AddComponent<Text>());

        // 3 continue: a bar and an icon inside each button
        var videoBtn = Btn("VideoBtn", Page(3));
        var coinBtn = Btn("CoinBtn", Page(3));
        // Btn adds the Button before BtnManager is added, because BtnManager.Awake looks up the
        // Button to attach its click handler, and Unity runs Awake inside AddComponent on an
        // active object. btnId is set afterwards, which works because BtnClick reads it only at
        // click time. Per BtnManager, 21 continues after a finished rewarded video and 22
        // continues for coins.
        foreach (var (button, id) in new[] { (videoBtn, 21), (coinBtn, 22) })
        {
            Bar("Image", button.transform);
            button.gameObject.AddComponent<BtnManager>().btnId = id;
        }
        // The Bar children are added after the icon Images, so each continue button's children are
        // Image, then Bar.
        main.gameContinueVideoBar = Bar("Bar", videoBtn.transform);
        main.gameContinueCoinBar = Bar("Bar", coinBtn.transform);
        // Grey marks a disabled bar; two colours are given for the enabled state.
        main.gameBarDisableColor = new Color(0.36f, 0.36f, 0.36f);
        main.gameBarEnableColors = new[] { Color.white, Color.yellow };

        // 4 game over
        var arcade = Node("Arcade", Page(4));
        main.gameArcadeModePanel = arcade;
        main.gameOverScoreText = Label("Score", arcade.transform);
        main.gameOverRecordScoreText = Label("Record", arcade.transform);
        main.gameOverRecordNowScoreText = Label("RecordToday", arcade.transform);
        main.gameOverRecordMsgText = Label("RecordMsg", arcade.transform);
        var level = Node("Level", Page(4));
        main.gameLevelModePanel = level;
        main.gameOverSuccess = Label("Success", level.transform);
        main.gameOverScoreBg = Node("ScoreBg", Page(4));
        var tapToStart = Node("TapToStart", Page(4));
        // TapToStart carries a Text and a Button but no Image.
        main.gameOverTapToStart = tapToStart.AddComponent<Text>();
        main.gameOverTapToStart.text = "Tap to start";
        tapToStart.AddComponent<Button>().onClick.AddListener(player.GameStart);
        main.gameOverSuccessColor = Color.yellow;
        main.gameOverFailedColor = Color.white;
        main.gameFailedEffectPrefab = Prefab(() => Node("FailedEffect").AddComponent<ParticleSystem>());

        // 5 how to play, 6 language, 7 help
        Label("Text", Page(5), "Tap a creature to clear it with the same kind around it.");
        Btn("CloseBtn", Page(5), () => main.GamePrepareHide(5));
        Btn("CloseBtn", Page(6), () => main.GamePrepareHide(6));
        // The prefab leaves btnId at 0, which BtnClick ignores, so whatever places these buttons
        // has to set 600 + i for language i.
        main.langBtnPrefab = Prefab(() =>
        {
            var button = Btn("LangBtn", null);
            Label("Text", button.transform);
            button.gameObject.AddComponent<BtnManager>();
            return button.gameObject;
        });
        player.helpFinger = Bar("Finger", Page(7));
        player.helpText = Label("Text", Page(7));

        // 8 online room, 9 rank, 10 rule, 11 scores
        Label("Text", Page(8), "Waiting for a player to join");
        Btn("RuleBtn", Page(8), () => main.GamePrepare(10));
        // Closing the room page calls GameServerStop, which closes the UDP socket, sets gameMode
        // back to 0 and calls GamePrepare(0).
        Btn("CloseBtn", Page(8), lucky.GameServerStop);
        online.rankParent = Node("Rows", Page(9));
        online.rankRowPrefab = Prefab(() => Node("RankRow").AddComponent<Text>());
        Btn("CloseBtn", Page(9), lucky.GameServerStop);
        Label("Text", Page(10), "Play the same creatures as the other phones; end ahead of every one of them by the set margin to win.");
        // Closing the rule page goes back to the room page, page 8.
        Btn("CloseBtn", Page(10), () => { main.GamePrepareHide(10); main.GamePrepareShow(8); });
        online.scorePanelText = Label("Scores", Page(11));
        Btn("RankBtn", Page(11), () => main.GamePrepare(9));
        Btn("CloseBtn", Page(11), lucky.GameServerStop);

        // message pages
        main.msgMainPage = Node("Msg", canvas, false);
        var rule = Node("Rule", main.msgMainPage.transform);
        Label("Text", rule.transform, "Finish @ points ahead of every other player to win.");
        Btn("OkBtn", rule.transform, () => { main.GameHideMsg(); main.GamePrepare(0); });
        main.msgPages = new[] { rule };

        // the 3D field
        player.groundParent = Node("Ground");
        player.groundParent.transform.localPosition = new Vector3(0f, -2f, 0f);
        var floor = Node("Floor");
        // Four corners at ±5 on x and z, at height 0.
        floor.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new[] { new Vector3(-5f, 0f, -5f), new Vector3(5f, 0f, -5f), new Vector3(-5f, 0f, 5f), new Vector3(5f, 0f, 5f) } };
        floor.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "Floor" };
        // WaveGen is attached but starts disabled.
        floor.AddComponent<WaveGen>().enabled = false;
        player.floorGround = floor;
        player.floorGroundColors = new[] { new Color(0.3f, 0.5f, 0.9f), new Color(0.5f, 0.5f, 0.5f) };

        player.gameEviMapParent = Node("Map");
        player.gameEviTileParent = Node("Tiles");
        // Two rows of three tile renderers, named Row0 and Row1, each with Tile0 to Tile2.
        for (int row = 0; row < 2; row++)
        {
            var tiles = Node("Row" + row, player.gameEviTileParent.transform);
            for (int i = 0; i < 3; i++)
                Node("Tile" + i, tiles.transform).AddComponent<MeshRenderer>();
        }
        var environments = new List<LevelEviMap>();
        // The foreach variable is fresh on each iteration, so each map factory keeps its own name.
        // The weights are 3, 5 and 2, out of a total of 10.
        foreach (var (name, weight) in new[] { ("Forest", 3), ("Desert", 5), ("Snow", 2) })
            environments.Add(new LevelEviMap { mapPrefab = Prefab(() => Node(name)), blockMaterial = new Material { name = name }, randomWeight = weight });
        player.gameEviConfig = environments.ToArray();

        // A stick is a 0.8 cube collider with a BlockManager, an empty Body child, and a Status
        // child holding the Shield. The Shield starts inactive and is given to the BlockManager as
        // statusShield.
        player.stickPrefab = Prefab(() =>
        {
            var stick = Node("StickParent");
            stick.AddComponent<BoxCollider>().size = new Vector3(0.8f, 0.8f, 0.8f);
            var block = stick.AddComponent<BlockManager>();
            Node("Body", stick.transform);
            var shield = Node("Shield", Node("Status", stick.transform).transform, false);
            shield.AddComponent<MeshRenderer>().sharedMaterial = new Material { name = "Shield" };
            block.statusShield = shield;
            return stick;
        });
        player.stoneEffectPrefab = Prefab(() => Node("StoneEffect").AddComponent<ParticleSystem>());
        player.gameDrawTouchPrefab = Prefab(() => Node("Touch"));
        player.gameOverEffectPrefab = Prefab(() => Node("SuccessEffect").AddComponent<ParticleSystem>());
        player.gameOverEffectPrefab2 = Prefab(() => Node("SuccessEffect99").AddComponent<ParticleSystem>());
    }

    /// <summary>
    /// StoreScene: a coin label, a product parent and a buy-button prefab, with Restore and Back
    /// wired to the store controller.
    /// </summary>
    static void BuildStoreScene()
    {
        AddCamera(Vector3.zero);
        var canvas = AddCanvas().transform;
        var store = Node("StoreSceneCtroller").AddComponent<StoreSceneCtroller>();
        store.coinText = Label("Coins", canvas);
        store.buyBtnParent = Node("Products", canvas);
        store.buyBtnPrefab = Prefab(() =>
        {
            var button = Btn("BuyBtn", null);
            Label("Text", button.transform);
            return button.gameObject;
        });
        Btn("RestoreBtn", canvas, store.StoreRestore);
        Btn("BackBtn", canvas, store.StoreBack);
    }

    /// <summary>
    /// Makes new controllers on every call, one per stickerActions entry, in the same order.
    /// </summary>
    static RuntimeAnimatorController[] Controllers()
    {
        return Array.ConvertAll(stickerActions, action => new RuntimeAnimatorController { name = action });
    }

    static void BuildStickerScene()
    {
        AddCamera(Vector3.zero);
        var canvas = AddCanvas().transform;
        var maker = Node("Pages", canvas).AddComponent<LuckyPanelMaker>();
        maker.pagePrefab = Prefab(() =>
        {
            var page = Node("Page");
            Node("Panel", page.transform);
            return page;
        });
        var sticker = Node("StickerController").AddComponent<AppleStickerController>();
        sticker.stickPanelMaker = maker;
        sticker.stickPrefab = Prefab(() => Node("Sticker"));
        sticker.stickActions = Controllers();
    }

    static void BuildIconScene()
    {
        AddCamera(Vector3.zero);
        // One character with an Animator on the first (Idle) controller; the icon controller
        // receives the action names, not controllers.
        var icon = Node("IconController").AddComponent<IconController>();
        var character = Node("Hamsto00");
        character.AddComponent<Animator>().runtimeAnimatorController = Controllers()[0];
        icon.stickObject = character;
        icon.stickActions = stickerActions;
    }
}
