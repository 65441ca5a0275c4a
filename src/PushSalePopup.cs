/*
 * Push-sale screen built on SalePopupBase: hiding it marks the active sale as seen, and
 * TryHideMenu asks the player to confirm before hiding.
 */
using UnityEngine;
using Generics;


public class PushSalePopup : SalePopupBase<PushSalePopup>
{
    // ---------------------------------------------------------
    protected override string m_ScreenName { get { return "PushSale"; } }

    // ---------------------------------------------------------

    public override void HideMenu()
    {
        base.HideMenu();
        // The sale is marked as seen only when the sale manager has an active sale, and only after
        // the base hide has run.
        if(SingletonMonoBehaviour<PushSaleMgr>.Instance.activeSale != null)
        {
            SingletonMonoBehaviour<PushSaleMgr>.Instance.MarkAsSeen();
        }
    }

    // ---------------------------------------------------------

    public void TryHideMenu()
    {
        // Yes runs HideMenu, which also marks the sale as seen; No does nothing and leaves the
        // popup open.
        UISingletonScreen<Message>.Instance.DisplayYesNoMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.PushSale_Confirm_Title.ToString()),
                                                                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.PushSale_Confirm_Message.ToString()),
                                                                () => { HideMenu(); }, () => { }, null);
    }
}
