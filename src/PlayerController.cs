using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Collections;
using System.Linq;
using DG.Tweening;

using Honeti;
public class PlayerController : MonoBehaviour
{
    //游戏模式
    public int gameMode = 0;
    /// <summary>
    /// scoreTxt shows the points still missing to levelTarget, floored at zero, or the raw score in
    /// free play; moveTxt shows the moves left as two digits, so 9 reads "09".
    /// </summary>
    public Text scoreTxt, levelTxt, moveTxt;
    /// <summary>
    /// Moves left. GameStartCall sets it to round(10 + level / 20), each GameRestart adds 10 and
    /// each clearing tap removes one; reaching zero ends the level.
    /// </summary>
    int moveTotal = 0;

    [Header("MISC")]
    public GameObject loadScreenPrefab;
    public GameObject loadScreenParent;

    [Header("EVI Settings")]
    public LevelEviMap[] gameEviConfig;
    /// <summary>
    /// Index of the environment currently built. -1 matches no entry, so the first GameStart shows
    /// the loading screen and the first GameStartCall builds an environment.
    /// </summary>
    public int gameEviNowId = -1;
    /// <summary>
    /// Environment picked by GameStart, kept here so GameStartAnimate can pass it on after the
    /// loading screen appears.
    /// </summary>
    int gameEviNextId = 0;
    public GameObject gameEviTileParent;
    public GameObject gameEviMapParent;
    [HideInInspector]
    public string gameEviSeeds = string.Empty;
    /// <summary>
    /// Sum of all randomWeight values, added up in Start; GameStart draws its number against this
    /// total.
    /// </summary>
    int gameEviRandomWeight = 0;

    [Header("Normal Settings")]
    public GameObject[] gameStartTrees;
    public GameObject[] levelTreesPrefab;
    public GameObject stickPrefab;
    public GameObject planetPrefab;
    public GameObject groundBlockPrefab, stonePrefab;
    public GameObject blockPrefab;
    public GameObject planetParent;
    public Camera gameCameraMain;
    public ParticleSystem stoneEffectPrefab;
    public GameObject stickObject;
    int gameDrawMapId = 0, stickTotal = 0;
    public Text gameDrawAddScorePrefab;
    public GameObject gameDrawTouchPrefab;
    public GameObject floorGround;
    public Color[] floorGroundColors;

    /// <summary>
    /// A zero target means free play: GameScoreUpdated never ends the level on score, and scoreTxt
    /// shows the score itself.
    /// </summary>
    public static int levelTarget = 0;    //唯一的游戏目标,分数过关
    /// <summary>
    /// -1 while a board is being set up, 0 when a tap is accepted, and 1 from a tap until
    /// GameDrawMap's next run sets it back to 0, so only one tap is handled per clear.
    /// </summary>
    public int stickStatus = -1;
    /// <summary>
    /// World position of the last tapped stick; GameDrawKillStick places its score popup there.
    /// </summary>
    public Vector3 stickZeroPos = new Vector3(0f, 0f, 0.5f);
    /// <summary>
    /// Per-axis bounds, in groundParent's local space, for the hashed position of each new stick.
    /// </summary>
    public Vector3 stickMinPos = new Vector3(-2.5f, 1.5f, -4f);
    public Vector3 stickMaxPos = new Vector3(2.5f, 3.5f, 4f);
    /// <summary>
    /// Half-sizes of the box around a tapped stick. A same-kind stick is cleared when its offset is
    /// strictly below these on all three axes, so an offset of (1.0, -1.9, 0.4) is in and (1.6, 0,
    /// 0) is out.
    /// </summary>
    public Vector3 stickTouchPos = new Vector3(1.5f, 2f, 1.5f);
    public Vector3 stickWorldPosOffset = new Vector3(0f, -2f, 0f);
    /// <summary>
    /// Number of stick kinds in the level's pool; GameStartCall sets it to 5 + round(level / 15)
    /// before GameGetStickId draws the pool.
    /// </summary>
    int gameDrawLevelStickTypeTotal = 6;
    /// <summary>
    /// Sticks on the board. Cleared ones are first marked with itemStatus -1 and removed later, and
    /// GameDrawMap refills the list up to stickTotal.
    /// </summary>
    public List<BlockManager> stickList = new List<BlockManager>();
    public Vector3 stickDeadPos = Vector3.zero;
    /// <summary>
    /// Filled from saved data by GameGetLevelData; levelMax is the highest level reached and
    /// levelMaxPlayTimes counts the starts of that level.
    /// </summary>
    public static int level = 0, levelMax = 0, world = 0, levelMaxPlayTimes = 0;
    /// <summary>
    /// Seed text for every hashed draw of kinds and positions, built from world, level and
    /// luckyHash, so the same level gives the same layout. Single-player free play replaces it with
    /// a random number.
    /// </summary>
    public string levelSeeds = string.Empty;

    [Header("GameOver")]
    public ParticleSystem gameOverEffectPrefab;
    public ParticleSystem gameOverEffectPrefab2;
    [HideInInspector]
    public int gameOverType = 0;


    [Header("Hint")]
    public Text hintTotalText;
    public GameObject hintStorePanel;
    public Image hintCoinBar, hintVideoBar, hintStoreBar;
    /// <summary>
    /// Appended to the seed of the kind pool, so changing it changes which kinds every level uses.
    /// </summary>
    public static string stickIdHash = "b9";
    public static int hintPrice = 10;
    public Button hintBtn;
    Vector2 hintBtnStartPos;
    public static int hintIsUsed = 0;
    public GameObject bgPanel0, bgPanel1, groundParent;
    /// <summary>
    /// Seconds of play, counted in Update only while the game runs and wrapped to zero after 30.
    /// </summary>
    float bgColorTime = 0f;

    //Help区
    bool helpIsShowing = false;
    /// <summary>
    /// 0 shows the first help text and the pointing finger, 1 shows the second text; any higher
    /// step closes the help page.
    /// </summary>
    int helpStep = 0;
    float helpStepOneMover = 0;
    public Image helpFinger;
    public Text helpText;
    GameObject helpStepMark;

    /// <summary>
    /// Per-world file under persistentDataPath, emptied by GameOver.
    /// </summary>
    string gameSaveDataPath;


