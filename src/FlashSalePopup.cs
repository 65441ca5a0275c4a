/*
 * A flash sale popup run by the message manager. It is ready to show only while FlashSaleMgr
 * reports an active sale, and the test hook hands that active sale over as the message data.
 */
using FuzzNetClient.HugoTrollRace2.GameBulletins;

/// <summary>
/// The flash sale, shown as the "FlashSale" message with the sale bulletin as its data.
/// </summary>
public class FlashSalePopup : SalePopupBase<FlashSalePopup>, MessageScreens.IMessage
{
    protected override string m_ScreenName { get { return "FlashSale"; } }

    #region IMessage implementation

    public void MessageSetup(MessageScreens.MessageManager.MessageData pMsg)
    {
        // Data of any other type casts to null, and the popup is then left as it was.
        SalesBulletin lSale = pMsg.messageData as SalesBulletin;
        if (lSale != null)
        {
            SetupFromBulletin(lSale);
        }
    }

    public void OnTestMessage(out object pMessageData)
    {
        pMessageData = FlashSaleMgr.Instance.activeSale;
    }

    public bool ReadyToDisplayMessage()
    {
        return FlashSaleMgr.Instance.HasActiveSale();
    }

    public void OnMessageManagerWillShow() { }

    bool MessageScreens.IMessage.IsScreenActive { get { return IsScreenActive; } }

    #endregion
}
