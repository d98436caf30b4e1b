/*
 * Checks the store scene opened from the menu. A purchase is declined with an error popup unless
 * UnityPurchasing.ApproveNextPurchase was called before it. An approved ad removal disables its
 * button while a coin pack stays buyable, and Restore rereads the saved ad and coin state.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class StoreTests : Play
{
    static Button BuyBtn(int id) => Host.All<Button>().Single(b => b.name == "BuyBtn" + id);

    static void OpenStore()
    {
        Boot();
        Assert.True(Host.Click("StoreBtn"));
        Host.Run(2f);
        Assert.Equal("StoreScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void BuyingIsDeclinedWithAMessageAndTheButtonComesBack()
    {
        OpenStore();
        Assert.Equal(4, Host.All<Button>().Count(b => b.name.StartsWith("BuyBtn")));
        Assert.True(Host.Click("BuyBtn1"));
        Assert.Equal("Error", Shown("Canvas/PopMsg(Clone)/Title"));
        Assert.Equal("PaymentDeclined", Shown("Canvas/PopMsg(Clone)/Text"));
        Assert.True(BuyBtn(1).enabled);
        Assert.Equal(0, GlobalHelper.GetCoins());
        Assert.True(Host.Click("OkBtn"));
        Assert.Null(Shown("Canvas/PopMsg(Clone)/Title"));
    }

    [Fact]
    public void ApprovedPurchasesRemoveAdsOrAddCoins()
    {
        OpenStore();
        // BuyBtn0 removes ads and then stays disabled; BuyBtn2 adds 200 coins to an empty purse
        // and stays enabled.
        UnityPurchasing.ApproveNextPurchase();
        Assert.True(Host.Click("BuyBtn0"));
        Assert.Equal(1, GlobalHelper.AdIsDisable());
        Assert.False(BuyBtn(0).enabled);
        UnityPurchasing.ApproveNextPurchase();
        Assert.True(Host.Click("BuyBtn2"));
        Assert.Equal(200, GlobalHelper.GetCoins());
        Assert.Equal("C200", Shown("Canvas/Coins"));
        Assert.True(BuyBtn(2).enabled);
    }

    [Fact]
    public void RestoreRefreshesTheStoreAndBackReturnsToTheMenu()
    {
        OpenStore();
        Assert.True(BuyBtn(0).enabled);
        // Prefs changed while the store is open only show after RestoreBtn refreshes it: button 0
        // becomes disabled and the coins read C07.
        PlayerPrefs.SetInt("AdDisable", 1);
        PlayerPrefs.SetInt("Coins", 7);
        Assert.True(Host.Click("RestoreBtn"));
        Assert.False(BuyBtn(0).enabled);
        Assert.Equal("C07", Shown("Canvas/Coins"));
        Assert.True(Host.Click("BackBtn"));
        Host.Run(2f);
        Assert.Equal("MainScene", SceneManager.GetActiveScene().name);
        Assert.True(PageShown(1));
    }
}
