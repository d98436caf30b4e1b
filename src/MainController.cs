/*
 * A single scene-wide controller switches the UI among the pages in gamePages by id through
 * GamePrepare. Each call hides every page except index 0, turns accumulated coinTimer into coins,
 * then runs setup for the requested page: menu (0), game over (1), continue countdown (2),
 * how-to-play (5), language picker (6) and P2P pages (8 to 10). gamePageId keeps the last base
 * page, and overlay ids 5 to 7 leave it unchanged so GamePrepareToggle(gamePageId) can redraw the
 * page behind them. The continue page runs a five-second countdown that falls through to the
 * game-over page, and static helpers choose background colour ids from GlobalGameHelper's colors
 * array.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using Honeti;

public class MainController : MonoBehaviour {
    /// <summary>
    /// Set by the first instance to wake. Update assigns it again if it becomes null.
    /// </summary>
    public static MainController instance = null;

    void Awake() {
        if (instance)
        {
            // The duplicate is removed at once and returns before it can replace the existing
            // instance.
            DestroyImmediate(gameObject);
            return;
        }

        instance = this;
    }
    
    public GameObject homeGameCube;
    public GameObject homeGameCubeLine;
    public ParticleSystem gameFailedEffectPrefab;

    /// <summary>
    /// A negative value means there is no current colour to avoid in mapGetRandColorId. There, -1
    /// is a request to use this field instead of an explicit id.
    /// </summary>
    public int mapColorId = -2;

	// Use this for initialization
	void Start () {
        // 初始化摄影机角度旋转
        GlobalGameHelper.SetCamera(false);

        // Rest positions are stored before any tween moves the buttons, so GamePrepare can put
        // them back before it restarts jump loops.
        if (gameUnlockBtn)
            gameUnlockBtnZeroPos = gameUnlockBtn.transform.localPosition;
        if (gameUnlockSettingBtn)
            gameUnlockSettingBtnZeroPos = gameUnlockSettingBtn.transform.localPosition;
        if (gameUnlockLevelBtn)
            gameUnlockLevelBtnZeroPos = gameUnlockLevelBtn.transform.localPosition;
        for (int i = 0; i < gamePages.Count; i++)
            gamePages[i].transform.localScale = new Vector3(1f, 1f, 1f);

        // The menu (id 0) is shown on start.
        GamePrepare(0);
    }
	
    public Camera cam;
    public Canvas mainCanvas;
    public RectTransform mainCanvasRect;

    [HideInInspector]
    public int gameIsRunning;

    [HideInInspector]
    public int gamePageId;

    [HideInInspector]
    public int gameIsPrepared = 1;

    public GameObject msgMainPage;
    public GameObject[] msgPages;

    public GameObject langBtnPrefab;

    public GameObject gameArcadeModePanel;
    public GameObject gameLevelModePanel;

    public Text gameOverScoreText;
    public Text gameOverRecordScoreText;
    public Text gameOverRecordNowScoreText;
    public Text gameOverRecordMsgText;
    public Text coinText;

    public GameObject coinAddTextPrefab;

    public List<GameObject> gamePages = new List<GameObject>();

    /// <summary>
    /// GamePrepare turns this into coins at 10 units per coin and keeps the remainder.
    /// </summary>
    public static float coinTimer; // 用于统计分数转化为金币数

    public Image gameContinueVideoBar;
    public Image gameContinueCoinBar;
    public Color gameBarDisableColor;
    /// <summary>
    /// Only index 1 is read here, as the colour of an enabled coin-continue button.
    /// </summary>
    public Color[] gameBarEnableColors;
    public GameObject gameUnlockBtn;
    public GameObject gameUnlockSettingBtn;
    public GameObject gameUnlockLevelBtn;
    Vector3 gameUnlockBtnZeroPos;
    Vector3 gameUnlockSettingBtnZeroPos;
    Vector3 gameUnlockLevelBtnZeroPos;

    public Text gameOverSuccess;
    public Text gameOverTapToStart;
    public GameObject gameOverScoreBg;
    public Color gameOverSuccessColor;
    public Color gameOverFailedColor;

    public static void mapBgColorChange()
    {
        // Runs on every game-over page to give the background a new colour index.
        GlobalGameHelper.colorId = GlobalHelper.RandomGetDifferentInt(GlobalGameHelper.colorId, GlobalGameHelper.instance.colors.Length - 1, 0);
    }

    public static int mapGetRandColorId(int mNowId)
    {
        // When an id is excluded, one fewer value is drawn, and a draw that hits the excluded id
        // is moved to the last index. With 5 colours and mNowId 2, the draw is 0 to 3, a 2 becomes
        // 4, and the results are 0, 1, 3 and 4.
        int candidates = GlobalGameHelper.instance.colors.Length;
        if (mNowId == -1) mNowId = instance.mapColorId;
        if (mNowId > -1) candidates--;
        int id = Random.Range(0, candidates);
        if (mNowId > -1 && id == mNowId) id = GlobalGameHelper.instance.colors.Length-1;
        return id;
    }

    public void AddCoin(int mAddCoinTotal)
    {
        GlobalHelper.AddCoins(mAddCoinTotal);
        // D2 pads to two digits, so 7 coins show as "C07".
        coinText.text = string.Format("C{0:D2}", GlobalHelper.GetCoins());
    }

    /// <summary>
    /// Returns -1 while the HelpLevelUsed pref is below 1 and either play times or coins are below
    /// 3. Otherwise it returns the stored pref, so 0 comes back only when the pref is 0 and both
    /// counts are at least 3.
    /// </summary>
    int GamePrepareCheckLevelUsed()
    {
        const int ruleLvMax = 3;
        int ruleHelpLevelUsed = PlayerPrefs.GetInt("HelpLevelUsed", 0);
        if (ruleHelpLevelUsed < 1)
        {
            if (GlobalHelper.GetPlayTimes() < ruleLvMax || GlobalHelper.GetCoins() < ruleLvMax)
            {
                return -1;
            }
        }
        return ruleHelpLevelUsed;
    }

    public void GamePrepareHide()
    {
        // Page 0 is skipped because GamePrepare shows or hides it itself right after.
        for (int i=0;i<gamePages.Count; i++)
        {
            if (i != 0)
            {
                GamePrepareHide(i);
            }
        }
    }

    public void GamePrepareShow(int mPageId)
    {
        gamePages[mPageId].SetActive(true);
    }

    public void GamePrepareHide(int mPageId)
    {
        gamePages[mPageId].SetActive(false);
    }

    public void GamePrepareToggle(int mPageId)
    {
        // Id 0 swaps page 0 for page 1. Id 1 shows pages 0, 4 and 2. Any other id does nothing.
        if (mPageId == 0) {
            GamePrepareHide(0);
            GamePrepareShow(1);
            return;
        }
        else if(mPageId == 1) {
            GamePrepareShow(0);
            GamePrepareShow(4);
            GamePrepareShow(2);
        }
    }

    public void GamePrepare(int mPageId) {
        GamePrepareHide();
        // The start music is restarted only when sound is on (status 0), music is enabled, the
        // continue page is not the target, and music is not already playing.
        if (SoundManager.instance.soundStatus == 0 && SoundManager.instance.soundMusicType > 0 && mPageId != 2 && !SoundManager.instance.IsMusicOn())
        {
            SoundManager.instance.Stop();
            SoundManager.instance.PlayMusic(SoundManager.instance.beginMusic, true);
        }
        // AddScore
        const int coinTimerNeed = 10;
        // Whole coins are taken and the remainder carried over. A timer of 27 gives 2 coins and
        // leaves 7.
        int addCoinTotal = 0; if (coinTimer >= coinTimerNeed)
        {
            addCoinTotal = (int)(coinTimer / coinTimerNeed);
            coinTimer -= addCoinTotal * coinTimerNeed;
        }
        AddCoin(addCoinTotal);
        // No "+N" popup appears in a P2P game with match type 1. The popup sits on page 0 and is
        // destroyed after 2.5 s.
        if (addCoinTotal > 0 && !(PlayerController.instance.gameMode > 0 && LuckyP2PNet.instance.gameMatchType == 1))
        {
            GameObject coinObj = Instantiate(coinAddTextPrefab);
            Text coinAddText = coinObj.GetComponent<Text>(); coinAddText.text = string.Format("+{0}", addCoinTotal);
            coinObj.transform.SetParent(gamePages[0].transform, false);
            Destroy(coinObj, 2.5f);
        }

        // Id 0 hides page 0, and GamePrepareToggle then shows page 1 as the menu. Every other id
        // keeps page 0 visible as the base.
        if (mPageId == 0) //Menu
        {
            GamePrepareHide(0);
        }
        else
        {
            GamePrepareShow(0);
        }
        
        if (mPageId == 0)
        {
            GamePrepareCall();
            GamePrepareToggle(mPageId);
            GlobalHelper.AdHideBannerTry();
        }
        else if(mPageId == 1) //GameOver
        {
            // True for level play (a world is set and gameMode is 0). This selects the level panel
            // and the success or failure title instead of score records.
            bool pWorld = PlayerController.world > -1 && PlayerController.instance.gameMode == 0; // Level
            // The text starts fully transparent. In level mode the success or failure colour
            // replaces it, still at alpha 0, so the fade below brings it to full opacity.
            Color fadeText = new Color(1f, 1f, 1f, 0f);
            // Killing the running fade first stops an earlier tween from overwriting the reset
            // colour.
            gameOverTapToStart.DOKill(); gameOverTapToStart.color = fadeText;
            gameOverTapToStart.DOFade(1f, 1.5f).SetDelay(0.5f);

            if (!pWorld)
            {
                gameArcadeModePanel.SetActive(true);
                gameLevelModePanel.SetActive(false);
            }
            else
            {
                gameArcadeModePanel.SetActive(false);
                gameLevelModePanel.SetActive(true);

                if (PlayerController.instance.gameOverType == 1)
                {
                    fadeText = gameOverSuccessColor; fadeText.a = 0f;
                }
                else
                {
                    fadeText = gameOverFailedColor; fadeText.a = 0f;
                }
            }

            mapBgColorChange();
            GamePrepareToggle(mPageId);

            if (pWorld)
            {
                gameOverSuccess.DOKill(); gameOverSuccess.color = fadeText;
                gameOverSuccess.DOFade(1f, 1.5f);

                if (PlayerController.instance.gameOverType == 1)
                    gameOverSuccess.text = I18N.instance.getValue("^success").ToUpper();
                else
                    gameOverSuccess.text = I18N.instance.getValue("^game_over").ToUpper();
            }
            else
            {
                // These are the high scores from before this round, padded to three digits (42
                // becomes "042").
                gameOverRecordScoreText.text = string.Format("{0:D3}", ScoreManager.instance.OldHighScore);
                gameOverRecordNowScoreText.text = string.Format("{0:D3}", ScoreManager.instance.OldTodayHighScore);

                // GC
                if (PlayerController.instance.gameMode > 0 && LuckyP2PNet.instance.gameMatchType == 1)
                {
                    // In a P2P game with match type 1, the two record fields show private games
                    // played and won instead.
                    gameOverRecordScoreText.text = string.Format("{0:D3}", PlayerP2PNet.instance.privateGameTotal);
                    gameOverRecordNowScoreText.text = string.Format("{0:D3}", PlayerP2PNet.instance.privateGameWinTotal);
                }

                // Beating the all-time best shows high_score, beating only today's best shows
                // high_score_now, and anything else clears the message.
                if (ScoreManager.instance.Score > ScoreManager.instance.OldTodayHighScore)
                {
                    if (ScoreManager.instance.Score > ScoreManager.instance.OldHighScore)
                        gameOverRecordMsgText.text = I18N.instance.getValue("^high_score");
                    else
                        gameOverRecordMsgText.text = I18N.instance.getValue("^high_score_now");
                }
                else
                {
                    gameOverRecordMsgText.text = string.Empty;
                }
            }

            // One-time effects (failure particles, score submit, play count, interstitial ad) run
            // only on arrival from a different page, so showing game over again does not repeat
            // them.
            if (gamePageId != mPageId)
            {
                if (PlayerController.instance.gameOverType == 0) {
                    ParticleSystem obj = Instantiate(gameFailedEffectPrefab);
                    obj.transform.SetParent(PlayerController.instance.groundParent.transform, false);
                }

                // 动画
                gameOverScoreBg.transform.DOKill();
                // The score panel starts turned 90° about Y and swings flat over 1 s.
                gameOverScoreBg.transform.localEulerAngles = new Vector3(0f, 90f, 0f);
                gameOverScoreBg.transform.DOLocalRotate(Vector3.zero, 1f, RotateMode.Fast);

                // A score is submitted only when it beats today's high score.
                if (ScoreManager.instance.Score > ScoreManager.instance.OldTodayHighScore)
                    GlobalMarketHelper.SubmitScore(0, ScoreManager.instance.Score);

                GlobalHelper.AddPlayTimes();
                if (GlobalHelper.AdIsDisable() == 0)
                {
                    int mMaxPageLowCount = 3;
                    // With mMaxPageLowCount 3, an ad page needs more than 9 lifetime plays and at
                    // least 3 plays this session, and ads must not be disabled.
                    if (GlobalHelper.GetPlayTimes() > mMaxPageLowCount * 3 && GlobalHelper.playTimesNow >= mMaxPageLowCount)
                    {
                        GlobalHelper.AdShowPage();
                    }
                }
            }

            if (gameIsPrepared < 1)
                Invoke("GamePrepareCall", 0.5f);

            bool gameSettingLocalUsed = true; 
            if (gameUnlockSettingBtn && !gameSettingLocalUsed)
            {
                gameUnlockSettingBtn.transform.DOKill(true);
                gameUnlockSettingBtn.transform.localPosition = gameUnlockSettingBtnZeroPos;

                if (GamePrepareCheckLevelUsed() == 0)
                {
                    gameUnlockSettingBtn.transform.DOLocalJump(new Vector3(0, 0f, 0f), 30, 1, 1f, false).SetLoops(-1).SetRelative();
                    gameSettingLocalUsed = true;
                }
            }

            bool gameUnlockLocalUsed = true;
            if (gameUnlockBtn)
            {
                // DOKill(true) completes any jump loop before the button is put back at its stored
                // rest position.
                gameUnlockBtn.transform.DOKill(true);
                gameUnlockBtn.transform.localPosition = gameUnlockBtnZeroPos;
            }

            if (!gameUnlockLocalUsed && gameUnlockBtn && GlobalHelper.GetCoins() >= 100)
            {
                gameUnlockBtn.transform.DOLocalJump(new Vector3(0, 0f, 0f), 30, 1, 1f, false).SetLoops(-1).SetRelative();
                gameUnlockLocalUsed = true;
            }
        }
        else if(mPageId == 2) //Game Continue
        {
            // The continue panel slides in from x -1024 to 0 over 0.5 s with an overshoot.
            GamePrepareShow(2);
            GamePrepareShow(3);

            gamePages[3].transform.DOKill(); gamePages[3].transform.localPosition = new Vector3(-1024f, 0f);
            gamePages[3].transform.DOLocalMoveX(0f, 0.5f).SetEase(Ease.OutBack);

            // The bar drains from full to empty over 5 s, matching the 5 s coroutine that ends the
            // countdown.
            gameContinueVideoBar.fillAmount = 1.0f;

            // 动态调用按钮类型
            Sprite buttonIconVideo = Resources.Load<Sprite>("Selrelia/Images/Btn/Btn_WatchAd0");
            Sprite buttonIconCoin = Resources.Load<Sprite>("Selrelia/Images/Btn/Btn_CoinContinue");

            Button buttonVideo = gameContinueVideoBar.transform.parent.GetComponent<Button>();
            Button buttonCoin = gameContinueCoinBar.transform.parent.GetComponent<Button>();
            Image buttonImageVideo = buttonVideo.transform.Find("Image").GetComponent<Image>();
            Image buttonImageCoin = buttonCoin.transform.Find("Image").GetComponent<Image>();
            BtnManager buttonBtnManagerVideo = buttonVideo.GetComponent<BtnManager>();
            BtnManager buttonBtnManagerCoin = buttonCoin.GetComponent<BtnManager>();
            // Ids and sprites are reset on each visit because the branch below may swap them.
            buttonBtnManagerVideo.btnId = 21;
            buttonBtnManagerCoin.btnId = 22;
            buttonImageVideo.sprite = buttonIconVideo;
            buttonImageCoin.sprite = buttonIconCoin;

            // If coin continue is not allowed or no video is ready, the coin button is disabled
            // and greyed. If the video is not ready, the video button takes the coin sprite and id
            // 22, so the remaining active button offers coin continue.
            if (!PlayerController.instance.GameContinueCanUseCoin() || !GlobalHelper.AdVideoReady())
            {
                buttonCoin.enabled = false;
                buttonCoin.image.color = gameBarDisableColor;
                // 动态更换视频继续按钮
                if (!GlobalHelper.AdVideoReady())
                {
                    buttonImageVideo.sprite = buttonIconCoin;
                    buttonImageCoin.sprite = buttonIconVideo;
                    buttonBtnManagerVideo.btnId = 22;
                }
            }
            else
            {
                buttonCoin.enabled = true;
                buttonCoin.image.color = gameBarEnableColors[1];
            }

            gameContinueVideoBar.DOKill();
            // The coroutine runs on the bar component, so GameContinueCallBack can stop it with
            // StopAllCoroutines on that bar.
            gameContinueVideoBar.StartCoroutine(GameContinueCall(gameContinueVideoBar));
            gameContinueVideoBar.DOFillAmount(0f, 5f);
        }
        else if(mPageId == 5) // Local HowToPlay
        {
            // GamePrepareHide hid the base page, so it is redrawn from gamePageId before the
            // overlay is shown on top.
            GamePrepareToggle(gamePageId);
            GamePrepareShow(5);
        }
        else if(mPageId == 6) // Local Language
        {
            GamePrepareToggle(gamePageId);
            GamePrepareShow(6);

            for (int i = 0; i < gamePages[6].transform.childCount; i++)
            {
                GameObject rObj = gamePages[6].transform.GetChild(i).gameObject;
                if (rObj.name.Contains("LangBtn")) {
                    // DestroyImmediate removes the child at once and shifts later indices down, so
                    // i is stepped back to avoid skipping one.
                    DestroyImmediate(rObj); i--;
                }
            }

            int mLangMax = I18N.instance._availableLangs.Count;
            float mLangOffset = 170f;
            // Buttons sit in two columns at x ±190 with rows 170 apart, starting at count × 170 /
            // 4. With 6 languages that gives rows at 255, 85 and -85.
            float mLangOffsetPosY = mLangMax * mLangOffset / 4.0f;
            
            LanguageCode mOldLang = I18N.instance._gameLang;
            int mLangYOffset = 0;
            for (int i = 0; i < mLangMax; i++)
            {
                GameObject mObj = Instantiate(langBtnPrefab);
                mObj.transform.SetParent(gamePages[6].transform, false);
                mObj.GetComponent<RectTransform>().anchoredPosition = new Vector3(i%2 == 0 ? -190 : 190, mLangOffsetPosY - mLangYOffset * mLangOffset, 0f);

                Text buttonText = mObj.GetComponentInChildren<Text>();
                // The game language is switched to each language in turn so the button shows that
                // language's own name. The original language is restored after the loop.
                I18N.instance._gameLang = I18N.instance._availableLangs[i];
                buttonText.text = I18N.instance.getValue("^language_name");

                BtnManager buttonBtnManager = mObj.GetComponent<BtnManager>();
                // The button id encodes the language index as 600 plus its position in
                // _availableLangs.
                buttonBtnManager.btnId = 600+i;

                // The button for the current language is disabled and greyed, since choosing it
                // would change nothing.
                if (I18N.instance._gameLang == mOldLang)
                {
                    mObj.GetComponent<Button>().enabled = false;
                    mObj.GetComponent<Image>().color = new Color(93.0f/255.0f, 93.0f / 255.0f, 93.0f / 255.0f, 1f);
                }

                if (i%2 == 1)
                    mLangYOffset++;
            }

            // Without this line the game would be left in the last language of the list.
            I18N.instance._gameLang = mOldLang;
        }
        else if(mPageId == 8) // P2P
        {
            // On the first visit, the P2P rules message is shown and the flag saved instead of
            // opening the page. Later visits open page 8 and start the server coroutine.
            int mLocalHelpUsed = PlayerPrefs.GetInt("HelpP2PRuleReaded", 0);
            if (mLocalHelpUsed == 0)
            {
                PlayerPrefs.SetInt("HelpP2PRuleReaded", 1);
                PlayerPrefs.Save();
                GameShowMsg(0);
            }
            else
            {
                GamePrepareShow(8);
                StartCoroutine(LuckyP2PNet.instance.GameServerStart());
            }
        }
        else if (mPageId == 9) // P2P Rank
        {
            GamePrepareShow(9);
            PlayerP2PNet.instance.StartAddUserName();
        }
        else if (mPageId == 10) // P2P Rule
        {
            GamePrepareShow(10);
        }

        if (gamePageId != mPageId)
        {
            // Overlays 5 to 7 are not stored, so gamePageId still names the page beneath them.
            if (mPageId < 5 || mPageId > 7)
                gamePageId = mPageId;
        }
    }

    public void GamePrepareCall() 
    {
        gameIsPrepared = 1;
    }

    public void GameContinueCallBack()
    {
        // Nothing happens unless the continue page is still the current one.
        if (MainController.instance.gamePageId == 2) {
            gameContinueCoinBar.StopAllCoroutines();
            gameContinueVideoBar.StopAllCoroutines();

            // Music is stopped only for music type 2 before the game-over page appears.
            if (SoundManager.instance.soundStatus == 0 && SoundManager.instance.soundMusicType == 2)
            {
                SoundManager.instance.Stop();
            }

            MainController.instance.GamePrepare(1);
        }
    }

    IEnumerator GameContinueCall(Image mObject)
    {
        yield return new WaitForSeconds(5f);
        GameContinueCallBack();
    }

    public void GameShowMsg(int mId, string mValA = "", string mValB = "", string mValC = "") {
        // Ids at or beyond msgPages.Length are ignored. Otherwise only the chosen message page is
        // shown.
        if (mId < msgPages.Length) {
            msgMainPage.SetActive(true);

            for(int i=0;i<msgPages.Length;i++)
            {
                if (i == mId)
                {
                    msgPages[i].SetActive(true);
                }
                else
                {
                    msgPages[i].SetActive(false);
                }
            }

            if (mId == 0) {
                Transform tObj = msgPages[0].transform.Find("Text");
                // "@" is replaced in the label's current text, so once it has been filled in,
                // later calls find no "@" to replace.
                if (tObj)tObj.GetComponent<Text>().text = tObj.GetComponent<Text>().text.Replace("@", (PlayerP2PNet.instance.scoreMaxOffset + 1).ToString());
            }
        }
    }

    public void GameHideMsg()
    {
        msgMainPage.SetActive(false);
    }

    void Update()
    {
        // Restores the static reference if it has been cleared.
        if (!instance)
            instance = this;
    }
}
