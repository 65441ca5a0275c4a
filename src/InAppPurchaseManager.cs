using System;
using FuzzNetClient.Store.Core;

/// <summary>
/// Real-money purchases: registers the store data's in-app products with the app store's billing service,
/// fetches their prices and buys them.
/// </summary>
public class InAppPurchaseManager : SingletonMonoBehaviour<InAppPurchaseManager>
{
    private bool m_Prepared;

    public void Prepare(StoreFront[] lStoreFronts)
    {
        if (lStoreFronts == null)
        {
            return;
        }
        foreach (StoreFront lFront in lStoreFronts)
        {
            foreach (StoreItem lItem in lFront.Items)
            {
                InAppPurchaseCost lCost = GetInAppCost(lItem);
                if (lCost != null)
                {
                    BillingStandIn.AddProduct(lCost.ProductId, lCost.Price);
                }
            }
        }
        m_Prepared = true;
    }

    /// <summary>
    /// onCost gets the price text; "" while the store data has not arrived, "ERROR" when the app store
    /// does not sell the product.
    /// </summary>
    public void GetCostOfItem(InAppPurchaseCost lCost, Action<string> lOnCost)
    {
        if (!m_Prepared || lCost == null)
        {
            lOnCost("");
            return;
        }
        BillingStandIn.GetPrice(lCost.ProductId, lPrice =>
        {
            lOnCost(lPrice ?? "ERROR");
        });
    }

    /// <summary>
    /// onComplete gets true once the app store has taken the payment.
    /// </summary>
    public void Purchase(StoreItem lItem, Action<bool> lOnComplete)
    {
        InAppPurchaseCost lCost = GetInAppCost(lItem);
        if (lCost == null)
        {
            lOnComplete(false);
            return;
        }
        BillingStandIn.Purchase(lCost.ProductId, lOnComplete);
    }

    private static InAppPurchaseCost GetInAppCost(StoreItem lItem)
    {
        if (lItem == null || lItem.Costs == null)
        {
            return null;
        }
        foreach (ItemCost lCost in lItem.Costs)
        {
            if (lCost is InAppPurchaseCost)
            {
                return (InAppPurchaseCost)lCost;
            }
        }
        return null;
    }
}
