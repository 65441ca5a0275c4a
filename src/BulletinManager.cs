using UnityEngine;
using FuzzNetClient;
using FuzzNetClient.Bulletin.Core;
using FuzzNetClient.HugoTrollRace2.GameBulletins;
using MessageScreens;

/// <summary>
/// Fetches the server's bulletins and passes each on: sales to FlashSaleMgr, a newer client version to
/// the "UpdateAvailable" message.
/// </summary>
public class BulletinManager : SingletonMonoBehaviour<BulletinManager>
{
    /// <summary>
    /// The version of this build, compared with UpdateAvailableBulletin.ClientVersion.
    /// </summary>
    [SerializeField]
    int m_ClientVersion = 1;

    /// <summary>
    /// A failed request is sent again up to lRetries more times.
    /// </summary>
    public void RequestBulletins(int lRetries)
    {
        GetBulletins lRequest = new GetBulletins();
        ConnectivityMonitor.Primary.FuzzNetter.Send(lRequest);
        lRequest.fuzznetRequestCompleteCallback = (lReq) =>
        {
            if (lReq.fuzznetError != null)
            {
                MoonBug.LogWarning("[BulletinManager] Could not get bulletins: " + lReq.fuzznetError.message);
                if (lRetries > 0)
                {
                    RequestBulletins(lRetries - 1);
                }
                return;
            }
            HandleBulletins((lReq.fuzznetResponse as GetBulletinsResponse).Bulletins);
        };
    }

    public void HandleBulletins(Bulletin[] lBulletins)
    {
        for (int i = 0; i < lBulletins.Length; i++)
        {
            SalesBulletin lSale = lBulletins[i] as SalesBulletin;
            if (lSale != null)
            {
                FlashSaleMgr.Instance.OnBulletin(lSale);
            }

            UpdateAvailableBulletin lUpdate = lBulletins[i] as UpdateAvailableBulletin;
            if (lUpdate != null && lUpdate.ClientVersion > m_ClientVersion)
            {
                MessageManager.Instance.CreateMessage("UpdateAvailable");
            }
        }
    }
}
