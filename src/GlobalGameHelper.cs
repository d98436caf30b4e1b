/*
 * Holds game-wide settings as statics, plus one component instance that survives scene loads.
 * Awake keeps the first instance and destroys any later copy. Update counts btnClicked down once
 * per frame, and BtnManager ignores clicks until it reaches 0.
 */
using System.IO;
using UnityEngine;

/// <summary>
/// Game-wide settings and state, kept across scenes like GlobalStoreHelper.
/// </summary>
public class GlobalGameHelper : MonoBehaviour
{
    public static GlobalGameHelper instance;

    //背景颜色
    public Color[] colors;
    public static int colorId = 0;

    public static int maxLevel = 200;
    /// <summary>
    /// Raised by GlobalMarketHelper only when board 1 accepts a higher level.
    /// </summary>
    public static int submitLevel = 0;
    //关卡种子中的包ID
    public static string luckyHash = "1";
    //按钮在这么多帧内不响应
    public static int btnClicked = 0;

    //商店: 产品0为非消耗品(去广告)
    public static int storeProductTotal = 4;
    public static string storeProductGoolePrefix = "game.store.";
    public static string storeProductApplePrefix = "game.store.";
    public static string storeGoogleKey = string.Empty;

    //每次继续要花的金币
    public static int coinUnit()
    {
        return 10;
    }

    public static void SetCamera(bool mLandscape)
    {
        Screen.orientation = mLandscape ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait;
    }

    //2: 关卡进度备份到文件
    public static void GameDataBackUp(int mType)
    {
        if (mType == 2)
        {
            int[] tmpData = GlobalHelper.LevelDataRead(PlayerController.world);
            // Writes the world's three level values comma-joined to LevelBackUp_<world>.txt; for
            // example, {12, 30, 4} is written as 12,30,4.
            File.WriteAllText(Application.persistentDataPath + "/LevelBackUp_" + PlayerController.world.ToString() + ".txt", string.Join(",", tmpData));
        }
    }

    void Awake()
    {
        if (instance)
        {
            // Removes the duplicate during its own Awake, before it ever updates.
            DestroyImmediate(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            GlobalHelper.GetPlayTimes();
        }
    }

    void Update()
    {
        if (btnClicked > 0)
        {
            btnClicked--;
        }
    }
}
