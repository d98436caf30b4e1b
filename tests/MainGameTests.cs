/*
 * Drives the single-player game end to end through the host. Each test starts from a fresh
 * install, boots from the loading scene to the menu, then clicks buttons, taps creatures on screen
 * and advances simulated time before checking texts, pages, saved preferences and the creature
 * list. Pages are read by index from MainController.gamePages, texts by their scene path, and
 * creatures from PlayerController.instance.stickList. Tests that need several starting states call
 * Fresh again mid-test, so each part gets new preferences, a new save folder and a random
 * generator reseeded with 0. The 10 moves, 557 target and 35 creatures are what level 1 gives on a
 * fresh save.
 */
using System.IO;
using System.Linq;
using Honeti;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MainGameTests : Play
{
    const string Moves = "Canvas/PlayHud/Moves", Score = "Canvas/PlayHud/Score", Coins = "Canvas/TopBar/Coins";

    static PlayerController Player => PlayerController.instance;

    [Fact]
    public void LoadingScreenRisesTo100AndOpensMainScene()
    {
        Host.Load("LoadScene");
        var loader = LoadSceneManager.instance;
        var first = loader.loadFirstPanelObject;
        Host.Run(0.1f);
        // 0.1 s into loading, the text reads 22% and the bar sits between 0.2 and 0.3; by 0.4 s in
        // total the main scene is active at 100%.
        Assert.Equal("22%", loader.percentText.text);
        Assert.InRange(loader.percentBar.fillAmount, 0.2f, 0.3f);
        Host.Run(0.3f);
        Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
        Assert.Equal("100%", loader.percentText.text);
        Assert.Equal(1f, loader.percentBar.fillAmount);
        Assert.False(loader.loadPanelObject.activeSelf);
        Assert.True(first.transform.localPosition.y > 0f);
        Host.Run(2f);
        Assert.True(first == null);

        // The percent text and bar are optional: without them the scene still opens.
        Fresh();
        Host.Load("LoadScene");
        LoadSceneManager.instance.percentText = null;
        LoadSceneManager.instance.percentBar = null;
        Host.Run(0.5f);
        Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void MenuShowsPageOneWithMusicAndTurnsCoinTimerIntoCoins()
    {
        // Set before Boot. The expected C02 with 7.5 left means each 10 of timer became one coin
        // on a save with no coins: 27.5 = 2 × 10 + 7.5.
        MainController.coinTimer = 27.5f;
        Boot();
        Assert.True(PageShown(1));
        Assert.False(PageShown(2));
        Assert.Equal("C02", MainController.instance.coinText.text);
        Assert.Equal(7.5f, MainController.coinTimer);
        var sound = SoundManager.instance;
        Assert.True(sound.IsMusicOn());
        Assert.Same(sound.beginMusic, sound.musicSource.clip);
    }

    [Fact]
    public void StartBuildsTheEnvironmentAndDrawsCreaturesOneByOne()
    {
        Boot();
        Assert.True(Host.Click("StartBtn"));
        Assert.Equal("LoadScreen(Clone)", Player.loadScreenParent.transform.GetChild(0).name);
        Host.Run(1f);
        Assert.InRange(Player.stickList.Count, 5, 15);
        Host.Run(4f);
        Assert.Equal(35, Player.stickList.Count);
        Assert.Equal("10", Shown(Moves));
        Assert.Equal("00-01", Shown("Canvas/PlayHud/Level"));
        Assert.Equal("557", Shown(Score));
        var environment = Player.gameEviConfig[Player.gameEviNowId];
        Assert.Equal(environment.mapPrefab.name + "(Clone)", Player.gameEviMapParent.transform.GetChild(0).name);
        Assert.Same(environment.blockMaterial, Player.gameEviTileParent.transform.GetChild(0).GetChild(0).GetComponent<MeshRenderer>().material);

        // A random skin among several unlocked ones: the next level starts as well.
        Fresh();
        // StickId -1 with three unlocked skins lets the skin be picked at random; after a lost
        // round, TapToStart must fill a second level to 35 with a skin in 0..2.
        PlayerPrefs.SetInt("StickId", -1);
        PlayerPrefs.SetString("StickUnlocked", ",0,1,2,");
        Boot();
        StartLevel();
        LoseRound();
        Assert.True(Host.Click("TapToStart"));
        Host.Run(5f);
        Assert.Equal(35, Player.stickList.Count);
        Assert.InRange(Player.stickNowId, 0, 2);
    }

    [Fact]
    public void CreaturesRiseWanderInsideTheBoxAndRemovedOnesFlyOff()
    {
        Boot();
        Host.Click("StartBtn");
        Host.Run(0.5f);
        var rising = Player.stickList[0].transform;
        float y = rising.localPosition.y;
        Host.Run(0.3f);
        Assert.InRange(rising.localPosition.y - y, 0.8f, 1f);
        for (int i = 0; i < 20; i++)
        {
            Host.Run(0.5f);
            // Only settled creatures, those with bornStatus 10, are checked. Over ten seconds each
            // must stay within stickMinPos..stickMaxPos, with 0.2 of slack, and keep its turn
            // timer in -0.1..3.
            foreach (var stick in Player.stickList.Where(s => s.bornStatus == 10))
            {
                Vector3 p = stick.transform.localPosition;
                Assert.InRange(p.x, Player.stickMinPos.x - 0.2f, Player.stickMaxPos.x + 0.2f);
                Assert.InRange(p.y, Player.stickMinPos.y - 0.2f, Player.stickMaxPos.y + 0.2f);
                Assert.InRange(p.z, Player.stickMinPos.z - 0.2f, Player.stickMaxPos.z + 0.2f);
                Assert.InRange(stick.moveTurnTimer, -0.1f, 3f);
            }
        }
        Host.Tap(Program.StickOnScreen(0));
        // A negative itemStatus marks a removed creature; it is expected to reach -4 within a
        // second and to be destroyed three seconds later.
        var removed = Player.stickList.First(s => s.itemStatus < 0);
        Host.Run(1f);
        Assert.Equal(-4, removed.itemStatus);
        Host.Run(3f);
        Assert.True(removed == null);
    }

    /// <summary>
    /// Counts the live creatures (itemStatus &gt;= 0) of the tapped one's itemSubType whose offset
    /// from it is strictly inside stickTouchPos on every axis. The tapped creature counts itself,
    /// since its offset is zero. The result predicts how many creatures one tap removes.
    /// </summary>
    static int SameKindInBox(BlockManager tapped) => Player.stickList.Count(s =>
    {
        Vector3 d = s.transform.localPosition - tapped.transform.localPosition;
        return s.itemStatus >= 0 && s.itemSubType == tapped.itemSubType && Mathf.Abs(d.x) < Player.stickTouchPos.x && Mathf.Abs(d.y) < Player.stickTouchPos.y && Mathf.Abs(d.z) < Player.stickTouchPos.z;
    });

    [Fact]
    public void TapRemovesTheSameKindInTheTouchBoxScoresAndRefills()
    {
        Boot();
        StartLevel();
        Vector3 screen = Program.StickOnScreen(3);
        Assert.True(Physics.Raycast(Camera.main.ScreenPointToRay(screen), out var hit));
        int n = SameKindInBox(hit.transform.GetComponent<BlockManager>());
        Host.Tap(screen);
        Assert.Equal(n, Player.stickList.Count(s => s.itemStatus < 0));
        Host.Run(0.6f);
        // Removing n creatures costs n*n*5 from the target. With n = 3 the popup reads -45, the
        // target falls from 557 to 512, and moves drop from 10 to 09.
        Assert.Equal("-" + n * n * 5, Host.All<Text>().Single(t => t.name == "AddScore(Clone)").text);
        Host.Run(0.5f);
        Assert.Equal((557 - n * n * 5).ToString(), Shown(Score));
        Assert.Equal("09", Shown(Moves));
        Host.Run(4f);
        Assert.Equal(35, Player.stickList.Count);
    }

    [Fact]
    public void ReachingTheTargetSavesTheNextLevelAndShowsSuccess()
    {
        Boot();
        StartLevel();
        PlayerController.levelTarget = 1;
        TapStick(0);
        Host.Run(1f);
        Assert.True(PageShown(4));
        Assert.Equal("SUCCESS", Shown("Canvas/GameOverPanel/Level/Success"));
        // On a fresh save, slot 0 becomes {2, 2, 0}: the next level, the max level and a third
        // value. The same text is written to LevelBackUp_0.txt in the persistent data folder.
        Assert.Equal(new[] { 2, 2, 0 }, GlobalHelper.LevelDataRead(0));
        Assert.Equal(1, PlayerPrefs.GetInt("TotalLevel"));
        Assert.Equal("C02", Shown(Coins));
        Assert.Equal("2,2,0", File.ReadAllText(Path.Combine(Application.persistentDataPath, "LevelBackUp_0.txt")));
        Assert.Contains(Host.All<ParticleSystem>(), p => p.name == "SuccessEffect(Clone)");
    }

    [Fact]
    public void LosingShowsTheGameOverPageOrTheContinuePage()
    {
        Boot();
        StartLevel();
        LoseRound();
        Assert.True(PageShown(4));
        Assert.False(PageShown(3));
        Assert.Equal("GAME OVER", Shown("Canvas/GameOverPanel/Level/Success"));
        Assert.Equal(1, GlobalHelper.GetPlayTimes());

        Fresh();
        // With six plays and 20 coins, continue page 3 shows instead of game over. Its bar is
        // partly filled at 2 s, and by 4.5 s it gives way to page 4.
        PlayerPrefs.SetInt("PlayTimes", 6);
        PlayerPrefs.SetInt("Coins", 20);
        Boot();
        StartLevel();
        LoseRound();
        Assert.True(PageShown(3));
        Assert.False(PageShown(4));
        Host.Run(2f);
        Assert.InRange(MainController.instance.gameContinueVideoBar.fillAmount, 0.05f, 0.6f);
        Host.Run(2.5f);
        Assert.True(PageShown(4));
        Assert.False(PageShown(3));
    }

    [Fact]
    public void ContinueWithCoinsPaysAndAddsTenMoves()
    {
        PlayerPrefs.SetInt("PlayTimes", 6);
        PlayerPrefs.SetInt("Coins", 20);
        Boot();
        StartLevel();
        LoseRound();
        // btnId 22 is expected when the continue is paid in coins, against 21 for the video
        // continue in AContinueNeedsPlaysAScoreAndAVideoOrCoins.
        Assert.Equal(22, GameObjectNamed("VideoBtn").GetComponent<BtnManager>().btnId);
        Assert.True(Host.Click("VideoBtn"));
        // Continuing takes 10 of the 20 coins, resets moves to 10 and returns to play page 2; the
        // next tap then spends one move.
        Assert.Equal("C10", Shown(Coins));
        Assert.Equal("10", Shown(Moves));
        Assert.True(PageShown(2));
        Assert.False(PageShown(3));
        Host.Run(6f);
        TapStick(0);
        Assert.Equal("09", Shown(Moves));
    }

    static GameObject GameObjectNamed(string name) => Host.All<Button>().First(b => b.name == name).gameObject;

    [Fact]
    public void HelpTutorialOnTheFirstPlaysInTwoSteps()
    {
        Boot();
        StartLevel();
        // On the first play, page 7 shows ^help_0 and a finger within 0.2 in x of the first
        // creature. One tap moves to ^help_1, a second closes the page.
        Assert.True(PageShown(7));
        Assert.Equal(I18N.instance.getValue("^help_0"), Shown("Canvas/Help/Text"));
        Assert.True(Player.helpFinger.gameObject.activeSelf);
        Assert.InRange(Player.helpFinger.transform.position.x - Player.stickList[0].transform.position.x, -0.2f, 0.2f);
        TapStick(0);
        Assert.Equal(I18N.instance.getValue("^help_1"), Shown("Canvas/Help/Text"));
        TapStick(0);
        Assert.False(PageShown(7));

        Fresh();
        PlayerPrefs.SetInt("PlayTimes", 2);
        Boot();
        StartLevel();
        Assert.False(PageShown(7));
    }

    [Fact]
    public void HowToPlayOpensOverTheMenuAndCloses()
    {
        Boot();
        Assert.True(Host.Click("HowToPlayBtn"));
        Assert.True(PageShown(5));
        Assert.True(PageShown(1));
        Assert.True(Host.Click("CloseBtn"));
        Assert.False(PageShown(5));
        Assert.True(PageShown(1));
    }

    [Fact]
    public void LanguagePageListsEachLanguageInItsOwnAndSwitches()
    {
        Boot();
        Assert.True(Host.Click("LanguageBtn"));
        var buttons = Host.All<Button>().Where(b => b.name == "LangBtn(Clone)").ToList();
        Assert.Equal(new[] { "English", "简体中文", "繁體中文" }, buttons.Select(b => b.GetComponentInChildren<Text>().text));
        Assert.Equal(new[] { false, true, true }, buttons.Select(b => b.enabled));
        // Two columns at x = ±190, with rows 170 apart from y = 127.5; the third button starts the
        // second row at (-190, -42.5).
        Assert.Equal(new[] { -190f, 190f, -190f }, buttons.Select(b => ((RectTransform)b.transform).anchoredPosition.x));
        Assert.Equal(new[] { 127.5f, 127.5f, -42.5f }, buttons.Select(b => ((RectTransform)b.transform).anchoredPosition.y));
        // Index 2 clicks the third LangBtn(Clone). The list is fetched again after switching, and
        // now only the ZH_TW button is disabled.
        Assert.True(Host.Click("LangBtn(Clone)", 2));
        Assert.Equal(LanguageCode.ZH_TW, I18N.instance._gameLang);
        buttons = Host.All<Button>().Where(b => b.name == "LangBtn(Clone)").ToList();
        Assert.Equal(new[] { true, true, false }, buttons.Select(b => b.enabled));
        Assert.Equal("遊戲結束", I18N.instance.getValue("^game_over"));
    }

    [Fact]
    public void HintShieldsTheNewestCreatureForTenSeconds()
    {
        Boot();
        StartLevel();
        var newest = Player.stickObject;
        var shield = newest.transform.Find("Status").GetChild(0).gameObject;
        Assert.True(Host.Click("HintBtn"));
        Assert.True(shield.activeSelf);
        // The shielded creature's itemStatus is 1, falling back to 0 when the shield ends. The
        // hint button stays disabled while its image refills, under half at 5 s and back to 1
        // after 10.5 s.
        Assert.Equal(1, newest.GetComponent<BlockManager>().itemStatus);
        Assert.False(Player.hintBtn.enabled);
        Host.Run(5f);
        Assert.InRange(Player.hintBtn.image.fillAmount, 0.1f, 0.5f);
        Host.Run(5.5f);
        Assert.False(shield.activeSelf);
        Assert.Equal(0, newest.GetComponent<BlockManager>().itemStatus);
        Assert.True(Player.hintBtn.enabled);
        Assert.Equal(1f, Player.hintBtn.image.fillAmount);
    }

    [Fact]
    public void FloorWavesAndANegativeWaveTypeFlattensIt()
    {
        Boot();
        var floor = Player.floorGround;
        var mesh = floor.GetComponent<MeshFilter>().mesh;
        var before = mesh.vertices.Select(v => v.y).ToArray();
        Host.Run(0.5f);
        Assert.NotEqual(before, mesh.vertices.Select(v => v.y).ToArray());
        // With FloorWaveType -1, a direct GameDrawFloorWave call disables WaveGen, sets every
        // vertex height to 0 and takes floorGroundColors[1].
        PlayerPrefs.SetInt("FloorWaveType", -1);
        Player.GameDrawFloorWave();
        Assert.False(floor.GetComponent<WaveGen>().enabled);
        Assert.All(mesh.vertices, v => Assert.Equal(0f, v.y));
        Assert.Equal(Player.floorGroundColors[1], floor.GetComponent<MeshRenderer>().material.color);
    }

    [Theory]
    [InlineData(1, "10", "557", 35)]
    [InlineData(20, "11", "742", 38)]
    [InlineData(30, "12", "872", 41)]
    [InlineData(45, "12", "950", 44)]
    public void LevelRulesGiveMovesTargetKindsAndCount(int level, string moves, string target, int count)
    {
        PlayerPrefs.SetInt("Level_0", level);
        Boot();
        StartLevel();
        Assert.Equal(moves, Shown(Moves));
        Assert.Equal(target, Shown(Score));
        Assert.Equal(count, Player.stickList.Count);
        // The number of kinds must lie between 2 and (count - 20) / 3: 35 creatures allow at most
        // 5 kinds, 44 at most 8.
        Assert.InRange(Player.stickList.Select(s => s.itemSubType).Distinct().Count(), 2, (count - 20) / 3);
    }

    static string Layout(int level)
    {
        Fresh();
        PlayerPrefs.SetInt("Level_0", level);
        Boot();
        StartLevel();
        return string.Join(" ", Player.stickList.Select(s => s.itemSubType + "@" + s.transform.localPosition));
    }

    [Fact]
    public void TheSameLevelLaysOutTheSameCreatures()
    {
        // Fresh reseeds the random generator with 0 each time, so two runs of level 3 match even
        // without level seeding; levels 3 and 4 must still differ.
        Assert.Equal(Layout(3), Layout(3));
        Assert.NotEqual(Layout(3), Layout(4));
    }

    [Fact]
    public void OnlySameKindInsideTheTouchBoxIsRemoved()
    {
        PlayerPrefs.SetInt("PlayTimes", 2);
        Boot();
        StartLevel();
        var sticks = Player.stickList;
        // The first six creatures get kind a and the rest b = a + 100. The first seven are placed
        // around (0, 2.5, 0), and all the others are moved to (-2.5, 1.5, -4).
        int a = sticks[0].itemSubType, b = a + 100;
        Vector3 at = new Vector3(0f, 2.5f, 0f);
        Vector3[] offsets = { Vector3.zero, new Vector3(1.4f, 0f, 0f), new Vector3(0f, 1.9f, 0f), new Vector3(0f, 0f, 1.4f), new Vector3(1.6f, 0f, 0f), new Vector3(0f, 0f, 1.6f), new Vector3(0.5f, 0f, 0f) };
        for (int i = 0; i < sticks.Count; i++)
        {
            sticks[i].itemSubType = i < 6 ? a : b;
            sticks[i].transform.localPosition = i < offsets.Length ? at + offsets[i] : new Vector3(-2.5f, 1.5f, -4f);
        }
        Host.Tap(Camera.main.WorldToScreenPoint(sticks[0].transform.position));
        // Offsets of 1.4 on x or z and 1.9 on y are inside the touch box; 1.6 on x or z is
        // outside. The seventh creature, only 0.5 away, is of kind b. Four removed cost 4 × 4 × 5
        // = 80 from the 557 target.
        Assert.Equal(new[] { true, true, true, true, false, false, false }, sticks.Take(7).Select(s => s.itemStatus < 0));
        Host.Run(1.5f);
        Assert.Equal((557 - 80).ToString(), Shown(Score));
    }

    static void Win(int level, int levelMax)
    {
        Fresh();
        GlobalHelper.LevelDataSet(0, level, levelMax, 0, true);
        Boot();
        StartLevel();
        PlayerController.levelTarget = 1;
        TapStick(0);
        Host.Run(1f);
    }

    [Fact]
    public void WinningAdvancesTheSavedLevelAndWrapsPastMaxLevel()
    {
        // Winning level 200 of max 200 wraps to level 1, raises the max to 201, sets the third
        // value to 1 and shows SuccessEffect99.
        Win(200, 200);
        Assert.Equal(new[] { 1, 201, 1 }, GlobalHelper.LevelDataRead(0));
        Assert.Equal(1, PlayerPrefs.GetInt("TotalLevel"));
        Assert.Contains(Host.All<ParticleSystem>(), p => p.name == "SuccessEffect99(Clone)");

        // Winning level 5 below max 10 only moves on to 6. TotalLevel stays 0 and one coin is
        // given, against two for the fresh first win.
        Win(5, 10);
        Assert.Equal(new[] { 6, 10, 0 }, GlobalHelper.LevelDataRead(0));
        Assert.Equal(0, PlayerPrefs.GetInt("TotalLevel"));
        Assert.Equal("C01", Shown(Coins));
    }

    static void Lose(int playTimes, int coins, bool video, int target = 0)
    {
        Fresh();
        PlayerPrefs.SetInt("PlayTimes", playTimes);
        PlayerPrefs.SetInt("Coins", coins);
        Advertisement.SetVideoReadyForTest(video);
        Boot();
        StartLevel();
        if (target > 0)
            PlayerController.levelTarget = target;
        LoseRound();
    }

    [Fact]
    public void AContinueNeedsPlaysAScoreAndAVideoOrCoins()
    {
        // No continue with five plays, with neither coins nor a video, or with the target raised
        // to 100000.
        Lose(5, 20, false);
        Assert.True(PageShown(4));
        Lose(6, 0, false);
        Assert.True(PageShown(4));
        Lose(6, 20, false, 100000);
        Assert.True(PageShown(4));

        // A ready video alone gives the continue page with btnId 21. CoinBtn can't be clicked, and
        // the video continue restores 10 moves without touching the coins.
        Lose(6, 0, true);
        Assert.True(PageShown(3));
        Assert.Equal(21, GameObjectNamed("VideoBtn").GetComponent<BtnManager>().btnId);
        Assert.False(Host.Click("CoinBtn"));
        Assert.True(Host.Click("VideoBtn"));
        Assert.Equal("10", Shown(Moves));
        Assert.Equal("C00", Shown(Coins));

        Lose(6, 20, false);
        Assert.True(PageShown(3));
        Assert.False(Host.Click("CoinBtn"));
    }

    [Fact]
    public void TheRecordMessageComparesTodayFirstThenAllTime()
    {
        PlayerPrefs.SetInt("HighScore", 100);
        PlayerPrefs.SetInt("TodayHighScore", 500);
        // A stored today's-best day that is not today makes the old today best read as 0. Scoring
        // 70 then saves it as today's best, while the all-time 100 stays.
        PlayerPrefs.SetString("TodayHighScoreDate", "20000101");
        Boot();
        StartLevel();
        var score = ScoreManager.instance;
        Assert.Equal(100, score.OldHighScore);
        Assert.Equal(0, score.OldTodayHighScore);
        score.AddScore(70);
        Assert.Equal(70, PlayerPrefs.GetInt("TodayHighScore"));
        Assert.Equal(100, PlayerPrefs.GetInt("HighScore"));

        // GamePrepare(1) runs again for each score. With a today best of 50, 120 beats the
        // all-time 100, 70 beats only today's best, and 50 ties and shows no message.
        PlayerController.world = -1;
        score.OldTodayHighScore = 50;
        foreach (var (points, message) in new[] { (120, "^high_score"), (70, "^high_score_now"), (50, null) })
        {
            score.Score = points;
            MainController.instance.GamePrepare(1);
            Assert.Equal(message == null ? "" : I18N.instance.getValue(message), Shown("Canvas/GameOverPanel/Arcade/RecordMsg"));
        }
        Assert.Equal("100", Shown("Canvas/GameOverPanel/Arcade/Record"));
        Assert.Equal("050", Shown("Canvas/GameOverPanel/Arcade/RecordToday"));
    }
}
