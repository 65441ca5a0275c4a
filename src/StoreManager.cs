using System;
using FuzzNetClient.HugoTrollRace2.StoreItems;
using FuzzNetClient.Store.Core;
using UnityEngine;

/// <summary>
/// Holds the server's store fronts and buys their items: coin and gem prices come from the player's
/// currency settings, token prices from the character's tokens, in-app prices from the app store.
/// </summary>
public class StoreManager : SingletonMonoBehaviour<StoreManager>
{
    public enum StoreLocation
    {
        Unknown,
        Popup
    }

    public delegate void PurchaseSuccessHandler(StoreItem lItem);

    StoreFront[] m_StoreFronts = new StoreFront[0];

    public StoreLocation ActiveStoreLocation { get; set; }

    public void InitStore(StoreFront[] lStoreFronts)
    {
        m_StoreFronts = lStoreFronts ?? new StoreFront[0];
    }

    public StoreFront FindStoreFront(string lStoreName)
    {
        for (int i = 0; i < m_StoreFronts.Length; i++)
        {
            if (m_StoreFronts[i].Name == lStoreName)
            {
                return m_StoreFronts[i];
            }
        }
        return null;
    }

    public StoreFront FindStoreFront(int lItemId)
    {
        for (int i = 0; i < m_StoreFronts.Length; i++)
        {
            if (Array.Exists(m_StoreFronts[i].Items, lItem => lItem.ItemId == lItemId))
            {
                return m_StoreFronts[i];
            }
        }
        return null;
    }

    public StoreItem FindItemID(int lItemId)
    {
        StoreFront lFront = FindStoreFront(lItemId);
        return lFront == null ? null : Array.Find(lFront.Items, lItem => lItem.ItemId == lItemId);
    }

    public StoreItem FindItemName(string lStoreName, string lItemName)
    {
        StoreFront lFront = FindStoreFront(lStoreName);
        return lFront == null ? null : Array.Find(lFront.Items, lItem => lItem.Name == lItemName);
    }

    /// <summary>
    /// onSuccess runs once the item is paid for and recorded as owned; nothing runs when the price
    /// cannot be paid.
    /// </summary>
    public void Purchase(StoreItem lItem, PurchaseSuccessHandler lOnSuccess, object lOnFailure = null)
    {
        ItemCost lCost = lItem.Costs != null && lItem.Costs.Length > 0 ? lItem.Costs[0] : null;
        if (lCost is InAppPurchaseCost)
        {
            InAppPurchaseManager.Instance.Purchase(lItem, lPaid =>
            {
                if (lPaid)
                {
                    Complete(lItem, lOnSuccess);
                }
                else
                {
                    Debug.Log("[Store] In-app purchase not completed: " + lItem.Name);
                }
            });
            return;
        }

        bool lPaidFor = true;
        if (lCost is CoinPackage)
        {
            lPaidFor = User.Instance.DecrementSettingCloud("Currency_Coins", ((CoinPackage)lCost).Coins) >= 0;
        }
        else if (lCost is GemPackage)
        {
            lPaidFor = User.Instance.DecrementSettingCloud("Currency_Gems", ((GemPackage)lCost).Gems) >= 0;
        }

        if (lPaidFor)
        {
            Complete(lItem, lOnSuccess);
        }
        else
        {
            Debug.Log("[Store] Cannot afford " + lItem.Name);
        }
    }

    void Complete(StoreItem lItem, PurchaseSuccessHandler lOnSuccess)
    {
        // Token prices are taken by User.Purchase itself. A pack lists the coins and gems it gives after its price.
        for (int i = 1; lItem.Costs != null && i < lItem.Costs.Length; ++i)
        {
            if (lItem.Costs[i] is CoinPackage)
            {
                User.Instance.IncrementSettingCloud("Currency_Coins", ((CoinPackage)lItem.Costs[i]).Coins);
            }
            else if (lItem.Costs[i] is GemPackage)
            {
                User.Instance.IncrementSettingCloud("Currency_Gems", ((GemPackage)lItem.Costs[i]).Gems);
            }
        }
        User.Instance.Purchase(lItem.ItemId);
        if (User.Instance.CheckPurchase(lItem.ItemId) && lOnSuccess != null)
        {
            lOnSuccess(lItem);
        }
    }
}
