/*
 * Starter-pack version of the promo popup. It keeps the base first-reveal timer and day reset, and
 * adds an inspector context-menu entry that clears its saved settings. Purchases go through the
 * store manager. A completed purchase hides the popup, hides the starter-pack notification on the
 * main menu and logs a metrics event.
 */
using UnityEngine;

/// <summary>
/// Promo page for the starter pack item
/// </summary>
public class StarterPackPromoPopup : PromoPopup , MessageScreens.IMessage
{

    /// <summary>
    /// Makes the base reset, which deletes both stored keys, available from the component's context
    /// menu in the Unity editor.
    /// </summary>
    [ContextMenu("StarterPackPromoPopup : Reset")]
    override protected void DebugResetPlayerPrefs()
    {
        base.DebugResetPlayerPrefs();
    }

    public override void PurchaseProduct()
    {
        SingletonMonoBehaviour<StoreManager>.Instance.Purchase(m_PromoItem, OnPurchaseComplete, null);
    }

    protected override void OnPurchaseComplete(FuzzNetClient.Store.Core.StoreItem item)
    {
        base.OnPurchaseComplete(item);
        UISingletonScreen<MainMenuScreen>.Instance.SetStarterPackPromoVisible(false);
        MetricsManager.LogGoogleEvent("StarterPackPromo", "Purchased", 1);
    }

    // ------------------------------

    void MessageScreens.IMessage.MessageSetup(MessageScreens.MessageManager.MessageData pMsg)                   { this.MessageSetup(pMsg); }
    /// <summary>
    /// These explicit implementations route the interface calls to the public methods inherited
    /// from PromoPopup.
    /// </summary>
    bool MessageScreens.IMessage.ReadyToDisplayMessage()                                                        { return this.ReadyToDisplayMessage(); }
    void MessageScreens.IMessage.OnTestMessage( out object pMessageData )                                       { this.OnTestMessage(out pMessageData); }

    bool MessageScreens.IMessage.IsScreenActive { get { return IsScreenActive; } }
}
