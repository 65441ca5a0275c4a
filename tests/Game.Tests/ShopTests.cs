/*
 * Drives the game through Host to check the shop's offers: which outfit the affordability popup
 * picks, how purchases move currency and ownership, and how the starter pack, seasonal pack, flash
 * sale and push sale promos appear, close and expire. Most tests start at the main menu. Each then
 * either swaps in the fixed seven-item front from TestStore or loads a device that holds chosen
 * settings, and acts on the popups. Private popup fields are set by reflection, so a test can
 * choose the selection mode, the currency order or the id list. RunToTheMenu plays one run through
 * to the results, which is where post-run offers get their chance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FuzzNetClient;
using FuzzNetClient.HugoTrollRace2.GameBulletins;
using FuzzNetClient.HugoTrollRace2.StoreItems;
using FuzzNetClient.Store.Core;
using UnityEngine;
using Xunit;

public class ShopTests
{
    /// <summary>
    /// Writes a private instance field by reflection. If the name is wrong, GetField returns null
    /// and SetValue throws, so the test fails during setup rather than running with the popup's
    /// default settings.
    /// </summary>
    static void SetField(object lTarget, string lField, object lValue)
    {
        lTarget.GetType().GetField(lField, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(lTarget, lValue);
    }

    /// <summary>
    /// The Costs array holds exactly one entry, so each test item has a single currency and price.
    /// </summary>
    static StoreItem Item(int lId, string lName, ItemCost lCost)
    {
        StoreItem lItem = new StoreItem();
        lItem.ItemId = lId;
        lItem.Name = lName;
        lItem.Costs = new ItemCost[] { lCost };
        return lItem;
    }

    /// <summary>
    /// The concrete package type (coin, gem or token) is what separates the currencies, and the
    /// priority tests depend on this when they rank items by currency.
    /// </summary>
    static ItemCost Coins(int lCoins) { CoinPackage lCost = new CoinPackage(); lCost.Coins = lCoins; return lCost; }
    static ItemCost Gems(int lGems) { GemPackage lCost = new GemPackage(); lCost.Gems = lGems; return lCost; }
    static ItemCost Tokens(int lTokens) { TokenPackage lCost = new TokenPackage(); lCost.Tokens = lTokens; return lCost; }

    /// <summary>
    /// A known Outfit store front: coins 500, 800, 800, 500, 9000; gems 20; tokens 5.
    /// </summary>
    static void TestStore()
    {
        StoreFront lFront = new StoreFront();
        lFront.Name = "Outfit";
        lFront.Items = new StoreItem[] { Item(1, "hugocharacter_a_outfit", Coins(500)), Item(2, "hugocharacter_b_outfit", Coins(800)),
            Item(3, "hugocharacter_c_outfit", Coins(800)), Item(4, "hugocharacter_d_outfit", Coins(500)), Item(5, "hugocharacter_e_outfit", Coins(9000)),
            Item(6, "hugocharacter_f_outfit", Gems(20)), Item(7, "hugocharacter_g_outfit", Tokens(5)) };
        // The tests treat this front as the whole store: FindItemID and the popup only see these
        // seven items, and promos that are not among them count as missing.
        StoreManager.Instance.InitStore(new StoreFront[] { lFront });
    }

    /// <summary>
    /// Looked up in the scene on each access instead of cached, so every test reaches the popup in
    /// the scene that Host has just loaded.
    /// </summary>
    static CanAffordPopup Afford
    {
        get { return Scene.Find("UI/CanAffordPopup").GetComponent<CanAffordPopup>(); }
    }

    [Fact]
    public void AfterARunAnAffordableOutfitIsOfferedBoughtAndWorn()
    {
        // Each device setting is a name, a type letter and a value, separated by tabs. The 7000
        // coins cover the 5000-coin adventurer outfit, and the completed tutorial lets a run reach
        // the post-run offers.
        Host.Load(null, Host.NewDevice("Currency_Coins\ti\t7000", "Currency_Gems\ti\t0", "TutorialComplete\ti\t1"));
        RunToTheMenu();

        Assert.Same(Afford, UIScreen.TopScreen);
        Assert.Equal("hugocharacter_adventurer_outfit", Afford.CurrentItem.Name);
        Assert.Equal("5000", Host.Text("UI/CanAffordPopup/Price/Label"));
        Assert.Equal("Icon_Graphic_Coin", Scene.Find("UI/CanAffordPopup/Price/Icon").GetComponent<UISprite>().spriteName);
        Assert.Equal("Adventurer", Host.Text("UI/CanAffordPopup/Name"));
        Assert.Equal("You have Coins to unlock Adventurer, a new outfit!", Host.Text("UI/CanAffordPopup/Description"));
        Assert.Equal("Buy", Host.Text("UI/CanAffordPopup/Buy/Label"));
        Assert.Equal("CoinPurchase", Scene.Find("UI/CanAffordPopup/Buy").GetComponent<UIPlaySound>().audioClip.name);
        Assert.NotNull(Scene.Find("UI/CanAffordPopup/Icon").GetComponent<UITexture>().mainTexture);
        // Index 0 takes the first preview character under the cutscene camera, counting inactive
        // ones too because true is passed. Its scale is compared to two decimal places.
        CharacterHandlerHugo lPreview = CutsceneManager.Instance.CutsceneCamera.GetComponentsInChildren<CharacterHandlerHugo>(true)[0];
        Assert.Equal(1f, lPreview.transform.localScale.x, 2);
        // Splitting the log on the outfit path gives one more piece than there are matches. A
        // larger count after buying therefore shows the outfit was loaded again to be worn; the
        // extra piece cancels out in the comparison.
        int lWorn = Host.Log.Split("outfit/hugocharacter_adventurer_outfit").Length;

        // The balance is read just before the click, because the run itself may have changed the
        // starting 7000. The 5000 deduction is then checked against that real figure.
        int lCoins = Host.Setting("Currency_Coins");
        Host.Click("UI/CanAffordPopup/Buy");

        Assert.Equal(lCoins - 5000, Host.Setting("Currency_Coins"));
        Assert.True(User.Instance.CheckPurchase("hugocharacter_adventurer_outfit"));
        string lOutfit;
        User.Instance.GetSetting("Outfit_Outfit", out lOutfit);
        Assert.Equal("hugocharacter_adventurer_outfit", lOutfit);
        Assert.False(Afford.IsScreenActive);
        Assert.True(Host.Log.Split("outfit/hugocharacter_adventurer_outfit").Length > lWorn);
    }

    [Fact]
    public void ATokenOutfitIsOfferedUnderTheTokensName()
    {
        // Ten Miderel tokens and no gems make the token outfit the offer. CreateMessage is called
        // directly instead of playing a run, and the one-second wait lets the popup open. A token
        // price labels the button Unlock, where coins give Buy.
        Host.Load(null, Host.NewDevice("Tokens_Miderel\ti\t10", "Currency_Gems\ti\t0", "TutorialComplete\ti\t1"));
        Host.BackTo(MainMenuScreen.Instance);
        Afford.CreateMessage();
        Host.Wait(1f);
        Assert.Same(Afford, UIScreen.TopScreen);
        Assert.Equal("You have Tokens to unlock Speed Star, a new outfit!", Host.Text("UI/CanAffordPopup/Description"));
        Assert.Equal("Unlock", Host.Text("UI/CanAffordPopup/Buy/Label"));
    }

    /// <summary>
    /// Store from TestStore: coins 500 (a, d), 800 (b, c), 9000 (e); gems 20 (f); tokens 5 (g). The
    /// player has the given coins, 50 gems and 5 tokens, and already owns d.
    /// </summary>
    [Theory]
    [InlineData("Cheapest", "Tokens,Coins,Gems", 1000, "hugocharacter_g_outfit")]
    [InlineData("Cheapest", "Gems,Coins", 1000, "hugocharacter_f_outfit")]
    [InlineData("Cheapest", "Coins,Gems", 1000, "hugocharacter_a_outfit")]
    [InlineData("Priciest", "Coins", 1000, "hugocharacter_b_outfit")]
    [InlineData("Priciest", "Coins", 100, null)]
    [InlineData("Cheapest", "", 1000, null)]
    public void CanAffordPopupPicksByCurrencyPriorityAndMode(string lMode, string lPriority, int lCoins, string lExpected)
    {
        Host.StartToMainMenu();
        TestStore();
        User.Instance.SetSetting("Currency_Coins", lCoins);
        User.Instance.SetSetting("Currency_Gems", 50);
        User.Instance.SetSetting("Tokens_Miderel", 5);
        User.Instance.SetSetting("OwnedItems", "hugocharacter_d_outfit");
        SetField(Afford, "m_Mode", Enum.Parse(typeof(CanAffordPopup.eSelectionMode), lMode));
        // Empty entries are removed, so "" becomes an empty priority array instead of one empty
        // name that Enum.Parse would reject.
        SetField(Afford, "m_CurrencyPriority", Array.ConvertAll(lPriority.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries),
            lName => (CanAffordPopup.CostPriorityType)Enum.Parse(typeof(CanAffordPopup.CostPriorityType), lName)));

        // Traces: Tokens first gives g (5 of 5 tokens). Gems first gives f (20 of 50). Coins first
        // with Cheapest gives a at 500, because d is owned. Priciest at 1000 skips e at 9000 and
        // takes b at 800 ahead of c, the item listed later. At 100 coins no coin item fits, and
        // with no priority nothing is picked, so CurrentItem stays null.
        Afford.CheckForAffordableItem();

        Assert.Equal(lExpected, Afford.CurrentItem == null ? null : Afford.CurrentItem.Name);
    }

    [Fact]
    public void CanAffordPopupListModeDropsOwnedAndMissingIds()
    {
        Host.StartToMainMenu();
        TestStore();
        User.Instance.SetSetting("OwnedItems", "hugocharacter_a_outfit");
        // The list goes to the popup by reference, so the popup's removals show here. Id 1 is
        // owned and 99 is not in the store, so both are dropped, the list ends empty and no item
        // is chosen.
        List<int> lIds = new List<int> { 1, 99 };
        SetField(Afford, "m_Mode", CanAffordPopup.eSelectionMode.List);
        SetField(Afford, "m_ItemIdList", lIds);

        Afford.CreateMessage();
        Assert.Null(Afford.CurrentItem);
        Assert.Empty(lIds);

        // Refilled with 1 and 3, the owned 1 is dropped again and id 3, the c outfit, is offered.
        lIds.AddRange(new int[] { 1, 3 });
        Afford.CreateMessage();
        Assert.Equal("hugocharacter_c_outfit", Afford.CurrentItem.Name);
    }

    [Fact]
    public void StoreManagerTakesThePriceOnlyWhenFundsSuffice()
    {
        Host.StartToMainMenu();
        TestStore();
        // 400 coins is below item 1's 500 and 10 gems is below item 6's 20. Both purchases must
        // therefore leave the balances, the ownership and the callback list unchanged.
        User.Instance.SetSetting("Currency_Coins", 400);
        User.Instance.SetSetting("Currency_Gems", 10);
        List<string> lBought = new List<string>();

        StoreManager.Instance.Purchase(StoreManager.Instance.FindItemID(1), lItem => lBought.Add(lItem.Name));
        StoreManager.Instance.Purchase(StoreManager.Instance.FindItemID(6), lItem => lBought.Add(lItem.Name));
        Assert.Empty(lBought);
        Assert.Equal(400, Host.Setting("Currency_Coins"));
        Assert.Equal(10, Host.Setting("Currency_Gems"));
        Assert.False(User.Instance.CheckPurchase(1));

        // At 600 coins item 1 goes through: the callback runs once with its name and 600 - 500 =
        // 100 coins remain. CheckPurchase is checked here by id, and elsewhere by name.
        User.Instance.SetSetting("Currency_Coins", 600);
        StoreManager.Instance.Purchase(StoreManager.Instance.FindItemID(1), lItem => lBought.Add(lItem.Name));
        Assert.Equal(new string[] { "hugocharacter_a_outfit" }, lBought);
        Assert.Equal(100, Host.Setting("Currency_Coins"));
        Assert.True(User.Instance.CheckPurchase(1));
    }

    [Fact]
    public void StarterPackPromoShowsPriceAndCountdownAndIsGrantedOnlyWhenPaid()
    {
        Host.Load(null, Host.NewDevice("Currency_Gems\ti\t0", "TutorialComplete\ti\t1"));
        Host.BackTo(MainMenuScreen.Instance);
        StarterPackPromoPopup lPromo = Scene.Find("UI/StarterPackPromo").GetComponent<StarterPackPromoPopup>();
        // Opened directly on the menu; the one-second wait lets it become the top screen.
        lPromo.CreateMessage();
        Host.Wait(1f);

        Assert.Same(lPromo, UIScreen.TopScreen);
        Assert.Equal("£1.99", Host.Text("UI/StarterPackPromo/Price"));
        // TimeSpanString shows hours:minutes when less than a day is left, so 3:59 means just
        // under four hours remain.
        Assert.Equal("Time left: 3:59", Host.Text("UI/StarterPackPromo/Timer"));
        Assert.Equal("Starter pack", Host.Text("UI/StarterPackPromo/Title"));
        Assert.Equal("Save 80%", Host.Text("UI/StarterPackPromo/Savings"));
        Assert.Equal("10000", Host.Text("UI/StarterPackPromo/Grid/FacebookReward_kRewardCoins/Amount"));
        Assert.True(Scene.Find("UI/MainMenu/StarterPackBadge").activeSelf);

        // The first click is not paid: the billing log says so, nothing is granted and the popup
        // stays open.
        Host.Click("UI/StarterPackPromo/Buy");
        Assert.Contains("Billing: com.example.htr2.starterpack not paid", Host.Log);
        Assert.False(User.Instance.CheckPurchase("StarterPack"));
        Assert.Same(lPromo, UIScreen.TopScreen);

        int lCoins = Host.Setting("Currency_Coins");
        // PayForTesting is reset in finally, so a throwing click cannot leave payment switched on
        // for the tests that follow.
        try
        {
            BillingStandIn.PayForTesting = true;
            Host.Click("UI/StarterPackPromo/Buy");
        }
        finally
        {
            BillingStandIn.PayForTesting = false;
        }
        Assert.True(User.Instance.CheckPurchase("StarterPack"));
        // Paying adds 10000 coins to the balance read before the click and takes gems from 0 to
        // 25. It also closes the popup and logs one purchase metric.
        Assert.Equal(lCoins + 10000, Host.Setting("Currency_Coins"));
        Assert.Equal(25, Host.Setting("Currency_Gems"));
        Assert.False(lPromo.IsScreenActive);
        Assert.Contains("[Metrics] StarterPackPromo/Purchased 1", Host.Log);
    }

    [Fact]
    public void SeasonalPackAndItsBadgeShowOnlyOnceTheSeasonHasStarted()
    {
        Host.Load(null, Host.NewDevice("Currency_Gems\ti\t10", "TutorialComplete\ti\t1"));
        // The config's private key-value dictionary is fetched by reflection and edited in place,
        // so the seasonal start can be moved around the current time between runs.
        Dictionary<string, object> lConfig = (Dictionary<string, object>)typeof(HTR2GlobalConfig).GetProperty("ConfigKeyValues", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(HTR2GlobalConfig.Instance);
        GameObject lBadge = Scene.Find("UI/MainMenu/SeasonalPackBadge");
        long lRevealed;

        // A start one day ahead means that after a run no reveal tick is stored and the badge
        // stays hidden.
        lConfig["SeasonalPromoStartTime"] = FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow.AddDays(1));
        RunToTheMenu();
        Host.BackTo(MainMenuScreen.Instance);
        Assert.False(User.Instance.GetSetting("SeasonalPromoRevealTick", out lRevealed));
        Assert.False(lBadge.activeSelf);

        // Moving the start one day back makes the next return to the menu store the reveal tick
        // and show the badge.
        lConfig["SeasonalPromoStartTime"] = FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow.AddDays(-1));
        RunToTheMenu();
        Host.BackTo(MainMenuScreen.Instance);
        Assert.True(User.Instance.GetSetting("SeasonalPromoRevealTick", out lRevealed));
        Assert.True(lBadge.activeSelf);
    }

    /// <summary>
    /// A run from the main menu to its results and back to the menu, where offers may show.
    /// </summary>
    static void RunToTheMenu()
    {
        Host.BackTo(MainMenuScreen.Instance);
        MainMenuScreen.Instance.OnStartPressed();
        Host.Wait(8f);
        // Death is forced after eight seconds of play. Declining the save-me offer leads to the
        // score flow, whose Continue button returns to the menu. Each wait gives a screen
        // transition time to finish before the next step acts on it.
        GameController.Instance.Death();
        Host.Wait(6f);
        SaveMeScreen.Instance.OnDeclinePressed();
        Host.Wait(3f);
        Host.Click("UI/ScoreEndFlow/Bottom/Buttons/Continue");
        Host.Wait(2f);
    }

    [Fact]
    public void PromoWindowAndTimeText()
    {
        Host.StartToMainMenu();
        StarterPackPromoPopup lPromo = Scene.Find("UI/StarterPackPromo").GetComponent<StarterPackPromoPopup>();
        // Whole days are shown once a day or more is left (2 days 3 hours gives "2 days"),
        // hours:minutes under a day (3h 7m gives "3:07"), and bare seconds under a minute ("45").
        Assert.Equal("2 days", lPromo.TimeSpanString(new TimeSpan(2, 3, 0, 0)));
        Assert.Equal("3:07", lPromo.TimeSpanString(new TimeSpan(0, 3, 7, 0)));
        Assert.Equal("45", lPromo.TimeSpanString(new TimeSpan(0, 0, 0, 45)));

        // With fresh settings the promo is ready. A reveal tick five hours ago blocks it, a
        // last-menu day of yesterday makes it ready again, and after User.Purchase(400) it is
        // blocked.
        Assert.True(lPromo.ReadyToDisplayMessage());
        User.Instance.SetSetting("StarterPromoRevealTick", DateTime.Now.AddHours(-5).Ticks);
        Assert.False(lPromo.ReadyToDisplayMessage());
        User.Instance.SetSetting("StarterPromoLastMenuDay", DateTime.Now.AddDays(-1).DayOfYear);
        Assert.True(lPromo.ReadyToDisplayMessage());
        User.Instance.Purchase(400);
        Assert.False(lPromo.ReadyToDisplayMessage());
    }

    [Fact]
    public void APromoMissingFromTheStoreIsNotOffered()
    {
        // Fresh settings would make the promo ready, but with only the seven outfits in the store
        // its item is not found, so it must not be offered.
        Host.StartToMainMenu();
        TestStore();
        Assert.False(Scene.Find("UI/StarterPackPromo").GetComponent<StarterPackPromoPopup>().ReadyToDisplayMessage());
    }

    [Fact]
    public void FlashSaleIsAnnouncedSavedAndRestoredAndPushSaleAsksBeforeClosing()
    {
        // The push sale is kept on the device as a string setting. Its Identifier, Push_1, is what
        // LastSeenPushSale must hold once the sale is dismissed.
        string lSale = "{\"StartTimestamp\":0,\"EndTimestamp\":4102444800000,\"TimeWindow\":0,\"Identifier\":\"Push_1\"}";
        // The value returned by Load and the device read next are kept, so the second Load
        // restarts the game on the same saved data.
        string lServer = Host.Load(null, Host.NewDevice("Currency_Gems\ti\t0", "TutorialComplete\ti\t1", "ActivePushSale\ts\t" + lSale));
        string lDevice = Host.Device;
        Assert.Same(FlashSalePopup.Instance, UIScreen.TopScreen);
        // On first load the flash sale popup opens by itself. Only seven characters are compared
        // because the last seconds digit keeps moving.
        Assert.Equal("23:59:5", Host.Text("UI/FlashSale/Timer").Substring(0, 7));
        string lSaved;
        User.Instance.GetSetting("ActiveFlashSaleV2", out lSaved);
        Assert.Contains("Sale_Spring", lSaved);
        // The start time is kept so the reload can show the sale was restored from
        // ActiveFlashSaleV2 and not started again.
        long lStart = FlashSaleMgr.Instance.activeSale.StartTimestamp;
        Host.BackTo(MainMenuScreen.Instance);
        PlayerPrefs.Save();

        Host.Load(lServer, lDevice);
        Assert.Equal(lStart, FlashSaleMgr.Instance.activeSale.StartTimestamp);
        // After the reload the popup does not open by itself; it is reached through the menu's
        // FlashSale button.
        Assert.False(FlashSalePopup.Instance.IsScreenActive);
        Host.BackTo(MainMenuScreen.Instance);
        Host.Click("UI/MainMenu/FlashSale");
        Assert.Same(FlashSalePopup.Instance, UIScreen.TopScreen);
        Assert.StartsWith("23:59:", Host.Text("UI/FlashSale/Timer"));
        // Escape closes the flash sale popup, and the half-second wait lets it finish before the
        // push sale button is clicked.
        Engine.PressKey(KeyCode.Escape);
        Host.Wait(0.5f);

        Host.Click("UI/MainMenu/PushSale");
        // Closing asks for confirmation first. The cross keeps the popup open; the tick closes it,
        // clears the active push sale and records Push_1 as last seen.
        Host.Click("UI/PushSale/Close");
        Assert.Equal("Leave the sale?", UI.Instance.GetLabel("ManagedLabel MessageTitle").text);
        Message.Instance.OnCrossPressed();
        Assert.True(PushSalePopup.Instance.IsScreenActive);
        Host.Click("UI/PushSale/Close");
        Message.Instance.OnTickPressed();
        Assert.False(PushSalePopup.Instance.IsScreenActive);
        Assert.Null(PushSaleMgr.Instance.activeSale);
        string lSeen;
        User.Instance.GetSetting("LastSeenPushSale", out lSeen);
        Assert.Equal("Push_1", lSeen);
    }

    [Fact]
    public void FlashSaleWindowRepeatsAndExpiry()
    {
        Host.StartToMainMenu();
        long lNow = FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow);
        // A 60000 window with no end gets an end of now plus the window. The range allows one
        // second for time spent between reading now and the bulletin.
        SalesBulletin lSale = Sale("A", 60000, 0);
        FlashSaleMgr.Instance.OnBulletin(lSale);
        Assert.InRange(lSale.EndTimestamp - lNow, 60000, 61000);
        Assert.True(FlashSaleMgr.Instance.HasActiveSale());

        // A second bulletin with the same identifier A leaves the first object as the active sale.
        FlashSaleMgr.Instance.OnBulletin(Sale("A", 1, 0));
        Assert.Same(lSale, FlashSaleMgr.Instance.activeSale);

        // With no window but an end 600000 ms ahead, the window is derived from the end, so about
        // 600000 with a second of slack, and B becomes the active sale.
        SalesBulletin lDerived = Sale("B", 0, lNow + 600000);
        FlashSaleMgr.Instance.OnBulletin(lDerived);
        Assert.InRange(lDerived.TimeWindow, 599000, 600000);
        Assert.Same(lDerived, FlashSaleMgr.Instance.activeSale);

        // Sale C, which ended a second ago, is ignored, and the saved setting still names B.
        FlashSaleMgr.Instance.OnBulletin(Sale("C", 0, lNow - 1000));
        Assert.Same(lDerived, FlashSaleMgr.Instance.activeSale);
        string lSaved;
        User.Instance.GetSetting("ActiveFlashSaleV2", out lSaved);
        Assert.Contains("\"B\"", lSaved);
    }

    static SalesBulletin Sale(string lId, int lWindow, long lEnd)
    {
        SalesBulletin lSale = new SalesBulletin();
        lSale.Identifier = lId;
        lSale.TimeWindow = lWindow;
        lSale.EndTimestamp = lEnd;
        return lSale;
    }
}
