/*
 * Shows a timed promotion for one store item and decides when it may be offered. The item is
 * looked up by store front and item ID and cached. Two user settings, named by the configured
 * keys, hold the tick of the first reveal and the day of year of the last check.
 * ReadyToDisplayMessage, ShowMenu and GetTimeRemaining share these settings to run a window of
 * m_PromoHours that starts when the popup is first shown and starts over on a new day. ShowMenu
 * fills in the price, reward grid and labels and starts a once-a-second timer that HideMenu stops.
 * OnPurchasePressed only reaches the overridable PurchaseProduct once a usable price has been
 * loaded.
 */
using UnityEngine;
using System.Collections;
using System;
using Generics;

/// <summary>
/// Base class for a popup that will unlock items
/// Subclasses can overwrite the methods to process purchases
/// </summary>
public class PromoPopup : UIScreen
{
    [Header("-= Popup Specific =-")]
    [SerializeField]
    protected UILabel  m_PriceLabel  = null;
    [SerializeField]
    protected UILabel  m_ABLabel  = null;
    [SerializeField]
    protected UILabel  m_TimerLabel  = null;
    [SerializeField]
    protected UIGrid   m_Grid   = null;
    [SerializeField]
    protected UILabel  m_TitleLabel = null;
    [SerializeField]
    protected GameObject m_BuyButton = null;
    [SerializeField]
    protected GameObject m_RewardTile = null;

    /// <summary>
    /// Set by ShowMenu's cost callback; it stays false until the store returns a usable price, and
    /// while false OnPurchasePressed shows an error instead of buying.
    /// </summary>
    protected bool m_IsValidPrice = false;
    protected bool m_IsGroupA = false;

    /// <summary>
    /// Localised "time left" text plus a space, set by ShowMenu before _Tick starts so every timer
    /// update carries it.
    /// </summary>
    protected string m_TimePrefix = null;

    /// <summary>
    /// Filled by GetItemIfNull; while it is null, every GetItemIfNull call looks the item up again.
    /// </summary>
    protected FuzzNetClient.Store.Core.StoreItem m_PromoItem = null;

    /// <summary>
    /// Set by OnTestMessage so the next ReadyToDisplayMessage passes without checks; ShowMenu
    /// clears it again.
    /// </summary>
    protected bool m_SkipConditions = false;

    // =========================================================================
    [Header("-= Setup =-")]
    [SerializeField]
    protected float  m_PromoHours = 4;
    [SerializeField]
    protected string m_PanelName = string.Empty;
    [SerializeField]
    protected string m_PromoStoreFront    = "BoostIAP";
    [SerializeField]
    protected string m_PromoItemID = "StarterPack";
    [SerializeField]
    protected string m_TitleString = "StarterPackPromo";
    [SerializeField]
    protected string m_MessageType = "StarterPackPromo";
    /// <summary>
    /// Name of the user setting that stores the DateTime.Now tick of the first show;
    /// GetTimeRemaining counts the window from it.
    /// </summary>
    [SerializeField]
    protected string m_FirstRevealTick   = "StarterPromoRevealTick";
    /// <summary>
    /// Name of the user setting that stores the day of year of the last check or show.
    /// </summary>
    [SerializeField]
    protected string m_LastMenuDay   = "StarterPromoLastMenuDay";
    [SerializeField]
    protected string m_ItenNameExtention = string.Empty;

    // =========================================================================

    /// <summary>
    /// UpdateLabel
    /// </summary>
    /// <returns></returns>
    protected IEnumerator _Tick()
    {
        // Runs until HideMenu stops it by name; ShowMenu starts it with the string overload
        // because StopCoroutine(string) only stops coroutines started that way.
        while( true )
        {
            // Once the time runs out, GetTimeRemainingAsString returns an empty string and the
            // label shows only the prefix.
            m_TimerLabel.text = m_TimePrefix + GetTimeRemainingAsString();
            yield return new WaitForSeconds( 1 );
        }
    }
    public void MessageSetup(MessageScreens.MessageManager.MessageData pMsg)
    {}
    public void OnTestMessage(out object pMessageData)
    {
        m_SkipConditions = true;
        pMessageData = null;
    }
    public bool ReadyToDisplayMessage()
    {
        if(m_SkipConditions)
        {
            return true;
        }
        DebugLog("Processing conditions.");
        
        bool can_show = false;

        int lastdayblock  = -1;
        // Local day of year, compared for equality only, so any change, including the wrap from
        // the last day of a year to day 1, counts as a new day.
        int currentday    = DateTime.Now.DayOfYear;
        
        SingletonMonoBehaviour<User>.Instance.GetSetting(m_LastMenuDay , out lastdayblock );
        // On the first check of a new day, the stored day is updated and the reveal tick deleted,
        // so the next ShowMenu starts a fresh window.
        if (lastdayblock == -1 || lastdayblock != currentday )
        {
            SingletonMonoBehaviour<User>.Instance.SetSetting(m_LastMenuDay ,currentday);
            SingletonMonoBehaviour<User>.Instance.DeleteKey(m_FirstRevealTick);
        }

        GetItemIfNull();
        
        // A promo item missing from the store, or purchased, is not offered.
        if( m_PromoItem != null && ! SingletonMonoBehaviour<User>.Instance.CheckPurchase(m_PromoItem.ItemId) )
        {
            can_show = true;
        
            // In this class, a deleted or missing reveal tick gives the full window, so the promo
            // stays eligible until it has been shown and its hours have passed.
            TimeSpan? lTimeRemaining  = GetTimeRemaining();

            if(lTimeRemaining == null)
            {
                DebugLog("Initial reveal not occurred, we can use the dispaly lag as is.");
            }
            else
            {
                DebugLog("First reveal has occured, are we within the time limit? seconds: " + lTimeRemaining.Value.TotalSeconds);
                // GetTimeRemaining clamps at zero, so an expired window reads exactly 0 and fails
                // here.
                if( lTimeRemaining.Value.TotalSeconds <= 0)
                {
                    DebugLog("No more time left, cancel the display flag.");
                    can_show = false;
                }
            }
        }
        
        return can_show;
    }

