/*
 * Typed accessors over the key-value config held by the base class. Each accessor reads one key
 * and converts loosely typed values, such as lists of dictionaries and boxed numbers, into game
 * data. When a key is absent, it falls back to null, zero or an empty result, some with a log. The
 * two earn-coins arrays are parsed once and cached, and replacing ConfigKeyValues clears that
 * cache so the next read re-parses; the other accessors parse on every call.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class HTR2GlobalConfig : FuzzNetGlobalConfig<HTR2GlobalConfig>
{
	#region Cache Variables

	ShopBase.EarnCoinsData[] _EarnCoinsLinksCache;
	ShopBase.EarnCoinsWaterfall[] _EarnCoinsWaterfallCache;
	
	#endregion
	
	#region Fallbacks
	[NonSerialized]
	public string[] DailyWordFallbacks = new string[] {"Hugo", "Troll", "Star", "Witch", "Race", "Lava", "Rock", "Kart", "Kart", "Kart", "Croco", "Chest", "Coin", "Gems", "Boost", "Spring", "Wings", "Secret", "Crash", "Train", "Speed", "Maze", "Mile", "Stone", "Game", "Happy", "Monkey", "Safari", "Acorn", "Mirror", "Crush", "Flower", "Flush", "Rit", "Rat", "Rut", "Toucan", "Music", "Candy"};
 	#endregion
 	
	/// <summary>
	/// Overridden only to clear the parsed-array caches whenever the config is replaced.
	/// </summary>
	protected override Dictionary<string, object> ConfigKeyValues
	{
		get
		{
			return base.ConfigKeyValues;
		}
		set
		{
			base.ConfigKeyValues = value;
			
			// Just in case it was recached by the following code
			ClearCache();
		}
	}	
	
	#region Get parsable data

	/// <summary>
	/// Nullable, so callers can tell a missing key (null, with a warning) from a configured false.
	/// </summary>
	public bool? EarnCoinsEnabled
	{
		get
		{		
			if (ConfigKeyValues != null && ConfigKeyValues.ContainsKey("EarnCoinsEnabled"))
				return Convert.ToBoolean(ConfigKeyValues["EarnCoinsEnabled"]);
			
			Debug.LogWarning("configKeyValues does not Contain Key EarnCoinsEnabled");
			return null;
		}
	}

	/// <summary>
	/// Parsed once. Each list entry must be a dictionary containing reward and rewardIsCoins, which
	/// are read directly, while localisationID and url fall back to defaults when absent. A true
	/// rewardIsCoins selects Coins and false selects Gems. The array stays cached until ClearCache;
	/// a missing key logs and returns null without caching, so it is retried on the next read.
	/// </summary>
	public ShopBase.EarnCoinsData[] EarnCoinsLinks
	{
		get
		{
			if (_EarnCoinsLinksCache != null)
				return _EarnCoinsLinksCache;
				
			if (ConfigKeyValues != null && ConfigKeyValues.ContainsKey("EarnCoinsLinks"))
			{
				var EarnCoinsLinksFromConfig = SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(ConfigKeyValues, "EarnCoinsLinks"));
				var EarnCoinsLinksArray = new ShopBase.EarnCoinsData[EarnCoinsLinksFromConfig.Length];
				for (var i=0; i < EarnCoinsLinksFromConfig.Length; i++)
				{// Parse data
					var EarnCoinsData = new ShopBase.EarnCoinsData();
					var config = (Dictionary<string, object>)EarnCoinsLinksFromConfig[i];
					EarnCoinsData.localisationID = SafeDeserialisation.GetValueOrDefault<string>(config, "localisationID");
					EarnCoinsData.reward = Convert.ToInt32(config["reward"]);
					EarnCoinsData.url = SafeDeserialisation.GetValueOrDefault<string>(config, "url");
					bool rewardIsCoins = Convert.ToBoolean(config["rewardIsCoins"]);
					EarnCoinsData.rewardType = (rewardIsCoins) ? ShopBase.EarnCoinsData.ERewardType.Coins : ShopBase.EarnCoinsData.ERewardType.Gems;
					EarnCoinsLinksArray[i] = EarnCoinsData;
				}
				_EarnCoinsLinksCache = EarnCoinsLinksArray;
				return _EarnCoinsLinksCache;
			}
			
			Debug.LogWarning("configKeyValues does not Contain Key EarnCoinsLinks");
			return null;
		}
	}
	
	protected override void OnConfigKeyValuesUpdated()
	{
		base.OnConfigKeyValuesUpdated();
	}

	[Serializable]
	public class ScoreProgressLevel
	{
		public int targetPoints;
		public MysteryBox.EMysteryBoxType mysteryBoxType;
	}
	
	/// <summary>
	/// Parses on every call and returns null when SafelyToArray yields null. targetPoints is read
	/// as a long and narrowed with Convert.ToInt32, which throws outside the int range. A
	/// mysteryBoxType name that is missing or doesn't match the enum is logged and replaced with
	/// Tier0, instead of aborting the list.
	/// </summary>
	public ScoreProgressLevel[] GetScoreProgressLevels()
	{
		var scoreProgressLevelsFromConfig = SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(ConfigKeyValues, "ScoreProgressLevels"));
		if (scoreProgressLevelsFromConfig != null)
		{
			var scoreProgressLevels = new List<ScoreProgressLevel>();
			for (var i=0; i < scoreProgressLevelsFromConfig.Length; i++)
			{	// Parse data
				var scoreProgressLevel = new ScoreProgressLevel();
				var config = (Dictionary<string, object>)scoreProgressLevelsFromConfig[i];
				scoreProgressLevel.targetPoints = Convert.ToInt32(SafeDeserialisation.GetValueOrDefault<long>(config, "targetPoints"));
				string sMysteryBox = SafeDeserialisation.GetValueOrDefault<string>(config, "mysteryBoxType");
				try
				{
					scoreProgressLevel.mysteryBoxType = (MysteryBox.EMysteryBoxType)Enum.Parse(typeof(MysteryBox.EMysteryBoxType), sMysteryBox);
				}
				catch (Exception e) 
				{
					scoreProgressLevel.mysteryBoxType = MysteryBox.EMysteryBoxType.Tier0;
					Debug.LogError(string.Format("Could not parse mysteryBoxType: {0} with exception: {1} defaulting to: {2}", sMysteryBox, e.Message, scoreProgressLevel.mysteryBoxType.ToString()));
				}
				scoreProgressLevels.Add(scoreProgressLevel);
			}
			return scoreProgressLevels.ToArray();
		}
		return null;
	}

	/// <summary>
	/// Cached the same way as EarnCoinsLinks. Here reward and rechargeTime are required entries
	/// converted to int, and rewardType is kept as a raw string.
	/// </summary>
	public ShopBase.EarnCoinsWaterfall[] EarnCoinsWaterfall
	{
		get
		{
			if (_EarnCoinsWaterfallCache != null)
				return _EarnCoinsWaterfallCache;
				
			if (ConfigKeyValues != null && ConfigKeyValues.ContainsKey("EarnCoinsWaterfall"))
			{
				var SourcesFromConfig = SafeDeserialisation.SafelyToArray<object>(SafeDeserialisation.GetValueOrDefault<List<object>>(ConfigKeyValues, "EarnCoinsWaterfall"));
				var SourcesArray = new ShopBase.EarnCoinsWaterfall[SourcesFromConfig.Length];
				for (var i=0; i < SourcesFromConfig.Length; i++)
				{// Parse data
					var CoinsSource = new ShopBase.EarnCoinsWaterfall();
					var config = (Dictionary<string, object>)SourcesFromConfig[i];
					CoinsSource.localisationID = SafeDeserialisation.GetValueOrDefault<string>(config, "localisationID");
					CoinsSource.reward = Convert.ToInt32(config["reward"]);
					CoinsSource.rewardType = SafeDeserialisation.GetValueOrDefault<string>(config, "rewardType");
					CoinsSource.rechargeTime = Convert.ToInt32(config["rechargeTime"]);
					CoinsSource.uniqueID = SafeDeserialisation.GetValueOrDefault<string>(config, "uniqueID");
					SourcesArray[i] = CoinsSource;
				}
				_EarnCoinsWaterfallCache = SourcesArray;
				return _EarnCoinsWaterfallCache;
			}
			
			Debug.LogWarning("configKeyValues does not Contain Key EarnCoinsLinks");
			return null;
		}
	}

	/// <summary>
	/// Forces both earn-coins arrays to be rebuilt from ConfigKeyValues on their next read.
	/// </summary>
	public void ClearCache()
	{
		_EarnCoinsLinksCache = null;
		_EarnCoinsWaterfallCache = null;
	}
	
	#region Visual Impact
	/// <summary>
	/// Returns null both when the key is missing and when its value is not a dictionary.
	/// </summary>
	public Dictionary<string, object> MessageManagementData
	{
		get
		{
			if(ConfigKeyValues != null && ConfigKeyValues.ContainsKey("MessageManagement"))
				return ConfigKeyValues["MessageManagement"] as Dictionary<string, object>;
			return null;
		}
	}
	#endregion
	#region Facebook Sign-in rules
	/// <summary>
	/// Each entry must hold a quantity convertible to int and a rewardType string, matched to the
	/// enum ignoring case; an unknown name throws instead of being skipped. A missing key logs an
	/// error and returns an empty array, not null.
	/// </summary>
	public FacebookReward.FacebookSigninRewards[] FacebookRewards()
	{
		List<FacebookReward.FacebookSigninRewards> outRewards = null;
		if(ConfigKeyValues != null && ConfigKeyValues.ContainsKey("FacebookRewards"))
		{
			var inRewards = (List<object>)ConfigKeyValues["FacebookRewards"];
			outRewards = new List<FacebookReward.FacebookSigninRewards>();
			FacebookReward.FacebookSigninRewards outReward = null;
			for(int i = 0; i < inRewards.Count; ++i)
			{
				outReward = new FacebookReward.FacebookSigninRewards();
				outReward.quantity = Convert.ToInt32(((Dictionary<string, object>)inRewards[i])["quantity"]);
				outReward.rewardType = (FacebookReward.ERewardType)Enum.Parse(typeof(FacebookReward.ERewardType), (string)((Dictionary<string, object>)inRewards[i])["rewardType"], true);
				outRewards.Add(outReward);
			}
			return outRewards.ToArray();
		}
		Debug.LogError("Expected to get FacebookRewards from ConfigKeyValues");
		return new FacebookReward.FacebookSigninRewards[0];
	}
	#endregion
	#region Mystery box rewards
	/// <summary>
	/// Looks up one key per enum name, MysteryBox_ followed by the name, and skips names whose
	/// value is not a list. The box type is cast from the loop position i, so the i-th name from
	/// Enum.GetNames must have value i. Each prize needs id, quantityMax, quantityMin and
	/// probability, and the weights are normalised per box before the box is added.
	/// </summary>
	public List<MysteryBox.BoxData> GetMysteryBoxRewards()
	{		
		var boxes = new List<MysteryBox.BoxData>();
		if (ConfigKeyValues != null)
		{
			string[] boxTypes = Enum.GetNames(typeof(MysteryBox.EMysteryBoxType));
			for (var i=0; i < boxTypes.Length; i++)
			{
				object boxKVPs;
				if (ConfigKeyValues.TryGetValue("MysteryBox_" + boxTypes[i], out boxKVPs))
				{
					// Parse box data
					var prizesKVPs = boxKVPs as List<object>;
					if (prizesKVPs != null)
					{
                        var boxData = new MysteryBox.BoxData();
						boxData.type = (MysteryBox.EMysteryBoxType) i;
						boxData.prizes = new List<MysteryBox.PrizeData>();
						for (var k=0; k < prizesKVPs.Count; k++)
						{// Parse individual prize data
							var prizeKVPs = (Dictionary<string,object>) prizesKVPs[k];
							var prizeData = new MysteryBox.PrizeData();
							
							prizeData.localisedName = (string)prizeKVPs["id"];
							prizeData.quantityMax = Convert.ToInt32(prizeKVPs["quantityMax"]);
							prizeData.quantityMin = Convert.ToInt32(prizeKVPs["quantityMin"]);
							prizeData.probabilityWeight = (float) Convert.ToDouble(prizeKVPs["probability"]);
							
							boxData.prizes.Add(prizeData);
						}
						boxData.NormaliseProbabilityWeightings();
						boxes.Add(boxData);
					}
				}
			}
		}
		return boxes;
	}
	#endregion	
	#region IAS video rewards
	public int MaxFreeVideos() 
	{
		if(ConfigKeyValues != null && ConfigKeyValues.ContainsKey("MaxFreeVideos"))
			return Convert.ToInt32(ConfigKeyValues["MaxFreeVideos"]); 
		
		return 0; 
	}
	#endregion
	#region Seasonal Deal timings
	/// <summary>
	/// Returns 0 when the key is absent. The value is unboxed by a direct cast, so it must be
	/// stored as a long; a boxed int or double would throw.
	/// </summary>
	public long SeasonalPromoStartTime() { 
		if(ConfigKeyValues != null && ConfigKeyValues.ContainsKey("SeasonalPromoStartTime"))
			return (long)ConfigKeyValues["SeasonalPromoStartTime"]; 
		
		return 0; 
	}
	
	public long SeasonalPromoEndTime() { 
		if(ConfigKeyValues != null && ConfigKeyValues.ContainsKey("SeasonalPromoEndTime"))
			return (long)ConfigKeyValues["SeasonalPromoEndTime"]; 
		
		return 0; 
	}
	#endregion
	#endregion
}