    int stickId = 0;
    public int stickNowId = 0;
    int stickLastId = -2;
    /// <summary>
    /// Unlocked skins, split from the saved text on commas. The default ",0," splits into "", "0"
    /// and "", so the ids sit between the empty ends and GameGetStickId draws only from indices 1
    /// to Length - 2.
    /// </summary>
    string[] stickIdArray;
    string stickUnlocked = string.Empty;
    /// <summary>
    /// Kind ids allowed this level; GameDrawOneStick hashes an index into it for each new stick.
    /// </summary>
    int[] stickRandomArray;
    /// <summary>
    /// Skin indices for the random-skin setting, walked one per level start by stickRandomId and
    /// redrawn once used up.
    /// </summary>
    int[] stickIdRandomArray;
    int stickRandomId = -1;

    /// <summary>
    /// Cap on continues, and the score each extra continue costs to earn; GameStartCall recomputes
    /// both from the level and the play counts.
    /// </summary>
    int gameContinueTotalMax = 1;
    float gameContinueTotalRate = 10000f;
    /// <summary>
    /// Continues earned this level, recomputed from the score in GameScoreUpdated; GameOver offers
    /// a continue only while this exceeds gameContinueTotalNow.
    /// </summary>
    public float gameContinueTotal
    {
        get;
        private set;
    }
    /// <summary>
    /// Continues used this level; GameRestart counts it up and GameStartCall resets it.
    /// </summary>
    public float gameContinueTotalNow
    {
        get;
        private set;
    }
    /// <summary>
    /// Seconds a power-up lasts; it drives both the shield fade and the hint button's fill drain.
    /// </summary>
    float gamePowerUpMaxTime = 10f;

