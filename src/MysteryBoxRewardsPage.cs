using System.Collections.Generic;
using MysteryBox;
using UnityEngine;

/// <summary>
/// Opens the player's pending mystery box prizes one at a time, granting each as it opens (a
/// prize's id is the setting it adds to, e.g. "Currency_Coins"). m_Popup marks a showing over the
/// results screen rather than in the end-of-run flow; it is cleared on hiding.
/// </summary>
public class MysteryBoxRewardsPage : UISingletonScreen<MysteryBoxRewardsPage>
{
    public bool m_Popup = false;

    [SerializeField]
    UILabel m_PrizeLabel = null;
    [SerializeField]
    UILabel m_RemainingLabel = null;

    Queue<PrizeInstance> m_PendingPrizes = new Queue<PrizeInstance>();

    protected override string m_ScreenName { get { return "MysteryBoxRewards"; } }

    public void AddPendingMysteryBoxPrize(PrizeInstance lPrize)
    {
        m_PendingPrizes.Enqueue(lPrize);
    }

    public override void ShowMenu()
    {
        base.ShowMenu();
        OpenNext();
    }

    /// <summary>
    /// Opens the next box, or closes the page when none are left.
    /// </summary>
    public void OpenNext()
    {
        if (m_PendingPrizes.Count == 0)
        {
            HideMenu();
            return;
        }
        PrizeInstance lPrize = m_PendingPrizes.Dequeue();
        if (lPrize == null)
        {
            OpenNext();
            return;
        }
        User.Instance.IncrementSettingCloud(lPrize.prize.localisedName, lPrize.quantity);
        m_PrizeLabel.text = lPrize.quantity + " " + LocalisationManager.Instance.GetLocalisation(lPrize.prize.localisedName);
        if (m_RemainingLabel != null)
        {
            m_RemainingLabel.text = m_PendingPrizes.Count.ToString();
        }
    }

    public override void HideMenu()
    {
        base.HideMenu();
        m_Popup = false;
    }
}
