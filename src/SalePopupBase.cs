using System;
using FuzzNetClient;
using FuzzNetClient.HugoTrollRace2.GameBulletins;
using UnityEngine;

/// <summary>
/// Base of the sale popups: shows a sale's time left and closes itself when the sale ends.
/// </summary>
public class SalePopupBase<T> : UISingletonScreen<T>
    where T : class
{
    [SerializeField]
    protected UILabel m_TimerLabel;

    protected SalesBulletin m_Sale;

    public void SetupFromBulletin(SalesBulletin lSale)
    {
        m_Sale = lSale;
        _RefreshTimer();
    }

    void Update()
    {
        if (IsScreenActive && m_Sale != null)
        {
            _RefreshTimer();
        }
    }

    void _RefreshTimer()
    {
        // Timestamps are epoch milliseconds.
        long lLeft = m_Sale.EndTimestamp - FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow);
        if (lLeft <= 0 && IsScreenActive)
        {
            HideMenu();
            return;
        }
        TimeSpan lTime = TimeSpan.FromMilliseconds(Math.Max(lLeft, 0));
        m_TimerLabel.text = string.Format("{0:00}:{1:00}:{2:00}", (int)lTime.TotalHours, lTime.Minutes, lTime.Seconds);
    }
}