    public static PlayerController instance;
    /// <summary>
    /// Keeps the first instance; any later copy destroys its own GameObject at once. Update also
    /// points instance back at itself if the field has become null.
    /// </summary>
    void Awake()
    {
        if (instance)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            instance = this;
        }
    }

    /// <summary>
    /// Order matters here: GameGetLevelData must run before the save path is built, because the
    /// path uses world.
    /// </summary>
    void Start()
    {

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        bgPanel0.GetComponent<Image>().color = GlobalGameHelper.instance.colors[GlobalGameHelper.colorId];
        hintStorePanel.transform.localScale = new Vector3(1f, 1f, 1f);
        hintStorePanel.gameObject.SetActive(false);
        hintBtnStartPos = hintBtn.transform.localPosition;


        GameGetLevelData();
        gameSaveDataPath = Application.persistentDataPath + "/LevelWorld_" + world.ToString() + ".txt";

        // Falls back to ",0," when nothing is saved, which leaves skin 0 as the only unlocked one.
        stickUnlocked = PlayerPrefs.GetString("StickUnlocked", ",0,"); 
        stickIdArray = stickUnlocked.Split(',');
        // From here on every score change reaches GameScoreUpdated, which can end the level.
        ScoreManager.ScoreUpdated = GameScoreUpdated;

        // World point 10% from the left and 90% up the screen, 12 units in front of the main
        // camera.
        stickDeadPos = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width * 0.1f, Screen.height * 0.9f, 12f));

        GameDrawFloorWave();

        for (int i = 0; i < gameEviConfig.Length; i++)
        {
            gameEviRandomWeight += gameEviConfig[i].randomWeight;
        }
    }


    /// <summary>
    /// Sets the floor style from the "FloorWaveType" pref: 0 turns the wave on with the first
    /// colour, a negative value resets the wave and uses the second colour, and a positive value
    /// leaves the floor unchanged.
    /// </summary>
    public void GameDrawFloorWave()
    {
        int floorWaveType = PlayerPrefs.GetInt("FloorWaveType", 0);
        if (floorWaveType == 0)
        {
            floorGround.GetComponent<WaveGen>().enabled = true;
            floorGround.GetComponent<MeshRenderer>().material.color = floorGroundColors[0];
        }
        else if (floorWaveType < 0)
        {
            floorGround.GetComponent<WaveGen>().Reset();
            floorGround.GetComponent<MeshRenderer>().material.color = floorGroundColors[1];
        }
    }

    /// <summary>
    /// Recomputes the continue allowance on each score change. Once the score reaches a fifth of
    /// the target, the allowance becomes 1 + floor((score - 500) / gameContinueTotalRate), capped
    /// at gameContinueTotalMax. For a target of 1346, a rate of 303.8 and a cap of 3, a score of
    /// 900 gives 1 + floor(400 / 303.8) = 2. Below a fifth of the target, the earlier value is
    /// kept.
    /// </summary>
    void GameScoreUpdated(int mScore)
    {
        if (mScore >= levelTarget / 5f)
        {
            gameContinueTotal = 1f;
        }
        if (scoreTxt)
        {
            if (levelTarget > 0)
            {
                int scoreShow = levelTarget - ScoreManager.instance.Score;
                if (scoreShow < 0)
                {
                    scoreShow = 0;
                }
                scoreTxt.text = scoreShow.ToString();
                if (gameContinueTotal >= 1f)
                {

                    // Score 500 is the base; below it the quotient is negative and nothing is
                    // added.
                    int continueEarned = Mathf.FloorToInt((mScore - 500) / gameContinueTotalRate);
                    if (continueEarned > 0)
                    {
                        gameContinueTotal += continueEarned;
                    }
                    if (gameContinueTotal > gameContinueTotalMax)
                    {
                        gameContinueTotal = gameContinueTotalMax;
                    }
                }
            }
            else
            {
                scoreTxt.text = mScore.ToString();
            }
            if (gameMode > 0)  //联网模式
            {

            }
            // Starts GameOver as a win. GameOver sets gameIsRunning to -1 before its first yield,
            // so later score updates in the same level cannot start a second one.
            if (levelTarget > 0 && mScore >= levelTarget)
            {
                gameOverType = 1;
                StartCoroutine(GameOver());
            }
        }
    }
    /// <summary>
    /// Static, so they outlive this component: the last level started and how many times in a row
    /// it was started, used to grant extra continues on repeated attempts.
    /// </summary>
    static int gameContinueLastLevel = -1, gameContinueLastLevelPlayTimes = 0;
    /// <summary>
    /// Reads the saved triple [level, levelMax, levelMaxPlayTimes] for the world stored in the
    /// "World" pref; a level below 1 is raised to 1.
    /// </summary>
    public void GameGetLevelData()
    {
        world = PlayerPrefs.GetInt("World");
        int[] levelData = GlobalHelper.LevelDataRead(world);
        level = levelData[0];
        levelMax = levelData[1];
        levelMaxPlayTimes = levelData[2];
        if (level < 1)
        {
            level = 1;
        }
        // The seed depends only on world, level and luckyHash, so every start of the same level
        // yields the same kinds and positions.
        levelSeeds = string.Format("world: {0}, level {1}, packId {2} ", world, level, GlobalGameHelper.luckyHash);
    }


    /// <summary>
    /// True when the saved coins cover one coinUnit; GameOver combines this with a ready video ad
    /// to decide whether to offer a continue.
    /// </summary>
    public bool GameContinueCanUseCoin()
    {
        if (stickIdArray.Length > -1 && GlobalHelper.GetCoins() >= GlobalGameHelper.coinUnit())
        {
            return true;
        }
        return false;
    }


    /// <summary>
    /// Resolves the skin for the next level and draws this level's kind pool. A saved "StickId" of
    /// -1 means a random skin: with no unlocked id between the empty ends it falls back to 0 and
    /// saves that, otherwise it steps through stickIdRandomArray and asks for a new array once the
    /// cursor has reached the last entry. Any other saved id is used as it is.
    /// </summary>
    public int GameGetStickId()
    {

        stickId = PlayerPrefs.GetInt("StickId", 0);
        if (stickId == -1)
        {
            if (stickUnlocked != string.Empty)
            {
                if (stickIdArray.Length < 3)
                {
                    stickNowId = stickId = 0;
                    PlayerPrefs.SetInt("StickId", 0);
                    PlayerPrefs.Save();
                }
                else
                {
                    if (stickRandomId < 0 || stickRandomId >= stickIdRandomArray.Length - 1)
                    {
                        // Requests Length - 2 values in 1..Length - 2, the index range that holds
                        // ids in stickIdArray.
                        stickIdRandomArray = GlobalHelper.RandomGetArray(1, stickIdArray.Length - 2, stickIdArray.Length - 2);
                        stickRandomId = 0;
                    }
                    else
                    {
                        stickRandomId++;
                    }
                    // Turns the chosen index into the skin id stored in the split string.
                    stickNowId = int.Parse(stickIdArray[stickIdRandomArray[stickRandomId]]);
                }
            }
        }
        else
        {
            stickNowId = stickId;
        }



        // The per-level kind pool: a seeded pick of gameDrawLevelStickTypeTotal kinds from 1..57.
        // The shuffled skin order above is kept apart in stickIdRandomArray.
        stickRandomArray = GlobalHelper.RandomGetArrayBySeed(1, 57, gameDrawLevelStickTypeTotal, levelSeeds + " gameDrawLevelStickTypeTotal " + stickIdHash);
        if (level < 0)     //逐关适合那一Type的Stick
        {
            if (level < 6)
            {
                gameDrawLevelStickTypeTotal = 12;
                if (level == 5)
                {
                    gameDrawLevelStickTypeTotal = 9;
                }
               
                stickRandomArray = new int[gameDrawLevelStickTypeTotal];
                for (int i = 0; i < gameDrawLevelStickTypeTotal; i++)
                {
                    stickRandomArray[i] = (level - 1) * 12 + i + 1;
                }
                stickTotal = 120;
            }
            else if (level == 6)
            {
                gameDrawLevelStickTypeTotal = 57;
                stickTotal = 200;
                stickRandomArray = new int[gameDrawLevelStickTypeTotal];
                for (int i = 0; i < gameDrawLevelStickTypeTotal; i++)
                {
                    stickRandomArray[i] = i + 1;
                }
            }
        }
        return stickNowId;
    }



    /// <summary>
    /// Loads the body prefab "3rd/Stick/Butterfly_" plus the kind id and parents it under the
    /// stick's first child. It does nothing when the stick is already gone or no such resource
    /// exists. With no yield before the work, StartCoroutine runs it to the end at once.
    /// </summary>
    IEnumerator GameDrawOneStickBody(GameObject mOneStick, int mStickId)
    {
        GameObject stickMaterialPrefab = Resources.Load<GameObject>("3rd/Stick/Butterfly_" + string.Format("{0}", mStickId));
        if (!mOneStick || !stickMaterialPrefab)
        {
            yield break;
        }
        GameObject stickMaterial = Instantiate(stickMaterialPrefab);
        stickMaterial.transform.SetParent(mOneStick.transform.GetChild(0), false);

    }
    /// <summary>
    /// Spawns one stick. Its kind and position come from hashing levelSeeds with gameDrawMapId,
    /// which grows by one per stick and is reset only in GameStartCall, so a board and its refills
    /// replay identically for the same seed. The stick joins stickList, is tagged with its draw
    /// number, starts MakeMove from the sampled position and is then placed 3 units lower.
    /// </summary>
    GameObject GameDrawOneStick()
    {
        // Hashed index in 0..Length - 1 of stickRandomArray; the stored kind, not the index,
        // becomes itemSubType.
        int gameItemId = stickRandomArray[GlobalHelper.RandomXXHashGetCodeInt2(levelSeeds + " Stick ID " + gameDrawMapId, 0, stickRandomArray.Length - 1, 100000)];

        GameObject gameItem = Instantiate(stickPrefab);
        StartCoroutine(GameDrawOneStickBody(gameItem, gameItemId));
        gameItem.transform.SetParent(groundParent.transform, false);

        // stickObject holds the newest spawned stick, which GamePowerUp and GameOver read.
        stickObject = gameItem;
        string posSeeds = levelSeeds + " posseeds of " + gameDrawMapId.ToString();
        Vector3 mPos = new Vector3(GlobalHelper.RandomXXHashGetCodeFloat2(posSeeds + " x ", stickMinPos.x, stickMaxPos.x, 100000),
            GlobalHelper.RandomXXHashGetCodeFloat2(posSeeds + " y ", stickMinPos.y, stickMaxPos.y, 100000),
             GlobalHelper.RandomXXHashGetCodeFloat2(posSeeds + " z ", stickMinPos.z, stickMaxPos.z, 100000));
        stickObject.transform.localPosition = mPos;
        BlockManager tempItemData = gameItem.GetComponent<BlockManager>();
        stickList.Add(tempItemData);
        tempItemData.itemSubType = gameItemId;
        // Draw number, unique within a board because gameDrawMapId only grows.
        tempItemData.SetTag(gameDrawMapId);
        tempItemData.MakeMove();
        mPos.y -= 3f;
        stickObject.transform.localPosition = mPos;
        gameDrawMapId++;
        return gameItem;
    }
    void GameDrawCameraPos(bool mIsUpdated = false)
    {
    }
    public void GameDrawStickAction(int mId = 1)
    {
    }
    /// <summary>
    /// Waits one frame, enables taps, then adds a stick every 0.1 s until stickList holds
    /// stickTotal. At level 1 that is 20 + 5 × 3 = 35 sticks, taking about 3.5 s. After a clear it
    /// only tops up the removed ones.
    /// </summary>
    public IEnumerator GameDrawMap()
    {
        yield return null;
        stickStatus = 0;
        while (stickList.Count < stickTotal)
        {
            GameDrawOneStick();
            yield return new WaitForSeconds(0.1f);
        }
    }


    /// <summary>
    /// Places a stone under groundParent at the given x and z, with y fixed at 0.5.
    /// </summary>
    IEnumerator GameDrawOneStone(Vector3 mPos, int mAreaId = 0)
    {
        yield return null;
        mPos.y = 0.5f;
        GameObject mBlock = Instantiate<GameObject>(stonePrefab);
        mBlock.transform.SetParent(groundParent.transform, false);
        mBlock.transform.localPosition = mPos;
        yield return null;

    }

    /// <summary>
    /// Plays the stone effect where the object sat, under the same parent, removes the effect after
    /// 5 s and destroys the object.
    /// </summary>
    public void GameDrawDestoryStoneObject(BlockManager mManager)
    {
        if (mManager.gameObject)
        {
            ParticleSystem mParticleSystem = Instantiate<ParticleSystem>(stoneEffectPrefab);
            mParticleSystem.transform.SetParent(mManager.gameObject.transform.parent, false);
            mParticleSystem.transform.localPosition = mManager.transform.localPosition;
            Destroy(mParticleSystem.gameObject, 5f);
            Destroy(mManager.gameObject);
        }
    }


    IEnumerator GameDrawMapLevel()
    {
        yield return null;
    }


    /// <summary>
    /// Runs only when MainController reports a prepared game, and sets gameIsPrepared to -1 at
    /// once, so repeated calls do nothing until the game is prepared again. In single-player mode
    /// the level data is reread first, which also refreshes levelSeeds.
    /// </summary>
    public void GameStart()
    {
        if (MainController.instance.gameIsPrepared > 0)
        {
            MainController.instance.gameIsPrepared = -1;
            if (gameMode == 0)
            {
                GameGetLevelData();
            }
            bgColorTime = 0f;

            // Weighted pick: the hash gives r, and the first environment whose running weight sum
            // exceeds r wins. With weights 3 and 1, r = 2 picks index 0 and r = 3 picks index 1;
            // if no sum exceeds r, the last index stays chosen.
            int levelEviRandom = GlobalHelper.RandomXXHashGetCodeInt2(levelSeeds + " EVIID " + gameEviSeeds, 0, gameEviRandomWeight, 100000);

            int nextId = 0, eviRandomWeight = 0;
            for (int i = 0; i < gameEviConfig.Length; i++)
            {
                nextId = i;
                eviRandomWeight += gameEviConfig[i].randomWeight;
                if (eviRandomWeight > levelEviRandom)
                {
                    break;
                }
            }
            gameEviNextId = nextId;
            #region	Loading页面

            // A new environment, or page 0 being shown, goes through the loading screen, which
            // calls GameStartAnimate; otherwise the level starts straight away.
            if (gameEviNowId != nextId || MainController.instance.gamePageId == 0)
            {
                StartCoroutine(LoadSceneManager.LoadScreenToSprite(loadScreenParent, instance.GameStartAnimate, loadScreenPrefab, 3f));
            }
            else
            {
                StartCoroutine(GameStartCall(gameEviNextId));
            }
            #endregion
        }
    }
    /// <summary>
    /// Callback from the loading screen: the overlay's fill drains to zero over 2 s and it is
    /// destroyed after 2 s, while GameStartCall starts at once.
    /// </summary>
    public void GameStartAnimate(GameObject mObject)
    {
        Image LoadSprite = mObject.GetComponent<Image>();

        LoadSprite.DOFillAmount(0f, 2f);
        Destroy(mObject, 2f);
        StartCoroutine(GameStartCall(gameEviNextId));

    }

    /// <summary>
    /// Builds and starts a level, and does nothing while a game is already running. The
    /// MainController flags, score, board and counters are reset before GameDrawMap starts, and the
    /// continue allowance is derived last.
    /// </summary>
    IEnumerator GameStartCall(int mLevelEviId)
    {
        if (MainController.instance.gameIsRunning < 1)
        {
            if (gameEviNowId != mLevelEviId)
            {
                // Destroy is deferred to the end of the frame, so childCount stays fixed and these
                // index loops visit every child.
                for (int i = 0; i < gameEviMapParent.transform.childCount; i++)
                {
                    Destroy(gameEviMapParent.transform.GetChild(i).gameObject);
                }

                for (int i = 0; i < gameEviTileParent.transform.childCount; i++)
                {
                    // Every grandchild of the tile parent must carry a MeshRenderer to take the
                    // environment's block material.
                    Transform child = gameEviTileParent.transform.GetChild(i);
                    for (int j = 0; j < child.childCount; j++)
                    {
                        child.GetChild(j).GetComponent<MeshRenderer>().material = gameEviConfig[mLevelEviId].blockMaterial;
                    }
                }
                GameObject gameEviMap = Instantiate<GameObject>(gameEviConfig[mLevelEviId].mapPrefab);
                gameEviMap.transform.SetParent(gameEviMapParent.transform, false);
                // Recorded so the next GameStart can skip the loading screen when the same
                // environment is picked again.
                gameEviNowId = mLevelEviId;
            }
            #region	UI

            MainController.instance.GamePrepareHide();
            MainController.instance.GamePrepareShow(0);
            MainController.instance.GamePrepareShow(2);
            MainController.instance.gameIsPrepared = 0;
            MainController.instance.gamePageId = -1;
            gameOverType = 0;
            // Set before GameGetStickId runs below, so it holds the skin from the previous start.
            stickLastId = stickNowId;
            ScoreManager.instance.Reset();
            #endregion

            #region	GamePlay


            bool gameIsMoved = true;
            // Clears the previous board, and stickList is emptied too, so GameDrawMap refills from
            // zero.
            for (int i = 0; i < groundParent.transform.childCount; i++)
            {
                Destroy(groundParent.transform.GetChild(i).gameObject);
            }
            stickList.Clear();

            // Mathf.RoundToInt rounds halves to even: level 10 gives 10.5 and so 10 moves, while
            // level 30 gives 11.5 and so 12 moves.
            moveTotal = Mathf.RoundToInt(10f + level / 20f);
            moveTxt.text = string.Format("{0:D2}", moveTotal);
            // Free play (world -1) and network mode have no target; single-player free play also
            // gets a random seed, so its layout differs each time.
            if (world == -1 || gameMode > 0)
            {
                levelTxt.text = " ";
                scoreTxt.text = "0";
                if (gameMode == 0)
                {
                    levelSeeds = string.Format("{0:F10}", UnityEngine.Random.Range(0f, 9f));
                }
                levelTarget = 0;
            }
            else
            {
                levelTxt.text = string.Format("{0:D2}-{1:D2}", world, level);
                // Target = moves × 55 × (1 + 0.025 × level × (201 - level) / 400). Level 1 gives
                // 10 × 55 × 1.0125 = 556.875, rounded to 557; level 100 gives 15 × 55 × 1.63125 ≈
                // 1345.8, rounded to 1346.
                levelTarget = Mathf.RoundToInt(moveTotal * 55f * (1f + 0.025f * level * (201 - level) / 400f));
                scoreTxt.text = (levelTarget - ScoreManager.instance.Score).ToString();
            }

            // Level 1 gets 5 kinds and level 30 gets 7; with stickTotal = 20 + 3 × kinds, that is
            // 35 and 41 sticks.
            gameDrawLevelStickTypeTotal = 5 + Mathf.RoundToInt(level / 15f);

                
            stickTotal = Mathf.RoundToInt(20f + gameDrawLevelStickTypeTotal * 3f);               

            // Must follow the kind count above, since GameGetStickId draws a pool of that size.
            stickNowId = GameGetStickId();

            // -1 keeps taps off until GameDrawMap's first frame, and resetting gameDrawMapId
            // restarts the seeded draw sequence.
            stickStatus = -1;
            gameDrawMapId = 0;
            StartCoroutine(GameDrawMap());
            gameCameraMain.transform.DOKill();
            GameDrawCameraPos(true);

            GlobalGameHelper.btnClicked = 5;
            MainController.instance.gameIsRunning = 1;

            // Resets the continue counters to their defaults: at most one continue, at a rate of
            // 10000 points per extra one.
            gameContinueTotal = 0f;
            gameContinueTotalNow = 0f;
            gameContinueTotalMax = 1;
            gameContinueTotalRate = 10000f;

            // Only levels with a target earn more continues. The cap grows by round(level / 50),
            // and by round(plays / 20), where plays counts earlier starts of the frontier level or
            // consecutive starts of the same level. The rate spreads 60% of the target minus 200
            // over the extra continues and never drops below 1. Level 100 with no earlier plays
            // gives a cap of 3 and a rate of (807.6 - 200) / 2 = 303.8.
            if (levelTarget > 0)
            {
                gameContinueTotalMax = 1 + Mathf.RoundToInt(level / 50f);
                int mLastLevelPlayTimes = 0;
                if (level == levelMax)
                {
                    mLastLevelPlayTimes = levelMaxPlayTimes;
                }
                else
                {
                    if (level == gameContinueLastLevel)
                    {
                        // The count read here is from before this start; it is incremented just
                        // below.
                        mLastLevelPlayTimes = gameContinueLastLevelPlayTimes;
                    }
                    else
                    {
                        // A different level restarts the streak.
                        gameContinueLastLevelPlayTimes = 0;
                    }
                }
                gameContinueLastLevel = level;
                gameContinueLastLevelPlayTimes++;


                if (levelTarget >= 10)
                {
                    gameContinueTotalMax += Mathf.RoundToInt(mLastLevelPlayTimes / 20f);
                    if (gameContinueTotalMax > 1)
                    {
                        float continueScore = levelTarget * 0.6f - 200f;
                        if (continueScore < 0)
                        {
                            gameContinueTotalRate = 1f;
                        }
                        else
                        {
                            gameContinueTotalRate = continueScore / (gameContinueTotalMax - 1);
                            if (gameContinueTotalRate < 1)
                            {
                                gameContinueTotalRate = 1f;
                            }
                        }
                    }
                }
            }

            #endregion

            // Starting the frontier level counts as a play and is saved right away; the allowance
            // above has already used the old count.
            if (gameIsMoved && levelTarget > 0 && level == levelMax)
            {
                levelMaxPlayTimes++;
                GlobalHelper.LevelDataSet(world, level, levelMax, levelMaxPlayTimes, true);
            }
            if (GlobalHelper.AdIsDisable() == 0)
            {
                // The banner shows during play only after more than 20 plays and only when
                // playTimesNow is not -1.
                if (GlobalHelper.playTimes > 20 && GlobalHelper.playTimesNow != -1)
                {
                    GlobalHelper.AdShowBanner();
                }
                else
                {
                    GlobalHelper.AdHideBanner();
                }
            }
            if (gameMode > 0)   //联网模式
            {
                MainController.instance.gameIsRunning = 1;
                MainController.instance.GamePrepareShow(11);
            }
            else
            {
                // Help runs for the first two plays, when playTimesNow is -1, or when an earlier
                // help sequence is still open.
                if (GlobalHelper.GetPlayTimes() < 2 || GlobalHelper.playTimesNow == -1 || helpIsShowing)
                {
                    ShowHelp(0);
                    MainController.instance.GamePrepareShow(7);
                }
                MainController.instance.gameIsRunning = 1;
            }
        }
        yield break;
    }
    /// <summary>
    /// Continue after a loss, allowed only when no game is running. The board, score and target
    /// stay as they were; one continue is counted as used, 10 moves are added and taps are
    /// re-enabled.
    /// </summary>
    public void GameRestart()
    {
        if (MainController.instance.gameIsRunning < 1)
        {
            gameContinueTotalNow++;
            #region UI
            MainController.instance.GamePrepareHide();
            MainController.instance.GamePrepareShow(0);
            MainController.instance.GamePrepareShow(2);
            MainController.instance.gameIsPrepared = 0;
            MainController.instance.gameIsRunning = 1;
            MainController.instance.gamePageId = -1;
            #endregion
            #region GamePlay

            GlobalGameHelper.btnClicked = 5;
            stickStatus = 0;
            moveTotal += 10;
            moveTxt.text = string.Format("{0:D2}", moveTotal);
            GameDrawCameraPos(true);
            #endregion
            if (levelTarget > 0)
            {
            }
            if (GlobalHelper.AdIsDisable() == 0)
            {
                GlobalHelper.AdHideBanner();
            }
            if (SoundManager.instance.soundStatus == 0 && SoundManager.instance.soundMusicType > 0 && MainController.instance.gameIsRunning == 1)
            {
                SoundManager.instance.ResumeMusic();
            }
        }
    }
    /// <summary>
    /// Chooses the hint button sprite, then resets the button's look. The fast sprite is used in
    /// world 0 below level 5 or while any hints are saved, and the normal one otherwise.
    /// </summary>
    void GameHintBtnCheckTotal()
    {
        Image mHintImage = hintBtn.transform.Find("Image").GetComponent<Image>();
        if (world == 0 && level < 5 || PlayerPrefs.GetInt("HintTotal") > 0)
        {
            mHintImage.sprite = Resources.Load<Sprite>("Xydw/Images/Btn/SpeedFast");
        }
        else
        {
            mHintImage.sprite = Resources.Load<Sprite>("Xydw/Images/Btn/SpeedNormal");
        }
        GameHintBtnReset();

    }
    /// <summary>
    /// Stops running tweens, shows the button at 20% white with a full fill and re-enables it.
    /// </summary>
    void GameHintBtnReset()
    {
        hintBtn.image.DOKill();
        Color mColor = Color.white;
        mColor.a = 0.2f;
        hintBtn.image.color = mColor;
        hintBtn.image.fillAmount = 1f;
        hintBtn.enabled = true;
    }

    /// <summary>
    /// Shields the newest stick for gamePowerUpMaxTime seconds: its status child turns yellow and
    /// fades out, the hint button drains and is disabled, and itemStatus is set to 1. Afterwards
    /// the button is reset, but the shield and status are cleared only if that stick is still the
    /// newest and has not been destroyed.
    /// </summary>
    public IEnumerator GamePowerUp()
    {
        GameHintBtnCheckTotal();
        hintBtn.enabled = false;

        Transform mShield = stickObject.transform.Find("Status").GetChild(0);
        mShield.gameObject.SetActive(true);
        Material mMaterial = mShield.GetComponent<MeshRenderer>().material;
        mMaterial.color = Color.yellow;
        Color mEndColor = Color.yellow;
        mEndColor.a = 0f;


        mMaterial.DOColor(mEndColor, gamePowerUpMaxTime);
        hintBtn.image.DOFillAmount(0f, gamePowerUpMaxTime);

        stickObject.GetComponent<BlockManager>().itemStatus = 1;
        GameObject mStickObject = stickObject;
        yield return new WaitForSeconds(gamePowerUpMaxTime);

        GameHintBtnReset();
        if (mStickObject == stickObject && mStickObject != null)
        {
            mShield.gameObject.SetActive(false);
            mStickObject.GetComponent<BlockManager>().itemStatus = 0;
        }
        yield return null;
    }
    /// <summary>
    /// Adds to the saved hint count and refreshes the label and button. A zero amount only
    /// refreshes, and no lower bound is applied.
    /// </summary>
    public void AddHint(int mAddTotal)
    {
        int hintTotal = PlayerPrefs.GetInt("HintTotal");
        hintTotal += mAddTotal;
        if (mAddTotal != 0)
        {
            PlayerPrefs.SetInt("HintTotal", hintTotal);
            PlayerPrefs.Save();
        }
        hintTotalText.text = hintTotal.ToString();
        GameHintBtnCheckTotal();
    }


    /// <summary>
    /// Opens help; step 0 restarts the sequence from the first text.
    /// </summary>
    public void ShowHelp(int mStep = 1)
    {
        if (hintIsUsed > 0)
        {
        }
        helpIsShowing = true;
        if (mStep == 0)
        {
            helpStep = 0;
        }
        ShowHelpStep(mStep);
    }

    /// <summary>
    /// -1 moves to the next step and any other value jumps to it. Steps 0 and 1 show localized
    /// texts and hide the finger, which Update shows again in step 0; any later step closes page 7
    /// and ends help.
    /// </summary>
    void ShowHelpStep(int mStep)
    {
        if (mStep == -1)
        {
            helpStep++;
            mStep = helpStep;
        }
        else
        {
            helpStep = mStep;
        }
        helpFinger.gameObject.SetActive(false);
        if (helpStep == 0)
        {
            helpText.text = I18N.instance.getValue("^help_0");
        }
        else if (helpStep == 1)
        {
            helpText.text = I18N.instance.getValue("^help_1");
        }
        else
        {
            helpIsShowing = false;
            MainController.instance.GamePrepareHide(7);
        }
    }

    void GameSaveData()
    {
        if (MainController.instance.gameIsRunning > 0)
        {

        }
    }


    /// <summary>
    /// Empties the world save file, creating it if it is missing.
    /// </summary>
    void GameSaveDataClear()
    {
        File.WriteAllText(gameSaveDataPath, string.Empty);
    }

    public void GameOneTap()
    {
        SoundManager.instance.PlaySound(SoundManager.instance.breakAudio, false, true);
    }

    /// <summary>
    /// Finishes a tap. It counts the sticks marked -1, waits 0.5 s, plays a sound chosen by the
    /// count clamped to 0..4, adds count² × 5 points and shows them in a popup; three sticks give
    /// 45 points, sound 2 and font size 70. After another 0.5 s, if the game still runs, the marked
    /// sticks leave the list, the board refills and one move is spent; at zero moves GameOver
    /// starts.
    /// </summary>
    IEnumerator GameDrawKillStick(int mStatus)
    {
        if (mStatus == 0)
        {
            int mKillTotal = 0;
            for (int i = 0; i < stickList.Count; i++)
            {
                if (stickList[i].itemStatus < 0)
                {
                    mKillTotal++;
                }
            }

            yield return new WaitForSeconds(0.5f);

            // One cleared stick picks sound 0; five or more share sound 4.
            int mScoreSound = mKillTotal - 1;

            if (mScoreSound > 4)
            {
                mScoreSound = 4;
            }
            else if (mScoreSound < 0)
            {
                mScoreSound = 0;
            }
            SoundManager.instance.PlaySound(SoundManager.instance.gameGetScore[mScoreSound], false, true);
            int mScore = mKillTotal * mKillTotal * 5;
            ScoreManager.instance.AddScore(mScore);

            // The popup sits at the tapped stick's position in page 2's local space, fades over
            // 0.5 s after a 0.5 s delay and is destroyed at 1 s.
            Text mScoreAction = Instantiate<Text>(gameDrawAddScorePrefab);
            mScoreAction.transform.SetParent(MainController.instance.gamePages[2].transform, false);
            mScoreAction.transform.localPosition = MainController.instance.gamePages[2].transform.InverseTransformPoint(stickZeroPos);
            mScoreAction.text = "-" + mScore.ToString();
            mScoreAction.fontSize = 50 + mScoreSound * 10;
            mScoreAction.DOFade(0f, 0.5f).SetDelay(0.5f);
            Destroy(mScoreAction.gameObject, 1f);

            yield return new WaitForSeconds(0.5f);

            // A game over from the score callback sets gameIsRunning to -1, which skips the refill
            // and the move cost.
            if (MainController.instance.gameIsRunning > 0)
            {
                // Iterates backwards so RemoveAt does not shift entries not yet visited.
                for (int i = stickList.Count - 1; i > -1; i--)
                {
                    if (stickList[i].itemStatus < 0)
                    {
                        stickList.RemoveAt(i);
                    }
                }
                StartCoroutine(GameDrawMap());
                moveTotal--;
                moveTxt.text = string.Format("{0:D2}", moveTotal);
                if (moveTotal <= 0)
                {
                    StartCoroutine(GameOver());
                }
            }
        }
    }

    /// <summary>
    /// Runs only in "MainScene" with a MainController present. While the game runs, it resumes
    /// music after a pause, handles taps, advances the background timer and drives the help steps.
    /// </summary>
    void Update()
    {

        if (!instance)
        {
            instance = this;
        }
        if (!MainController.instance || SceneManager.GetActiveScene().name != "MainScene")
        {
            return;
        }
        if (MainController.instance.gameIsRunning > 0)    //游戏中
        {

            if (Input.GetMouseButtonDown(0))
            {
                // States above 1 mean the game is halted: 2 starts the music for the chosen type,
                // and the others resume it. Either way the state returns to 1, and the same click
                // goes on to the tap check.
                if (MainController.instance.gameIsRunning > 1)
                {
                    if (MainController.instance.gameIsRunning == 2)
                    {
                        if (SoundManager.instance.soundStatus == 0 && SoundManager.instance.soundMusicType > 0)
                        {
                            if (SoundManager.instance.soundMusicType == 1)
                            {
                                if (!SoundManager.instance.IsMusicOn())
                                {
                                    SoundManager.instance.Stop();
                                    SoundManager.instance.PlayMusic(SoundManager.instance.beginMusic, true);
                                }
                            }
                            else
                            {
                                SoundManager.instance.Stop();
                                SoundManager.instance.PlayMusic(SoundManager.instance.gameMusic, true);
                            }
                        }
                    }
                    else
                    {
                        if (SoundManager.instance.soundStatus == 0 && SoundManager.instance.soundMusicType > 0)
                        {
                            SoundManager.instance.ResumeMusic();
                        }
                    }
                    MainController.instance.gameIsRunning = 1;
                }

                if (MainController.instance.gameIsRunning == 1)
                {
                    // In network mode, taps count only while PlayerP2PNet.gameStatus is 1.
                    if (gameMode == 0 || PlayerP2PNet.gameStatus == 1f)
                    {
                        if (stickStatus == 0)
                        {
                            RaycastHit target = new RaycastHit();
                            bool targetGet = Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out target);
                            if (targetGet)
                            {
                                // Only hits on objects whose names start with "StickParent" count.
                                if (target.transform.gameObject.name.StartsWith("StickParent"))
                                {
                                    SoundManager.instance.PlaySound(SoundManager.instance.tapAudio, false, true);

                                    // Blocks further taps until GameDrawMap sets this back to 0.
                                    stickStatus = 1;
                                    GameObject mTouch = Instantiate<GameObject>(gameDrawTouchPrefab);
                                    mTouch.transform.SetParent(groundParent.transform, false);
                                    // Sticks and the touch marker share groundParent, so local
                                    // positions compare directly.
                                    Vector3 touchPos = target.transform.localPosition;
                                    mTouch.transform.localPosition = touchPos;

                                    stickZeroPos = target.transform.position;
                                    BlockManager mClickManager = target.transform.GetComponent<BlockManager>();
                                    for (int i = 0; i < stickList.Count; i++)
                                    {
                                        if (stickList[i].itemStatus < 0 || stickList[i].itemSubType != mClickManager.itemSubType)
                                        {
                                            continue;
                                        }

                                        Vector3 mDistance = stickList[i].transform.localPosition - touchPos;
                                        if (Mathf.Abs(mDistance.x) < stickTouchPos.x && Mathf.Abs(mDistance.y) < stickTouchPos.y && Mathf.Abs(mDistance.z) < stickTouchPos.z)
                                        {
                                            ParticleSystem stoneParticles = Instantiate<ParticleSystem>(stoneEffectPrefab);
                                            stoneParticles.transform.SetParent(stickList[i].transform, false);
                                            stickList[i].itemStatus = -1;
                                            // Removing the collider keeps the ray from hitting a
                                            // marked stick again.
                                            Destroy(stickList[i].transform.GetComponent<BoxCollider>());
                                        }
                                    }
                                    StartCoroutine(GameDrawKillStick(0));
                                }
                            }
                        }
                    }
                }
            }


            if (MainController.instance.gameIsRunning == 1)
            {
                if (gameMode == 0 || PlayerP2PNet.gameStatus == 1f)
                {
                    bgColorTime += Time.deltaTime;
                    if (bgColorTime > 30f)
                    {
                        bgColorTime = 0f;
                    }
                }
            }


            if (MainController.instance.gameIsRunning > 0 && helpIsShowing)
            {

                // Step 0 waits for the first accepted tap and meanwhile points the finger at the
                // first stick; step 1 waits for any click.
                if (helpStep == 0)
                {
                    if (stickStatus > 0)
                    {
                        ShowHelpStep(-1);
                    }
                    else
                    {
                        if (stickList.Count > 0)
                        {
                            helpFinger.gameObject.SetActive(true);
                            helpFinger.transform.localPosition = helpFinger.transform.parent.InverseTransformPoint(stickList[0].transform.position);
                        }
                    }
                }
                else if (helpStep == 1)
                {
                    if (Input.GetMouseButtonDown(0))
                    {
                        ShowHelpStep(-1);
                    }
                }
            }

            if (ScoreManager.instance.Lives <= 0)
            {
            }
        }
        else if (MainController.instance.gameIsPrepared > 0)
        {
            if (Input.GetMouseButtonDown(0))
            {

            }
        }
        else
        {
            if (Input.GetMouseButtonDown(0))
            {
            }
        }
    }

    public void GameOverAnimate(int mType, GameObject mObject)
    {
        if (mObject && mType == 0)
        {

        }
    }

    /// <summary>
    /// Ends the level only once: gameIsRunning goes to -1 before the first yield, so a second call
    /// does nothing.
    /// </summary>
    public IEnumerator GameOver()
    {
        if (MainController.instance.gameIsRunning > 0)
        {
            if (helpIsShowing)
            {
                helpIsShowing = false;
                MainController.instance.GamePrepareHide(7);
            }
            GameSaveDataClear();
            if (GlobalHelper.AdIsDisable() == 0 && GlobalHelper.GetPlayTimes() > 10)
            {
                GlobalHelper.AdShowBanner();
            }

            MainController.instance.gameIsPrepared = 0;
            MainController.instance.gameIsRunning = -1;

            // Plays the success sound on a win here or, in network mode, when the peer reports a
            // win.
            if (gameOverType == 1 || gameMode > 0 && PlayerP2PNet.instance.gameOverType == 1)
            {
                GameOverAnimate(1, stickObject);


                SoundManager.instance.PlaySound(SoundManager.instance.gameOverSuccess, true, true);
            }
            else
            {
                SoundManager.instance.PlaySound(SoundManager.instance.gameOver, true, true);
                GameOverAnimate(0, stickObject);
            }

            if (gameOverType == 1)
            {
                // The next level becomes the saved current level. Beating the frontier also raises
                // levelMax, counts toward "TotalLevel" and sets a 20 s coin timer instead of 10 s.
                int mLevelMax = level + 1;

                if (levelMax < mLevelMax)
                {
                    levelMax = mLevelMax;
                    int totalLevel = PlayerPrefs.GetInt("TotalLevel");
                    totalLevel++;
                    GlobalMarketHelper.SubmitScore(2, totalLevel);
                    PlayerPrefs.SetInt("TotalLevel", totalLevel);
                    PlayerPrefs.Save();
                    MainController.coinTimer = 20f;
                }
                else
                {
                    MainController.coinTimer = 10f;
                }
                // Past GlobalGameHelper.maxLevel, the current level wraps to 1 while levelMax is
                // kept.
                if (mLevelMax > GlobalGameHelper.maxLevel)
                {
                    mLevelMax = 1;
                }
                // The play count resets to 0 when the next level is the new frontier. Beating
                // level 7 with levelMax 7 saves level 8, max 8 and count 0; beating level 3 with
                // max 8 keeps the count.
                GlobalHelper.LevelDataSet(world, mLevelMax, levelMax, mLevelMax == levelMax ? 0 : levelMaxPlayTimes, true);
                GlobalGameHelper.GameDataBackUp(2);
                if (level > GlobalGameHelper.submitLevel)
                {
                    GlobalMarketHelper.SubmitScore(1, level);
                }

                ParticleSystem mParticleSystem = Instantiate<ParticleSystem>(gameOverEffectPrefab);
                mParticleSystem.transform.SetParent(groundParent.transform, false);


                // Adds an extra effect from level 99 on.
                if (level >= 99)
                {
                    ParticleSystem mParticleSystem2 = Instantiate<ParticleSystem>(gameOverEffectPrefab2);
                    mParticleSystem2.transform.SetParent(groundParent.transform, false);
                }
            }
            // Offers a continue only on a loss, after more than 5 plays, with an unused earned
            // continue, and with a ready video ad or enough coins, and only in single-player mode.
            // Music type 2 pauses, page 2 opens after 0.25 s and the end page is skipped.
            if (gameOverType == 0 && GlobalHelper.GetPlayTimes() > 5 && gameContinueTotal > gameContinueTotalNow)
            {
                if ((GlobalHelper.AdVideoReady() || GameContinueCanUseCoin()))
                {
                    if (gameMode == 0)
                    {
                        if (SoundManager.instance.soundStatus == 0 && SoundManager.instance.soundMusicType == 2)
                        {
                            SoundManager.instance.PauseMusic();
                        }
                        yield return new WaitForSeconds(0.25f);
                        MainController.instance.GamePrepare(2);
                        yield break;
                    }
                }
            }
            // Normal end: music type 2 stops, the network peer is told, and page 1 opens after
            // 0.25 s.
            if (SoundManager.instance.soundStatus == 0 && SoundManager.instance.soundMusicType == 2)
            {
                SoundManager.instance.Stop();
            }
            if (gameMode > 0)
            {
                PlayerP2PNet.instance.GameOver();
            }

            yield return new WaitForSeconds(0.25f);
            if (gameOverType == 0)
            {

            }
            MainController.instance.GamePrepare(1);
            if (gameMode > 0)   //联网模式
            {
                MainController.instance.GamePrepareShow(11);
            }
        }
        else
        {
            yield return null;
        }
    }
}
