/// <summary>
/// Shop data read from the remote config: ways to earn free coins or gems.
/// </summary>
public class ShopBase
{
    /// <summary>
    /// A link that pays a reward once visited.
    /// </summary>
    public class EarnCoinsData
    {
        public enum ERewardType
        {
            Coins = 0,
            Gems = 1,
        }

        public string localisationID;
        public int reward;
        public string url;
        public ERewardType rewardType;
    }

    /// <summary>
    /// A reward source that recharges after rechargeTime.
    /// </summary>
    public class EarnCoinsWaterfall
    {
        public string localisationID;
        public int reward;
        public string rewardType;
        public int rechargeTime;
        public string uniqueID;
    }
}