    //--------

    virtual protected void DebugResetPlayerPrefs()
    {
        // With both keys gone, the next ReadyToDisplayMessage treats the day as new and the next
        // ShowMenu stores a fresh reveal tick.
        SingletonMonoBehaviour<User>.Instance.DeleteKey(m_FirstRevealTick);
        SingletonMonoBehaviour<User>.Instance.DeleteKey(m_LastMenuDay);
    }

    //--------

    virtual public bool ShouldShowNotification()
    {
        // Offered only while time remains, the item was found, and the user has no recorded
        // purchase of it.
        GetItemIfNull();
        // m_PromoItem is checked before ItemId is read.
        return (GetTimeRemaining().TotalMilliseconds > 0 && m_PromoItem != null && ! SingletonMonoBehaviour<User>.Instance.CheckPurchase(m_PromoItem.ItemId));
    }

    /// <summary>
    /// Used to update the UI if required when we are about to show - makes state update behind the MessageDisplay
    /// </summary>
    // -------------------------------------------------------------------------
    virtual public void OnMessageManagerWillShow(){}

    // -------------------------------------------------------------------------
    protected override string m_ScreenName { get { return m_PanelName; } }

    /// <summary>
    /// Set the prices up
    /// Start the timer
    /// </summary>
    // -------------------------------------------------------------------------
    override public void ShowMenu()
    {
        long lastReveal;
        
        // The reveal tick is written only if it is missing, so showing the popup again within the
        // window does not extend it; the day setting is refreshed on every show.
        if( ! SingletonMonoBehaviour<User>.Instance.GetSetting(m_FirstRevealTick, out lastReveal) )
        {
            SingletonMonoBehaviour<User>.Instance.SetSetting(m_FirstRevealTick , System.DateTime.Now.Ticks);
        }
        SingletonMonoBehaviour<User>.Instance.SetSetting(m_LastMenuDay  , System.DateTime.Now.DayOfYear);

        // --
        GetItemIfNull();
        // ---------------------
            
        if(m_PromoItem != null)
        {
            // Only the first cost entry is priced. The callback can arrive after the menu is
            // shown, and until then m_IsValidPrice keeps its last value.
            InAppPurchaseManager.Instance.GetCostOfItem((FuzzNetClient.Store.Core.InAppPurchaseCost)m_PromoItem.Costs[0], lCostString =>
            {
                m_BuyButton.SetActive(true);
                // An empty or "ERROR" result shows the localised Buy text in place of a price and
                // blocks purchase through m_IsValidPrice.
                if(string.IsNullOrEmpty(lCostString) || lCostString.Equals("ERROR"))
                {
                    m_PriceLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Buy.ToString());
                    m_IsValidPrice = false;
                }
                else
                {
                    m_PriceLabel.text = lCostString;
                    m_IsValidPrice = true;
                }
            });

            // quantity widget
            UISingletonScreen<FacebookReward>.Instance.PopulateGrid(m_Grid.gameObject, m_PromoItem, m_RewardTile, m_ItenNameExtention);

            // savings label
            if(m_ABLabel != null)
            {
                int savingsPercentage = 80;
                // Newlines in the localised savings format are turned into spaces before the fixed
                // percentage is formatted in.
                m_ABLabel.text = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.SavePercent.ToString()).Replace('\n', ' '), savingsPercentage);
            }

            // title label
            if(m_TitleLabel != null)
            {
                m_TitleLabel.text = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(m_TitleString);
            }
        }
        else
        {
            // Without an item, the price, grid and labels keep what they had, but the store
            // location, timer and base show still go ahead.
            DebugLog("Unable to locate item: " + m_PromoStoreFront + " - " + m_PromoItemID);
        }

        // Marks purchases as coming from a popup while this screen is shown; HideMenu sets the
        // location back to Unknown.
        SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Popup;

        m_TimePrefix = SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.TimeLeft.ToString()) + " ";
        StartCoroutine("_Tick");

        // This must come after the reveal tick is stored.
        if(ShouldShowNotification())
        {
            UISingletonScreen<MainMenuScreen>.Instance.SetStarterPackPromoVisible(true);
        }

        m_SkipConditions = false;

        base.ShowMenu();
    }

    /// <summary>
    /// Stops the timer
    /// </summary>
    // -------------------------------------------------------------------------
    override public void HideMenu()
    {
        // A hide on an inactive screen returns early, so it neither stops the coroutine nor resets
        // the store location.
        if(IsScreenActive == false)
        {
            return;
        }
            
        // ------
        base.HideMenu();
        StopCoroutine("_Tick");
        SingletonMonoBehaviour<StoreManager>.Instance.ActiveStoreLocation = StoreManager.StoreLocation.Unknown;
    }

    /// <summary>
    /// Timespawn object from last reveal + promo hours
    /// </summary>
    /// <returns></returns>
    virtual protected TimeSpan GetTimeRemaining()
    {
        long lastReveal;
        if( SingletonMonoBehaviour<User>.Instance.GetSetting(m_FirstRevealTick, out lastReveal) )
        {
            // With m_PromoHours = 4 the window is 4 × 36,000,000,000 = 144,000,000,000 ticks;
            // remaining is reveal tick + window − now, clamped at zero. The ticks are local time,
            // like the ones ShowMenu stores.
            long Duration   = (long)( m_PromoHours * TimeSpan.TicksPerHour);
            long Expires  = lastReveal + Duration;
            long Remaining  = (Expires - System.DateTime.Now.Ticks);
            
            if(Remaining < 0)
            {
                Remaining = 0;
            }
            return new TimeSpan(Remaining);
        }
        // Not revealed yet: the whole window is ahead.
        return new TimeSpan((long)(m_PromoHours * TimeSpan.TicksPerHour));
    }

    /// <summary>
    /// Returns formatted string with time remaining
    /// </summary>
    /// <returns></returns>
    virtual public string GetTimeRemainingAsString()
    {
        TimeSpan Remaining = GetTimeRemaining();
        // A zero span gives an empty string, so the timer label shows only its prefix after
        // expiry.
        if(Remaining.Ticks > 0)
        {
            return TimeSpanString(Remaining);
        }
        return string.Empty;
    }

    /// <summary>
    /// X:XX
    /// </summary>
    public string TimeSpanString(TimeSpan span)
    {
        string retVal = string.Empty;
        // One day or more uses the localised days format with whole days (1 day 5 hours shows 1).
        // One minute or less shows bare seconds (45 s shows "45"). Anything else shows
        // hours:minutes, so 2 h 5 m 30 s shows "2:05".
        if(span.TotalDays >= 1)
            retVal = string.Format(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Days.ToString()), span.Days);
        else if(span.TotalMinutes <= 1)
            retVal = string.Format("{0}", span.Seconds);
        else
            retVal = string.Format("{0}:{1:00}", span.Hours + (span.Days * 24), span.Minutes);
        
        return retVal;
    }

    // -------------------------------------------------------------------------
    protected void GetItemIfNull()
    {
        // Looks the item up again on every call until one is found.
        if(m_PromoItem == null)
        {
            m_PromoItem = SingletonMonoBehaviour<StoreManager>.Instance.FindItemName(m_PromoStoreFront, m_PromoItemID);
        }
    }

    // -------------------------------------------------------------------------
    public void CreateMessage()
    {
        // Without a message manager, no message is queued.
        if(SingletonMonoBehaviour<MessageScreens.MessageManager>.Instance != null)
        {
            SingletonMonoBehaviour<MessageScreens.MessageManager>.Instance.CreateMessage(m_MessageType);
        }
    }

    /// <summary>
    /// This is the point the purchase starts, use subclasses to over ride the behaviour
    /// </summary>
    virtual public void OnPurchasePressed()
    {
        // This also covers the time before the cost callback has answered, when the price is not
        // yet known.
        if(! m_IsValidPrice)
        {
            //show an alert and return
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()), SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Connectivity.ToString()), null, null);
        }
        else
        {
            // The base PurchaseProduct does nothing, so a subclass has to override it for a
            // purchase to happen.
            PurchaseProduct(); 
        }
    }

    /// <summary>
    /// Purchase the product
    /// </summary>
    virtual public void PurchaseProduct()
    {
    }

    /// <summary>
    /// Called when a purchase goes through
    /// </summary>
    /// <param name="item"></param>
    virtual protected void OnPurchaseComplete(FuzzNetClient.Store.Core.StoreItem item)
    {
        DebugLog("OnPurchaseComplete");
        // Hiding stops the timer and resets the store location once the purchase is done.
        HideMenu();
    }

    // -------------------------------------------------------------------------
    protected void DebugLog(string lMessage)
    {
    }
}
