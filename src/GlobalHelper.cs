/*
 * Static helpers shared across the game. The seeded functions turn a string into a number with
 * xxHash32, so the same seed string always yields the same value, array or pick. RandomTake draws
 * distinct values from a range through a pluggable picker, fed either by hashed seeds or by
 * Unity's Random. Coins, play counts and per-world level progress live in PlayerPrefs under fixed
 * keys. Ads go through Unity Ads placements, and the message box is built from the PopMsg
 * resource.
 */
using System;
using System.Collections.Generic;
using System.IO.Hashing;
using System.Text;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;

/// <summary>
/// Shared helpers: seeded randoms, coins, play counts, level progress, ads and the message box.
/// </summary>
public static class GlobalHelper {
    //总游玩次数
    public static int playTimes = 0;
    //本次启动后的游玩次数
    public static int playTimesNow = 0;
    static bool adBannerShowed = false;

    /// <summary>
    /// The same seeds always give the same value: r = xxHash32 % (precision + 1) / precision, so
    /// min and max are both reachable.
    /// </summary>
    public static float RandomXXHashGetCodeFloat2(string mSeeds, float mMin, float mMax, int mPrecision) {
        uint tmpHash = XxHash32.HashToUInt32(Encoding.UTF8.GetBytes(mSeeds));
        // With mPrecision 100000 the remainder is 0..100000, so the rate runs from 0 to exactly 1
        // in steps of 1/100000; mPrecision must be at least 1.
        float tmpRate = (float)(tmpHash % (uint)(mPrecision + 1)) / mPrecision;
        return mMin + tmpRate * (mMax - mMin);
    }

    public static int RandomXXHashGetCodeInt2(string mSeeds, int mMin, int mMax, int mPrecision) {
        // Example: a rate of 0.6 between 0 and 2 gives 1.2, which rounds to 1.
        return Mathf.RoundToInt(RandomXXHashGetCodeFloat2(mSeeds, mMin, mMax, mPrecision));
    }

    //mMin..mMax 中不重复的 mCount 个数, mPick(i, n) 取 0..n-1 的位置
    static int[] RandomTake(int mMin, int mMax, int mCount, Func<int, int, int> mPick) {
        var tmpPool = new List<int>();
        for (int i = mMin; i <= mMax; i++) {
            tmpPool.Add(i);
        }
        // The count is capped at the pool size, so asking for more values than mMin..mMax holds
        // returns the whole range in drawn order; mCount 0 gives an empty array.
        var tmpArray = new int[Math.Min(mCount, tmpPool.Count)];
        for (int i = 0; i < tmpArray.Length; i++) {
            int tmpId = mPick(i, tmpPool.Count);
            tmpArray[i] = tmpPool[tmpId];
            // Removing the picked value keeps the results distinct and shrinks n for the next
            // pick.
            tmpPool.RemoveAt(tmpId);
        }
        return tmpArray;
    }

    public static int[] RandomGetArrayBySeed(int mMin, int mMax, int mCount, string mSeeds) {
        // Pick i is seeded with mSeeds + " array " + i, so each position hashes separately. Its
        // index comes from the hashed rate times n-1, rounded.
        return RandomTake(mMin, mMax, mCount, (i, n) => RandomXXHashGetCodeInt2(mSeeds + " array " + i.ToString(), 0, n - 1, 100000));
    }

    public static int[] RandomGetArray(int mMin, int mMax, int mCount) {
        return RandomTake(mMin, mMax, mCount, (i, n) => UnityEngine.Random.Range(0, n));
    }

    /// <summary>
    /// A value of mMin..mMax other than mNow; the draw skips mNow by taking mMax in its place.
    /// </summary>
    public static int RandomGetDifferentInt(int mNow, int mMax, int mMin) {
        // An mNow outside the range can't collide, so the whole inclusive range is drawn.
        if (mNow < mMin || mNow > mMax) {
            return UnityEngine.Random.Range(mMin, mMax + 1);
        }
        // Integer Range excludes its upper bound, so this draws mMin..mMax-1, and a draw equal to
        // mNow is replaced by mMax. Example: mNow 2 in 0..3 draws 0, 1 or 2 and returns 0, 1 or 3,
        // each with equal chance.
        int tmpId = UnityEngine.Random.Range(mMin, mMax);
        return tmpId == mNow ? mMax : tmpId;
    }

