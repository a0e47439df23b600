/*
 * Drives the in-app purchase flow through TestGame commands and checks the store's setup, declined
 * and approved pack purchases, a product the game does not recognize, and what happens before the
 * store starts. The tests read IAPManager's private singleton and store controller by reflection,
 * so those field names must stay as they are. OutOfCrystals builds the shared starting point: a
 * game whose not-enough-crystals window is open, from which the packs are bought.
 */
using System.Reflection;
using UnityEngine.Purchasing;
using Xunit;

public class PurchaseTests
{
    static CommonUIController UI { get { return CommonUIController.Instance; } }

    [Fact]
    public void StartOpensTheStoreWithEveryProduct()
    {
        using TestGame game = new TestGame();
        Assert.Contains("OnInitialized: PASS", game.Log.ToString());
        // The store must hold exactly one product for each IAP_ALL entry, each typed consumable or
        // non-consumable by its own GetConsumable flag.
        Assert.Equal(ConfigurationProperties.IAP_ALL.Length, Store().products.all.Length);
        foreach (IAPProduct product in ConfigurationProperties.IAP_ALL)
        {
            Assert.Equal(product.GetConsumable() ? ProductType.Consumable : ProductType.NonConsumable, Store().products.WithID(product.GetProductId()).definition.type);
        }
    }

    [Fact]
    public void PackBoughtFromTheNotEnoughCrystalsWindowIsDeclined()
    {
        using TestGame game = OutOfCrystals();
        Assert.Contains("Purchasing product asychronously: 'crystals_pack_1'", game.Run("call CommonUIController BuyCrystalsPack 0"));
        Assert.False(UI.m_WIPWindow.activeSelf);
        Assert.Same(UI.m_PurchaseFailureWindow, WindowManager.Instance.GetActiveModalWindow());
        Assert.Equal("PaymentDeclined", UI.m_PurchaseFailureWindowReason.text);
        // Without an approval the purchase is declined, and the five crystals set by OutOfCrystals
        // stay as they were.
        Assert.Equal(5, (int)TestGame.Stats.Crystals);
        // An ID absent from the catalogue is refused at once with false, with no purchase started.
        Assert.False(IAPManager.Instance.BuyProduct("no_such_pack"));
    }

    [Fact]
    public void PaidPacksAddCrystalsOrUnlimitedEnergy()
    {
        using TestGame game = OutOfCrystals();
        // One approval covers only the next purchase, so it is repeated before each paid pack.
        StandInStore.ApproveNextPurchase();
        game.Run("call CommonUIController BuyCrystalsPack 1");
        // Pack 1 takes the balance from 5 to 155, a gain of 150.
        Assert.Equal(155, (int)TestGame.Stats.Crystals);
        StandInStore.ApproveNextPurchase();
        game.Run("call CommonUIController BuyCrystalsPack 3");
        Assert.Equal((int)TestGame.Stats.EnergyGlobalLimit, (int)TestGame.Stats.Energy);
        Assert.Equal(1, (int)TestGame.Stats.UnlimitedEnergy);
        Assert.DoesNotContain("Unrecognized", game.Log.ToString());
        Assert.False(UI.m_WIPWindow.activeSelf || UI.m_PurchaseFailureWindow.activeSelf);

        // A product the store sells but this version of the game does not know.
        IAPProduct[] all = ConfigurationProperties.IAP_ALL;
        // Keeping only the first three entries drops unlimited_energy from the game's list while
        // the store still sells it; the finally block puts the full array back so other tests see
        // every product.
        ConfigurationProperties.IAP_ALL = all[..3];
        try
        {
            StandInStore.ApproveNextPurchase();
            // BuyProduct still returns true because the store knows the ID, but the game only logs
            // it as unrecognized and grants nothing, so crystals stay at 155.
            Assert.True(IAPManager.Instance.BuyProduct("unlimited_energy"));
        }
        finally
        {
            ConfigurationProperties.IAP_ALL = all;
        }
        Assert.Contains("Unrecognized product: 'unlimited_energy'", game.Log.ToString());
        Assert.Equal(155, (int)TestGame.Stats.Crystals);
    }

    [Fact]
    public void BeforeTheStoreStartsNothingIsSoldOrDescribed()
    {
        using TestGame game = new TestGame();
        // Clearing the private singleton makes the next IAPManager.Instance an instance whose
        // store has not been initialized.
        typeof(IAPManager).GetField("m_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        Assert.Null(IAPManager.Instance.GetProductMetadata("crystals_pack_1"));
        Assert.Contains("BuyProductID FAIL. Not initialized.", game.Run("call CommonUIController BuyCrystalsPack 0"));
        Assert.Null(WindowManager.Instance.GetActiveModalWindow());

        // Once initialized, metadata is the very object held by the store's product entry, while
        // unknown IDs still give null.
        IAPManager.Instance.Initialize();
        Assert.Same(Store().products.WithID("crystals_pack_1").metadata, IAPManager.Instance.GetProductMetadata("crystals_pack_1"));
        Assert.Null(IAPManager.Instance.GetProductMetadata("no_such_pack"));
    }

    /// <summary>
    /// The refill of the out-of-energy window with too few crystals opens the not-enough-crystals window.
    /// </summary>
    static TestGame OutOfCrystals()
    {
        TestGame game = new TestGame();
        TestGame.Stats.Energy = 0;
        TestGame.Stats.Crystals = 5;
        // With energy at zero the drag brings up the out-of-energy window, which the refill call
        // needs to be open.
        game.Run("drag 1 2 2 2", "call InGameUIController OutOfEnergyWindowOnRefillEnergyButtonPressed");
        Assert.True(UI.m_NotEnoughCrystalsWindow.activeSelf);
        return game;
    }

    static IStoreController Store()
    {
        // Reads IAPManager's private store controller by reflection so tests can compare against
        // what the store actually holds.
        return (IStoreController)typeof(IAPManager).GetField("m_StoreController", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(IAPManager.Instance);
    }
}
