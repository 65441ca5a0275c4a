/*
 * Checks how store fronts and global config reach the game. The bundled pre-cache supplies prices
 * at start, a download replaces them and is saved under CacheKey in PlayerPrefs, later starts read
 * that cache, and an offline start falls back to local data. Fetch runs one static data request
 * and stores its callback arguments in m_Error and m_Data for the asserts. SetConfig replaces the
 * config's private key-value dictionary by reflection to test parsing, fallbacks and defaults.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using FuzzNetClient;
using FuzzNetClient.HugoTrollRace2.StoreItems;
using FuzzNetClient.StaticDataAPI.Core;
using FuzzNetClient.StaticDataAPI.FuzzNetStaticDataCache;
using UnityEngine;
using Xunit;

public class StaticDataConfigTests
{
    /// <summary>
    /// PlayerPrefs key for the cached store fronts; the tests edit or break it directly.
    /// </summary>
    const string CacheKey = "StaticDataCache_StoreFronts";

    /// <summary>
    /// Both are cleared at the start of Fetch, so a result left from an earlier Fetch cannot
    /// satisfy an assert.
    /// </summary>
    FuzzNetError m_Error;
    GetStaticDataResponse m_Data;

    /// <summary>
    /// The street outfit costs 8000 coins in the pre-cache and 6000 in the downloaded data, so its
    /// price shows which store data is loaded.
    /// </summary>
    static int StreetOutfitCoins()
    {
        return ((CoinPackage)StoreManager.Instance.FindItemName("Outfit", "hugocharacter_street_outfit").Costs[0]).Coins;
    }

    void Fetch(string lDocument, string lVariation = "Default")
    {
        m_Error = null;
        m_Data = null;
        new FuzzNetStaticDataCache(GameController.Instance.fuzzNetter, lDocument, lVariation).GetLatestStaticData((lError, lData) =>
        {
            m_Error = lError;
            m_Data = lData;
        });
        // The callback does not fire at once, so a fifth of a second is waited before the fields
        // are read.
        Host.Wait(0.2f);
    }

    static void SetConfig(Dictionary<string, object> lConfig)
    {
        typeof(HTR2GlobalConfig).GetProperty("ConfigKeyValues", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(HTR2GlobalConfig.Instance, lConfig);
    }

    [Fact]
    public void StoreDataStartsFromThePreCacheThenDownloadsOnceAndWorksOffline()
    {
        string lServer = Host.Start();
        string lDevice = Host.Device;
        // Right after start the pre-cache price of 8000 applies. After the wait the download gives
        // 6000, and the cache key holds the new timestamp.
        Assert.Equal(8000, StreetOutfitCoins());
        Host.Wait(5f);
        Assert.Equal(6000, StreetOutfitCoins());
        Assert.NotNull(StoreManager.Instance.FindItemName("BoostIAP", "GemDoubler"));
        Assert.Contains("Store fronts of 1420070400000 from the bundled pre-cache", Host.Log);
        Assert.Contains("Downloaded the store fronts of 1450000000000", Host.Log);
        Assert.Contains("1450000000000", PlayerPrefs.GetString(CacheKey));

        // Restarting on the same server and device reads 6000 from the cache at once, and the log
        // shows no download.
        Host.Start(lServer, lDevice);
        Assert.Equal(6000, StreetOutfitCoins());
        Host.Wait(5f);
        Assert.Contains("Store fronts of 1450000000000 from the cache", Host.Log);
        Assert.DoesNotContain("Downloaded", Host.Log);

        // The first requests are sent on the first frame and answered offline.
        Host.Start();
        // Setting this after Start still takes effect because no frame has run yet. The store then
        // falls back to local data, and the price is 8000 again.
        Environment.SetEnvironmentVariable("FUZZNET_OFFLINE", "1");
        Host.Wait(5f);
        Assert.Contains("Could not contact Fuzznet, using locally cached StoreFronts", Host.Log);
        Assert.Equal(8000, StreetOutfitCoins());
        Assert.NotNull(StoreManager.Instance.FindItemName("BoostIAP", "StarterPack"));
    }

    [Fact]
    public void StaticDataCacheKeepsAnEqualCopyRepairsABrokenOneAndReportsOtherErrors()
    {
        Host.StartToMainMenu();
        // The cached price is raised to 7000. Fetching still returns 7000, so a cached copy that
        // is equal to the server's is kept as it is.
        PlayerPrefs.SetString(CacheKey, PlayerPrefs.GetString(CacheKey).Replace("\"Coins\":6000", "\"Coins\":7000"));
        Fetch("StoreFronts");
        Assert.Null(m_Error);
        Assert.Contains("\"Coins\":7000", m_Data.Serialise());

        // A cache that is not valid JSON reads as timestamp 0 with no content. The next fetch
        // replaces it with the server copy at 6000, and for variation Summer it logs that the
        // server's Default differs but still stores the data.
        PlayerPrefs.SetString(CacheKey, "{broken");
        GetStaticDataResponse lBroken = new FuzzNetStaticDataCache(null, "StoreFronts").GetCachedStaticData();
        Assert.Equal(0L, lBroken.TimeStamp);
        Assert.Null(lBroken.Content);
        Assert.Contains("No valid cached data", Host.Log);
        Fetch("StoreFronts", "Summer");
        Assert.Null(m_Error);
        Assert.Equal(1450000000000L, m_Data.TimeStamp);
        Assert.Contains("\"Coins\":6000", PlayerPrefs.GetString(CacheKey));
        Assert.Contains("variation 'Default' differs from client's shipped variation 'Summer'", Host.Log);

        // An unknown document yields only an error, with no data.
        Fetch("NoSuchDocument");
        Assert.Null(m_Data);
        Assert.Equal("No static data document NoSuchDocument", m_Error.message);
    }

    [Fact]
    public void GlobalConfigIsReadFromTheServerOnConnection()
    {
        Host.StartToMainMenu();
        HTR2GlobalConfig lConfig = HTR2GlobalConfig.Instance;
        Assert.Contains("key-values from the server", Host.Log);
        Assert.True(lConfig.EarnCoinsEnabled.Value);
        Assert.Equal(ShopBase.EarnCoinsData.ERewardType.Gems, lConfig.EarnCoinsLinks[1].rewardType);
        Assert.Equal(1800, lConfig.EarnCoinsWaterfall[0].rechargeTime);
        Assert.Equal(MysteryBox.EMysteryBoxType.Tier3, lConfig.GetScoreProgressLevels()[3].mysteryBoxType);
        Assert.Equal(10, lConfig.FacebookRewards()[1].quantity);
        Assert.Equal(4, lConfig.GetMysteryBoxRewards().Count);
        Assert.Equal(3, lConfig.MaxFreeVideos());
        Assert.Equal(1459468800000L, lConfig.SeasonalPromoStartTime());
        Assert.Equal(3L, lConfig.MessageManagementData["MaxMessagesPerSession"]);
    }

    [Fact]
    public void GlobalConfigParsesFallsBackAndRecachesOnANewConfig()
    {
        Host.StartToMainMenu();
        HTR2GlobalConfig lConfig = HTR2GlobalConfig.Instance;
        Assert.Equal(250, lConfig.EarnCoinsLinks[0].reward);

        // Values are given as a JSON parser delivers them: whole numbers as long and fractions as
        // double, which the config must convert.
        Dictionary<string, object> lLink = new Dictionary<string, object>() { { "reward", 7L }, { "rewardIsCoins", true } };
        Dictionary<string, object> lLevel = new Dictionary<string, object>() { { "targetPoints", 10L }, { "mysteryBoxType", "Gold" } };
        Dictionary<string, object> lCoins = new Dictionary<string, object>() { { "id", "Currency_Coins" }, { "quantityMin", 1L }, { "quantityMax", 2L }, { "probability", 3L } };
        Dictionary<string, object> lGems = new Dictionary<string, object>() { { "id", "Currency_Gems" }, { "quantityMin", 1L }, { "quantityMax", 1L }, { "probability", 1.0 } };
        // The whole dictionary is replaced, so every key not listed here is now missing.
        SetConfig(new Dictionary<string, object>()
        {
            { "EarnCoinsLinks", new List<object>() { lLink } },
            { "ScoreProgressLevels", new List<object>() { lLevel } },
            { "MysteryBox_Tier1", new List<object>() { lCoins, lGems } }
        });

        // The value still reads 7 after the dictionary is changed to 8, so the parsed links do not
        // follow later edits to the source.
        Assert.Equal(7, lConfig.EarnCoinsLinks[0].reward);
        lLink["reward"] = 8L;
        Assert.Equal(7, lConfig.EarnCoinsLinks[0].reward);
        // The unknown box name Gold falls back to Tier0 and logs the parse failure.
        Assert.Equal(MysteryBox.EMysteryBoxType.Tier0, lConfig.GetScoreProgressLevels()[0].mysteryBoxType);
        Assert.Contains("Could not parse mysteryBoxType: Gold", Host.Log);
        List<MysteryBox.BoxData> lBoxes = lConfig.GetMysteryBoxRewards();
        Assert.Equal(MysteryBox.EMysteryBoxType.Tier1, Assert.Single(lBoxes).type);
        // Prize weights are normalised: probabilities 3 and 1.0 give 3 / (3 + 1) = 0.75 for coins.
        Assert.Equal(0.75f, lBoxes[0].prizes[0].probabilityWeight);
        // Missing keys give empty lists, null or zero rather than the earlier server values. Only
        // FacebookRewards logs that it expected a key.
        Assert.Empty(lConfig.FacebookRewards());
        Assert.Contains("Expected to get FacebookRewards from ConfigKeyValues", Host.Log);
        Assert.Null(lConfig.EarnCoinsEnabled);
        Assert.Equal(0, lConfig.MaxFreeVideos());
        Assert.Equal(0L, lConfig.SeasonalPromoEndTime());
        Assert.Null(lConfig.EarnCoinsWaterfall);
    }
}
