/*
 * Shows a loading screen while scenes change. One persistent instance loads the main scene at
 * start. LoadScene runs a coroutine that loads the scene asynchronously with activation held back
 * and maps progress onto an optional bar and percentage text. The new scene is then revealed in
 * one of two ways: the first load slides its panel away, and later loads capture the screen into
 * an Image under this object and slide that image off. Update spins the loading icons only during
 * the first load.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Sprites;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using DG.Tweening;
using System;

public class LoadSceneManager : MonoBehaviour
{
    //加载场景的百分比显示
    public Text percentText;
    public Image percentBar;
    private bool isLoading = false;

    public static LoadSceneManager instance;

    //第一次加载的面板
    public GameObject loadFirstPanelObject;
    //加载界面
    public GameObject loadPanelObject;

    //带截图功能的画面
    public GameObject loadScreenToImagePrefab;

    //场景名
    public string mainSceneName = "MainScene";

    public GameObject[] loadingObjects;

    // Use this for initialization
    void Awake()
    {
        if (instance)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }
    // Use this for initialization
    void Start()
    {
        LoadScene(mainSceneName);
    }
    public void LoadScene(string mName, int mAction = 0)
    {
        // The object must be active, or StartCoroutine cannot run the loading coroutine.
        gameObject.SetActive(true);
        isLoading = true;
        StartCoroutine(LoadSceneProgress(mName, mAction));
    }
    /// <summary>
    /// 加载场景  异步加载的进度
    /// </summary>
    /// <param name="mName">场景名</param>
    IEnumerator LoadSceneProgress(string mName, int mAction = 0)
    {
        var async = SceneManager.LoadSceneAsync(mName);
        // 是否开始场景的跳转
        async.allowSceneActivation = false;
        //如果场景完成会返回1
        float percent = 0;
        //最大百分比数值
        float mMaxPercent = 0.9f;
        // 当场景跳转方法 == false 场景就会一直卡在90%
        while (!async.isDone && async.progress < mMaxPercent)
        {
            if (async.progress < mMaxPercent)
            {
                if (percentBar)
                {
                    // Scales progress so that 0.9 fills the bar: a progress of 0.45 gives a fill
                    // of 0.5 and the text "50%".
                    percentBar.fillAmount = async.progress / mMaxPercent;
                }
                percent = async.progress / mMaxPercent * 100;
                if (percentText)
                {
                    percentText.text = (int)percent + "%";
                }
            }
            else
            {
                if (percentBar)
                {
                    percentBar.fillAmount = async.progress / mMaxPercent;
                }
                percent = async.progress / mMaxPercent * 100 - 1;
                if (percentText)
                {
                    percentText.text = (int)percent + "%";
                }
            }
            yield return null;
        }
        isLoading = false;
        if (loadFirstPanelObject)
        {
            if (percentText)
            {
                percentText.text = "100%";
            }
            if (percentBar)
            {
                percentBar.fillAmount = 1;
            }
            // Slides the first-load panel up by its own height over 1.5 s and destroys it after 2
            // s. Clearing the field makes every later load take the screenshot path.
            loadFirstPanelObject.transform.DOLocalMoveY(loadFirstPanelObject.GetComponent<RectTransform>().rect.height, 1.5f);
            Destroy(loadFirstPanelObject, 2);
            loadFirstPanelObject = null;
        }
        else
        {
            // After the first load, the current screen is captured and the default action slides
            // the captured image away.
            LoadScreenToSpriteDefault();
        }
        async.allowSceneActivation = true;
        loadPanelObject.SetActive(false);
        yield break;
    }
    public static void LoadScreenToSpriteDefault()
    {
        instance.StartCoroutine(LoadScreenToSprite(instance.gameObject, LoadScreenToSpriteActionDefault));
    }
    public static void LoadScreenToSpriteActionScale(GameObject mObject)
    {
        mObject.transform.DOScale(0, 1f);
        Destroy(mObject, 1f);
    }
    //截屏滚动出去之后移除
    public static void LoadScreenToSpriteActionDefault(GameObject mObject)
    {
        // Moves the image up by about one screen height in a 1024-unit reference width. For a
        // 1080x1920 portrait screen the target is 1920/1080*1024+10, about 1830. Destruction is
        // timed to match the 1 s tween.
        mObject.transform.DOLocalMoveY((float)Camera.main.pixelHeight / Camera.main.pixelWidth * 1024f + 10f, 1f);
        Destroy(mObject, 1f);
    }
    //截屏的调用方法，需要把构造的对象放上去
    /// <param name="mAddToObject">缓存图像的父级</param>
    /// <param name="mAction">截屏时响应方法,有一个默认的方法</param>
    /// <param name="mImagePrefab">截屏时需要的构造模型</param>
    /// <param name="mDestroyTime">缓存图像移除时间</param>
    public static IEnumerator LoadScreenToSprite(GameObject mAddToObject, Action<GameObject> mAction, GameObject mImagePrefab = null, float mDestroyTime = 5)
    {
        Rect mRect = new Rect(0, 0, Screen.width, Screen.height);
        // Saves the active render texture, renders the main camera into its target texture, and
        // restores the saved one after the end-of-frame wait and the full-screen ReadPixels.
        RenderTexture mCurrentRT = RenderTexture.active;
        RenderTexture.active = Camera.main.targetTexture;
        Camera.main.Render();
        yield return new WaitForEndOfFrame();
        Texture2D mTexture = new Texture2D((int)mRect.width, (int)mRect.height, TextureFormat.RGB24, false);
        mTexture.ReadPixels(mRect, 0, 0);
        mTexture.Apply();
        RenderTexture.active = mCurrentRT;

        //替换Sprite
        GameObject mScreenObject = null;
        if (mImagePrefab)
        {
            mScreenObject = Instantiate(mImagePrefab);
        }
        else
        {
            mScreenObject = Instantiate(Resources.Load<GameObject>("Selrelia/Prefabs/LoadScreenImage"));
        }
        // If no object was produced, a bare object with a RectTransform and an Image is built, so
        // the sprite assignment below has an Image to use.
        if (mScreenObject == null)
        {
            mScreenObject = new GameObject();
            mScreenObject.AddComponent<RectTransform>();
            mScreenObject.AddComponent<Image>();
        }
        // The texture is destroyed after mDestroyTime seconds (5 by default), so the screenshot
        // lasts only about that long.
        Destroy(mTexture, mDestroyTime);
        // A pivot of Vector2.zero places the sprite's origin at its bottom-left corner.
        Sprite mSprite = Sprite.Create(mTexture, mRect, Vector2.zero);
        mScreenObject.GetComponent<Image>().sprite = mSprite;
        // Passing false keeps the object's local layout values when it joins the parent.
        mScreenObject.transform.SetParent(mAddToObject.transform, false);
        if (mAction != null)
        {
            mAction(mScreenObject);
        }
    }
    // Update is called once per frame
    void Update()
    {
        // While the first-load panel exists and loading is in progress, each icon spins at 180
        // degrees per second around its local Z axis.
        if (isLoading && loadFirstPanelObject)
        {
            for (int i = 0; i < loadingObjects.Length; i++)
            {
                if (loadingObjects[i])
                {
                    loadingObjects[i].transform.Rotate(Vector3.forward, Time.deltaTime * 180, Space.Self);
                }
            }
        }
    }
}
