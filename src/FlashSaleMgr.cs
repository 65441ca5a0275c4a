/*
 * Tracks one flash sale: OnBulletin stamps an incoming sales bulletin with the current time,
 * resolves its end and saves it under the "ActiveFlashSaleV2" setting, which Start reloads and
 * passes to the popup without checking expiry. HasActiveSale reports whether the sale is still
 * running, and a context-menu action feeds test JSON through the bulletin manager.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FuzzNetClient.HugoTrollRace2.GameBulletins;
using FuzzNetClient.Bulletin.Core;
using FuzzNetClient;
using MiniJSON = FuzzNetClient.MiniJSON;
using MessageScreens;

public class FlashSaleMgr : SingletonMonoBehaviour<FlashSaleMgr> {
    public SalesBulletin activeSale { get; private set; }

	[Multiline]
	[SerializeField] private string debugSalesBulletin;

	void Start()
    {
		string pSaleString;
		if (User.Instance.GetSetting("ActiveFlashSaleV2", out pSaleString)) {
			var activeSale = new SalesBulletin ();
			activeSale.Deserialise (MiniJSON.Json.Deserialize (pSaleString) as Dictionary<string, object>);
			this.activeSale = activeSale;

			FlashSalePopup.Instance.SetupFromBulletin (activeSale);
		}
    }

	public void OnBulletin(SalesBulletin sale) {
		// A bulletin with the current sale's identifier is ignored, so a resend does not restart
		// its clock.
		if(activeSale != null && activeSale.Identifier == sale.Identifier) {
			return;
		}

		sale.StartTimestamp = FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow);
		// A positive TimeWindow wins, so a window of 600 gives end = start + 600. Otherwise the
		// window is derived from the supplied end, and a past end is then dropped below.
		if(sale.TimeWindow > 0) {
			sale.EndTimestamp = sale.StartTimestamp + sale.TimeWindow;
		} else {
			sale.TimeWindow = (int)(sale.EndTimestamp - sale.StartTimestamp);
		}

		if( sale.EndTimestamp <= FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow)) {
			return;
		}

        this.activeSale = sale;
		User.Instance.SetSetting ("ActiveFlashSaleV2", sale.Serialise ());

		User.Instance.DeleteKey ("ActiveFlashSale");
		User.Instance.DeleteKey ("ActiveFlashSaleExpiry");
		User.Instance.DeleteKey ("FlashSaleStartTime");

		MessageManager.Instance.CreateMessage ("FlashSale", sale);
    }

	public bool HasActiveSale() {
		// A sale ending exactly now still counts as active here, while OnBulletin rejects it.
		return (this.activeSale != null) && !(this.activeSale.EndTimestamp < FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow));
	}

    [ContextMenu("Execute Debug Bulletin")]
    public void ExecuteDebugBulletin()
	{
		TriggerDebugBulletin(this.debugSalesBulletin, 3f);
    }

	private void TriggerDebugBulletin( string pJSON, float pExpiryMinutes ) {
		var saleBulletin = (SalesBulletin)(FuzzNetClientTools.ConvertObject ((Dictionary<string, object>)MiniJSON.Json.Deserialize (pJSON)));
		saleBulletin.Identifier = "Test Bulletin:" + UnityEngine.Random.Range (0, int.MaxValue);
		saleBulletin.StartTimestamp = 0;
		// Three minutes adds 180000 to the current epoch value, and the same amount is stored as
		// the window.
		saleBulletin.EndTimestamp = FuzzNetTime.DateTimeToEpoch (DateTime.UtcNow) + (long)(pExpiryMinutes * 60f * 1000);
		saleBulletin.TimeWindow = (int)(pExpiryMinutes * 60f * 1000);

		print ("[FlashSalePopup] Triggering debug sale");
		BulletinManager.Instance.HandleBulletins( new Bulletin[]{ saleBulletin } );
	}
}
