/*
 * Connects the game to Unity IAP through one persistent object. Awake keeps a single instance
 * alive across scenes and calls initStore once; initStore registers numbered products and starts
 * UnityPurchasing.Initialize. The store then answers through the IStoreListener callbacks, which
 * store the controller and set initStatus (-2 not started, 0 pending, 1 ready, -1 failed). A
 * completed purchase is reduced to its integer product id and passed to StoreSceneCtroller, while
 * failures and restores go to the store scene's controller.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;

public class GlobalStoreHelper : MonoBehaviour, IStoreListener
{
    public static GlobalStoreHelper instance;

    public static IStoreController mController; // IAP功能
    public static IAppleExtensions mAppleExtensions; // IAP苹果功能
    public static IExtensionProvider _provider;
    public static int initStatus = -2;
    //一些需要购买按钮，用于当购买商店时可以处理按钮状态
    public static Hashtable buyBtns = new Hashtable();

    // IAP创建好之后在手机端初始化完成后回调
    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        // Overall Purchasing system, configured with products for this application.
        mController = controller;
        _provider = extensions;
        // Store specific subsystem, for accessing device-specific store features.
        mAppleExtensions = extensions.GetExtension<IAppleExtensions>();
        // 显示产品价格
        Debug.Log("Available items:");

        foreach (var item in controller.products.all)
        {
            if (item.availableToPurchase)
            {
                Debug.Log(string.Join(" - ",
                            item.metadata.localizedTitle,
                            item.metadata.localizedDescription,
                            item.metadata.isoCurrencyCode,
                            item.metadata.localizedPrice.ToString(),
                            item.metadata.localizedPriceString
                            ));
            }
        }//end foreach
        if (mController != null)
        {
            // Marks the store ready, so any later initStore call returns at once.
            initStatus = 1;
            if (mController.products.all.Length > 0)
            {
            }
        }
    }

    public int GetPurchaseIntId(string mString)
    {
        //fly.costume_role_bag_019 取 019
        string[] mArr = mString.Split('.');
        // Takes the text after the last '.' as the number. Products are registered as "0", "1" and
        // so on, so an id of "3" has no dot, is parsed whole and gives 3. int.Parse throws if that
        // segment is not an integer.
        int mId = int.Parse(mArr[mArr.Length - 1]);
        return mId;
    }
    // 需要购买的物品回调用
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        int mPurId = GetPurchaseIntId(e.purchasedProduct.definition.id);
        StoreSceneCtroller.StoreBuyed(mPurId);
        Debug.Log("Purchase OK: " + e.purchasedProduct.definition.id);
        // Complete tells Unity IAP the purchase is finished, so it is not handed to
        // ProcessPurchase again.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product item, PurchaseFailureReason r)
    {
        string mMsg = r.ToString();
        // User cancellations and unknown reasons fail silently; any other reason shows its enum
        // name in an error popup.
        if (r != PurchaseFailureReason.UserCancelled && r != PurchaseFailureReason.Unknown)
        {
            GlobalHelper.PopMsgWithTitle(mMsg, "Error", null, 0);
        }
        int mPurId = GetPurchaseIntId(item.definition.id);
        // The store controller hears about the failure only when the store scene is the active
        // one.
        if (SceneManager.GetActiveScene().name.ToString() == "StoreScene")
        {
            StoreSceneCtroller.instance.StoreBuyFailed(mPurId);
        }
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        // A status of -1 lets a later initStore call try again, because initStore only skips when
        // the status is above -1.
        initStatus = -1;
        switch (error)
        {
            case InitializationFailureReason.AppNotKnown:
                Debug.LogError("Is your App correctly uploaded on the relevant publisher console?");
                break;

            case InitializationFailureReason.PurchasingUnavailable:
                // Ask the user if billing is disabled in device settings.
                Debug.Log("Billing disabled!");
                break;

            case InitializationFailureReason.NoProductsAvailable:
                // Developer configuration error; check product metadata.
                Debug.Log("No products available for purchase!");
                break;
        }
    }

    public void OnTransactionsRestored(bool success)
    {
        Debug.Log("Transactions restored.");
        // Loads the store scene only when another scene is active, then reports the restore to the
        // store controller in either case.
        if (SceneManager.GetActiveScene().name.ToString() != "StoreScene")
        {
            SceneManager.LoadScene("StoreScene");
        }
        StoreSceneCtroller.instance.StoreRestored();
    }

    void OnDeferred(Product item)
    {
        Debug.Log("Purchase deferred: " + item.definition.id);
    }

    // Use this for initialization
    void Awake()
    {
        // A second copy, such as one created when a scene is reloaded, is destroyed at once, so
        // only the first instance stays and starts initialization.
        if (instance)
        {
            DestroyImmediate(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            if (initStatus == -2)
            {
                initStore();
            }
        }
    }

    public void initStore()
    {
        if (initStatus > -1)
        {
            return;
        }
        // Set before Initialize, so a repeated call while the store is still starting does
        // nothing.
        initStatus = 0;

        var module = StandardPurchasingModule.Instance(); // 配置一个StandardPurchasingModule对象
        var builder = ConfigurationBuilder.Instance(module);// 用ConfigurationBuilder来进行配置
        builder.Configure<IMicrosoftConfiguration>().useMockBillingSystem = true;// 配置微软应用商店使用模拟购买
        builder.Configure<IGooglePlayConfiguration>().SetPublicKey(GlobalGameHelper.storeGoogleKey);//配置google商店的公钥，该key在创建IAP物品的时候可见，开发者平台 -> 服务与API -> 许可证与应用内购买
        for (var i = 0; i < GlobalGameHelper.storeProductTotal; i++)
        {
            var storeType = ProductType.Consumable;
            // Product 0 is the only non-consumable. With a storeProductTotal of 3, the ids are "0"
            // (non-consumable), "1" and "2".
            if (i == 0)
            {
                storeType = ProductType.NonConsumable;
            }
            var idStr = "" + i;// "" + i 表示 i.toString()
            // The internal id is the bare index, mapped per store to a prefixed id. Index 2
            // becomes storeProductGoolePrefix + "2" on Google Play, and ProcessPurchase later
            // parses the bare index back out.
            builder.AddProduct(idStr, storeType, new IDs {// 物品的ID需要在苹果开发者平台和谷歌开发者平台以及这里定义相同
                { GlobalGameHelper.storeProductGoolePrefix + idStr,"GooglePlay"},// 苹果和谷歌上传的物品ID
                { GlobalGameHelper.storeProductApplePrefix + idStr,"AppleAppStore"}
            });
        }
        // Initialization finishes asynchronously and reports back through OnInitialized or
        // OnInitializeFailed on this object.
        UnityPurchasing.Initialize(this, builder);
    }

    // Use this for initialization
    void Start()
    {
    }


    // Update is called once per frame
    void Update()
    {
        if (!instance)
        {
            instance = this;
        }
    }

}