    public static void AddCoins(int mAdd) {
        PlayerPrefs.SetInt("Coins", GetCoins() + mAdd);
        PlayerPrefs.Save();
    }

    public static int GetCoins() {
        return PlayerPrefs.GetInt("Coins", 0);
    }

    public static int GetPlayTimes() {
        playTimes = PlayerPrefs.GetInt("PlayTimes", 0);
        return playTimes;
    }

    public static void AddPlayTimes() {
        // Re-reads the stored count before adding one, so playTimes follows PlayerPrefs;
        // playTimesNow counts only this launch.
        playTimes = GetPlayTimes() + 1;
        playTimesNow++;
        PlayerPrefs.SetInt("PlayTimes", playTimes);
        PlayerPrefs.Save();
    }

    // {level, levelMax, levelMaxPlayTimes}
    public static int[] LevelDataRead(int mWorld) {
        return new int[] {
            PlayerPrefs.GetInt("Level_" + mWorld, 0),
            PlayerPrefs.GetInt("LevelMax_" + mWorld, 0),
            PlayerPrefs.GetInt("LevelMaxPlayTimes_" + mWorld, 0)
        };
    }

    public static void LevelDataSet(int mWorld, int mLevel, int mLevelMax, int mPlayTimes, bool mSave) {
        PlayerPrefs.SetInt("Level_" + mWorld, mLevel);
        PlayerPrefs.SetInt("LevelMax_" + mWorld, mLevelMax);
        PlayerPrefs.SetInt("LevelMaxPlayTimes_" + mWorld, mPlayTimes);
        if (mSave) {
            PlayerPrefs.Save();
        }
    }

    //商店产品0 去广告
    public static int AdIsDisable() {
        return PlayerPrefs.GetInt("AdDisable", 0);
    }

    public static void AdShowBanner() {
        if (AdIsDisable() == 0) {
            Advertisement.Banner.Show("banner");
            // The flag lets AdHideBannerTry skip hiding when this code has no banner showing.
            adBannerShowed = true;
        }
    }

    public static void AdHideBanner() {
        Advertisement.Banner.Hide();
        adBannerShowed = false;
    }

    public static void AdHideBannerTry() {
        if (adBannerShowed) {
            AdHideBanner();
        }
    }

    //插页广告
    public static void AdShowPage() {
        if (Advertisement.IsReady("video")) {
            Advertisement.Show("video", null);
        }
    }

    public static bool AdVideoReady() {
        return Advertisement.IsReady("rewardedVideo");
    }

    //奖励视频, 看完才回调
    public static void AdShowVideo(Action mCallBack) {
        Advertisement.Show("rewardedVideo", new ShowOptions {
            resultCallback = mResult => {
                // Skipped or failed views never call mCallBack, so BtnManager's continue (id 21)
                // restarts only after a finished video.
                if (mResult == ShowResult.Finished) {
                    mCallBack();
                }
            }
        });
    }

    /// <summary>
    /// A message box on the scene's canvas; its OK button closes it and then calls mCallBack.
    /// </summary>
    public static void PopMsgWithTitle(string mMsg, string mTitle, Action mCallBack, int mType) {
        GameObject tmpMsg = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Selrelia/Prefabs/PopMsg"));
        tmpMsg.transform.SetParent(UnityEngine.Object.FindObjectOfType<Canvas>().transform, false);
        tmpMsg.transform.Find("Title").GetComponent<Text>().text = mTitle;
        tmpMsg.transform.Find("Text").GetComponent<Text>().text = mMsg;
        tmpMsg.transform.Find("OkBtn").GetComponent<Button>().onClick.AddListener(() => {
            UnityEngine.Object.Destroy(tmpMsg);
            if (mCallBack != null) {
                mCallBack();
            }
        });
    }
}
