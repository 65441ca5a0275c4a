/*
 * Popup offering the gem-doubler purchase. ShowMenu looks up the store item once, shows its price
 * and marks the store location as Popup while open. A completed purchase applies the doubling
 * through UI and closes the popup, and HideMenu resets the store location and raises OnHidden.
 */
using System;
using UnityEngine;
using FuzzNetClient.Store.Core;

public class DoubleGemsPopup : UISingletonScreen<DoubleGemsPopup>
{
    protected override string m_ScreenName { get { return "DoubleGemsPopup"; } }

    public UILabel priceTag;

    private StoreItem _storeItem;
    public Action<DoubleGemsPopup> OnHidden;

    public override void ShowMenu()
    {
        base.ShowMenu();
        // The item is looked up and priced only while none is cached; later shows reuse the cached
        // item and the label text.
        if (_storeItem == null)
        {
            _storeItem = FindStoreItem();
            GetPriceFromStore(_storeItem, priceTag);
        }

        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Popup;
    }

    public override void HideMenu()
    {
        base.HideMenu();
        StoreManager.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
        if (OnHidden != null)
        {
            OnHidden(this);
        }
    }

    public static StoreItem FindStoreItem()
    {
        return StoreManager.Instance.FindItemName("BoostIAP", "GemDoubler");
    }

    public static void GetPriceFromStore(StoreItem item, UILabel label)
    {
        // The localised Buy text stays on the label until the asynchronous lookup of the item's
        // first cost replaces it.
        label.text = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Buy.ToString());
        InAppPurchaseManager.Instance.GetCostOfItem((InAppPurchaseCost)item.Costs[0], costString =>
        {
            label.text = costString;
        });
    }

    public void PurchaseProduct()
    {
        Debug.Log("PurchaseProduct");

        GameController.backButtonDelegate temp = GameController.Instance.BackButtonFN;
        GameController.Instance.BackButtonFN = temp;

        StoreManager.Instance.Purchase(_storeItem, Instance_PurchaseComplete, null);
    }

    private void Instance_PurchaseComplete(StoreItem item)
    {
        Debug.Log("Instance_PurchaseComplete");
        UI.Instance.DoDoubleGemIAP();

        if (IsScreenActive)
        {
            HideMenu();
        }
    }
}
