/*
 * Builds the store screen. Start creates one button per product, registers each in
 * GlobalStoreHelper.buyBtns and fills the labels through StoreRestored. A click disables its
 * button and, once initStatus is 1, asks GlobalStoreHelper's controller for the product at the
 * same index. The static StoreBuyed grants the reward and, through the static instance, redraws
 * the screen if a controller is alive. StoreBuyFailed re-enables the button.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The store scene: one buy button per product, restore, the coin label and the way back.
/// </summary>
public class StoreSceneCtroller : MonoBehaviour
{
    public static StoreSceneCtroller instance;

    public GameObject buyBtnPrefab;
    public GameObject buyBtnParent;
    public Text coinText;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        for (int i = 0; i < GlobalGameHelper.storeProductTotal; i++)
        {
            GameObject tmpBtn = Instantiate(buyBtnPrefab);
            tmpBtn.name = "BuyBtn" + i.ToString();
            tmpBtn.transform.SetParent(buyBtnParent.transform, false);
            // Buttons are stacked downward 150 units apart from y 300: button 0 sits at 300,
            // button 1 at 150, button 2 at 0.
            tmpBtn.transform.localPosition = new Vector3(0, 300 - i * 150);
            // The lambda captures this per-iteration copy; capturing i itself would hand every
            // button the loop's final value.
            int tmpId = i;
            tmpBtn.GetComponent<Button>().onClick.AddListener(() => StoreBuy(tmpId));
            GlobalStoreHelper.buyBtns[i] = tmpBtn.GetComponent<Button>();
        }
        StoreRestored();
    }

    public void StoreBuy(int mId)
    {
        ((Button)GlobalStoreHelper.buyBtns[mId]).enabled = false;
        if (GlobalStoreHelper.initStatus == 1)
        {
            GlobalStoreHelper.mController.InitiatePurchase(GlobalStoreHelper.mController.products.all[mId]);
        }
    }

    public void StoreRestore()
    {
        GlobalStoreHelper.mAppleExtensions.RestoreTransactions(GlobalStoreHelper.instance.OnTransactionsRestored);
    }

    public void StoreBack()
    {
        LoadSceneManager.instance.LoadScene("MainScene");
    }

    //0 去广告, 其余 n 给 100 * n 金币
    public static void StoreBuyed(int mId)
    {
        if (mId == 0)
        {
            PlayerPrefs.SetInt("AdDisable", 1);
            GlobalHelper.AdHideBanner();
        }
        else
        {
            // Each product index past 0 is worth 100 coins per step: product 3 gives 300.
            GlobalHelper.AddCoins(100 * mId);
        }
        PlayerPrefs.Save();
        // The implicit Unity check is false when instance is null or its controller has been
        // destroyed, so a purchase finishing outside the store scene only grants the reward.
        if (instance)
        {
            instance.StoreRestored();
        }
    }

    public void StoreBuyFailed(int mId)
    {
        ((Button)GlobalStoreHelper.buyBtns[mId]).enabled = true;
    }

    // Redraws the buttons; a bought no-ads product stays disabled.
    public void StoreRestored()
    {
        for (int i = 0; i < GlobalGameHelper.storeProductTotal; i++)
        {
            Button tmpBtn = (Button)GlobalStoreHelper.buyBtns[i];
            if (GlobalStoreHelper.initStatus == 1)
            {
                var tmpData = GlobalStoreHelper.mController.products.all[i].metadata;
                tmpBtn.GetComponentInChildren<Text>().text = tmpData.localizedTitle + " " + tmpData.localizedPriceString;
            }
            // Re-enables every button except the no-ads one once ads are disabled; this also
            // undoes the disabling done in StoreBuy.
            tmpBtn.enabled = !(i == 0 && GlobalHelper.AdIsDisable() == 1);
        }
        // D2 pads to at least two digits: 7 coins shows "C07", 150 shows "C150".
        coinText.text = string.Format("C{0:D2}", GlobalHelper.GetCoins());
    }
}
