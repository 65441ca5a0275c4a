using System.Collections.Generic;
using FuzzNetClient.HugoTrollRace2.GameBulletins;
using MiniJSON = FuzzNetClient.MiniJSON;

/// <summary>
/// Holds the push sale (a sale bulletin kept in the "ActivePushSale" setting) until the player has
/// seen it.
/// </summary>
public class PushSaleMgr : SingletonMonoBehaviour<PushSaleMgr>
{
    const string ACTIVE_SETTING = "ActivePushSale";

    public SalesBulletin activeSale { get; private set; }

    void Start()
    {
        string lSaleString;
        if (User.Instance.GetSetting(ACTIVE_SETTING, out lSaleString) && !string.IsNullOrEmpty(lSaleString))
        {
            SalesBulletin lSale = new SalesBulletin();
            lSale.Deserialise(MiniJSON.Json.Deserialize(lSaleString) as Dictionary<string, object>);
            activeSale = lSale;
            PushSalePopup.Instance.SetupFromBulletin(lSale);
        }
    }

    public void MarkAsSeen()
    {
        User.Instance.SetSetting("LastSeenPushSale", activeSale.Identifier);
        User.Instance.DeleteKey(ACTIVE_SETTING);
        activeSale = null;
    }
}
