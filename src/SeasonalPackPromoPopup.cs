/*
 * Seasonal-pack version of the promo popup, whose window comes from the global config's start and
 * end times instead of a first-reveal tick. Both times are milliseconds since the Unix epoch and
 * are compared with the network client's UTC clock. The notification is offered only after the
 * start and before the end, and only for an item that was found and not yet bought. A completed
 * purchase hides the popup, clears the main-menu seasonal flag and logs a metrics event. The
 * explicit interface members pass through to the base class.
 */
using UnityEngine;
using System;
using FuzzNetClient;

/// <summary>
/// Promo page for the seasonal pack item
/// </summary>
public class SeasonalPackPromoPopup : PromoPopup , MessageScreens.IMessage
{
    // -------------------------------------------------------------------------
    public override bool ShouldShowNotification()
    {
        GetItemIfNull();
        // Before the configured start, no notification is offered, whatever the remaining time.
        if(GetPromoStarted())
        {
            return (GetTimeRemaining().TotalMilliseconds > 0 && m_PromoItem != null && ! SingletonMonoBehaviour<User>.Instance.CheckPurchase(m_PromoItem.ItemId));
        }
	    else
	    {
	    	return false;
	    }
    }

    protected override TimeSpan GetTimeRemaining()
    {
        long endTime = SingletonMonoBehaviour<HTR2GlobalConfig>.Instance.SeasonalPromoEndTime();

        DateTime expires = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        // Milliseconds are turned into ticks at 10,000 per millisecond, so an endTime of 1,000
        // gives 10,000,000 ticks, one second after the epoch.
        expires = expires.AddTicks(endTime * TimeSpan.TicksPerMillisecond);

        // After the end a zero span is returned, which makes ReadyToDisplayMessage refuse the
        // message and the timer text go empty.
        if (expires > FuzzNetTime.UtcNow)
        {
            return expires.Subtract(FuzzNetTime.UtcNow);
        }
        else
        {
            return new TimeSpan();
        }
    }

    private bool GetPromoStarted()
    {
        long startTime = SingletonMonoBehaviour<HTR2GlobalConfig>.Instance.SeasonalPromoStartTime();

        DateTime starts = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        starts = starts.AddTicks(startTime * TimeSpan.TicksPerMillisecond);

        // The start must be strictly in the past; at the exact start moment the promo counts as
        // not started.
        if (FuzzNetTime.UtcNow > starts)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    // -------------------------------------------------------------------------

    public override void PurchaseProduct()
       {
        // Reached from OnPurchasePressed only once a usable price has been loaded;
        // OnPurchaseComplete is called by the store manager when the purchase goes through.
        SingletonMonoBehaviour<StoreManager>.Instance.Purchase(m_PromoItem, OnPurchaseComplete, null);
    }

    protected override void OnPurchaseComplete(FuzzNetClient.Store.Core.StoreItem item)
    {
        base.OnPurchaseComplete(item);
        UISingletonScreen<MainMenuScreen>.Instance.SetSeasonalPackPromoVisible(false);
        MetricsManager.LogGoogleEvent("SeasonalPackPromo", "Purchased", 1);
    }

    // ------------------------------

    void MessageScreens.IMessage.MessageSetup(MessageScreens.MessageManager.MessageData pMsg)                   { this.MessageSetup(pMsg); }
    bool MessageScreens.IMessage.ReadyToDisplayMessage()                                                        { return this.ReadyToDisplayMessage(); }
    void MessageScreens.IMessage.OnTestMessage( out object pMessageData )                                       { this.OnTestMessage(out pMessageData); }

    bool MessageScreens.IMessage.IsScreenActive { get { return IsScreenActive; } }
}
