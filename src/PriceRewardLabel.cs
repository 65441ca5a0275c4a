/*
 * Fills a label and icon from the first cost of a store item. An in-app cost hides the icon and
 * fills the label later, when the in-app manager returns the store's price string. A coin, gem or
 * token cost shows its amount beside the matching sprite.
 */
using FuzzNetClient.HugoTrollRace2.StoreItems;
using FuzzNetClient.Store.Core;
using UnityEngine;

/// <summary>
/// Shows an item's price: the amount with a coin, gem or token icon, or the store's price for an
/// in-app purchase.
/// </summary>
public class PriceRewardLabel : MonoBehaviour
{
    [SerializeField]
    UILabel m_Label = null;
    [SerializeField]
    UISprite m_Icon = null;

    public void SetFromItem(StoreItem lItem)
    {
        ItemCost lCost = lItem.Costs[0];
        if (lCost is InAppPurchaseCost)
        {
            m_Icon.gameObject.SetActive(false);
            // The label is blanked so that no earlier price shows while the store price is being
            // fetched.
            m_Label.text = string.Empty;
            InAppPurchaseManager.Instance.GetCostOfItem((InAppPurchaseCost)lCost, lCostString =>
            {
                // A null, empty or "ERROR" reply falls back to the localised Buy text.
                m_Label.text = (string.IsNullOrEmpty(lCostString) || lCostString.Equals("ERROR"))
                    ? LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Buy)
                    : lCostString;
            });
            return;
        }

        // The amount stays 0 for a cost that is none of the three package types.
        int lAmount = 0;
        string lSpriteName = string.Empty;
        if (lCost is CoinPackage)
        {
            lAmount = ((CoinPackage)lCost).Coins;
            lSpriteName = "Icon_Graphic_Coin";
        }
        else if (lCost is GemPackage)
        {
            lAmount = ((GemPackage)lCost).Gems;
            lSpriteName = "Icon_Graphic_Gem";
        }
        else if (lCost is TokenPackage)
        {
            lAmount = ((TokenPackage)lCost).Tokens;
            lSpriteName = "Icon_Graphic_Token";
        }
        m_Icon.gameObject.SetActive(true);
        UI.Instance.SetSprite(m_Icon, lSpriteName);
        m_Label.text = lAmount.ToString();
    }
}
