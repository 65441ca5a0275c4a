/*
 * The sign-in reward screen: ShowMenu builds one tile per configured reward in m_Grid before the
 * base show, and HideMenu grants and records the rewards before hiding and then clears the tiles.
 * The received flag is a cloud setting, set only after every reward has been added. Both
 * PopulateGrid overloads clear the target grid, add tiles through _AddTile, and lay them out with
 * UIGrid when the grid has one. Other screens can pass their own grid, tile template and name-key
 * suffix.
 */
using FuzzNetClient.HugoTrollRace2.StoreItems;
using FuzzNetClient.Store.Core;
using UnityEngine;

/// <summary>
/// Shows the rewards for signing in to Facebook and grants them, once per account, when the
/// screen closes. Also fills reward grids for the upsell and promo screens.
/// </summary>
public class FacebookReward : UISingletonScreen<FacebookReward>
{
    public enum ERewardType
    {
        Coins,
        Gems,
    }

    public class FacebookSigninRewards
    {
        public int quantity;
        public ERewardType rewardType;
    }

    /// <summary>
    /// Bool setting that RewardReceived reads and HideMenu sets once the rewards are granted.
    /// </summary>
    const string RECEIVED_SETTING = "FacebookRewardReceived";

    /// <summary>
    /// Tile copied per reward; it needs "Sprite" (UISprite) and "Amount" (UILabel) children, and
    /// may have a "Name" (UILabel) child.
    /// </summary>
    [SerializeField]
    private GameObject m_RewardTile;
    [SerializeField]
    private GameObject m_Grid;

    protected override string m_ScreenName { get { return "FacebookReward"; } }

    public bool RewardReceived
    {
        get
        {
            bool lReceived;
            User.Instance.GetSetting(RECEIVED_SETTING, out lReceived);
            return lReceived;
        }
    }

    public override void ShowMenu()
    {
        PopulateGrid(m_Grid, HTR2GlobalConfig.Instance.FacebookRewards(), null, string.Empty);
        base.ShowMenu();
    }

    public override void HideMenu()
    {
        // Without the IsScreenActive check, calling HideMenu on a screen that never opened would
        // also grant the rewards.
        if (IsScreenActive && !RewardReceived)
        {
            FacebookSigninRewards[] lRewards = HTR2GlobalConfig.Instance.FacebookRewards();
            for (int i = 0; i < lRewards.Length; ++i)
            {
                // Any type other than Coins is paid as gems; ERewardType has only these two
                // values.
                User.Instance.IncrementSettingCloud(lRewards[i].rewardType == ERewardType.Coins ? "Currency_Coins" : "Currency_Gems", lRewards[i].quantity);
            }
            // Set after all the increments, so any later HideMenu skips the grant.
            User.Instance.SetSettingCloud(RECEIVED_SETTING, true);
        }
        base.HideMenu();
        // Tiles are removed after the base hide; the next ShowMenu builds them again.
        Generic.DestroyChildren(m_Grid);
    }

    /// <summary>
    /// One tile per coin, gem or token amount in the item's costs.
    /// </summary>
    public void PopulateGrid(GameObject lGrid, StoreItem lItem, GameObject lRewardTile, string lItemNameExtension)
    {
        // Clearing first stops repeated calls from stacking tiles.
        Generic.DestroyChildren(lGrid);
        for (int i = 0; i < lItem.Costs.Length; ++i)
        {
            ItemCost lCost = lItem.Costs[i];
            // Cost types other than these three packages are skipped, so an InAppPurchaseCost gets
            // no tile.
            if (lCost is CoinPackage)
            {
                // The name key takes the suffix: with "_Promo" it becomes
                // "FacebookReward_kRewardCoins_Promo".
                _AddTile(lGrid, lRewardTile, "Icon_Graphic_Coin", ((CoinPackage)lCost).Coins, "FacebookReward_kRewardCoins" + lItemNameExtension);
            }
            else if (lCost is GemPackage)
            {
                _AddTile(lGrid, lRewardTile, "Icon_Graphic_Gem", ((GemPackage)lCost).Gems, "FacebookReward_kRewardGems" + lItemNameExtension);
            }
            else if (lCost is TokenPackage)
            {
                // Token tiles use the item's own Name plus the suffix as their localisation key.
                _AddTile(lGrid, lRewardTile, "Icon_Graphic_Token", ((TokenPackage)lCost).Tokens, lItem.Name + lItemNameExtension);
            }
        }
        _Reposition(lGrid);
    }

    public void PopulateGrid(GameObject lGrid, FacebookSigninRewards[] lRewards, GameObject lRewardTile, string lItemNameExtension)
    {
        Generic.DestroyChildren(lGrid);
        for (int i = 0; i < lRewards.Length; ++i)
        {
            bool lCoins = lRewards[i].rewardType == ERewardType.Coins;
            _AddTile(lGrid, lRewardTile, lCoins ? "Icon_Graphic_Coin" : "Icon_Graphic_Gem", lRewards[i].quantity, (lCoins ? "FacebookReward_kRewardCoins" : "FacebookReward_kRewardGems") + lItemNameExtension);
        }
        _Reposition(lGrid);
    }

    void _AddTile(GameObject lGrid, GameObject lRewardTile, string lSpriteName, int lAmount, string lNameKey)
    {
        // A null lRewardTile falls back to m_RewardTile; the copy is activated below, so the
        // template itself may stay inactive.
        GameObject lTile = Instantiate(lRewardTile != null ? lRewardTile : m_RewardTile);
        // The tile's name doubles as the localisation key for its optional Name label.
        lTile.name = lNameKey;
        Generic.ObjectAttach(lTile.transform, lGrid.transform);
        lTile.SetActive(true);
        UI.Instance.SetSprite(lTile.transform.FindChild("Sprite").GetComponent<UISprite>(), lSpriteName);
        lTile.transform.FindChild("Amount").GetComponent<UILabel>().text = lAmount.ToString();
        Transform lName = lTile.transform.FindChild("Name");
        if (lName != null)
        {
            lName.GetComponent<UILabel>().text = LocalisationManager.Instance.GetLocalisation(lNameKey);
        }
    }

    void _Reposition(GameObject lGrid)
    {
        // Without a UIGrid the tiles stay where ObjectAttach put them, all at the grid's local
        // origin.
        UIGrid lUIGrid = lGrid.GetComponent<UIGrid>();
        if (lUIGrid != null)
        {
            lUIGrid.Reposition();
        }
    }
}
