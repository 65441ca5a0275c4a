using System;
using FuzzNetClient;
using FuzzNetClient.CloudDocument.Core;
using UnityEngine;

/// <summary>
/// Lets the player keep either the local or the cloud save. Call Initialise before ShowMenu, which
/// fills both grids from the stored documents.
/// </summary>
public class CloudConflictScreen : UISingletonScreen<CloudConflictScreen>
{
	#region Variables

	protected override string m_ScreenName { get { return "CloudConflict"; } }

	public GameObject m_DataPanel;

	public UIGrid m_LocalGrid;

	public UIGrid m_CloundGrid;

	private Action<CloudDocument> m_AcceptState;
	private CloudDocument m_LocalCloudDocument;
	private CloudDocument m_RemoteCloudDocument;

	#endregion

	#region Functions

	/// <summary>
	/// When the screen is Shown.
	/// </summary>
	public override void ShowMenu()
	{
		Populate(m_LocalGrid.transform.parent, m_LocalGrid, m_LocalCloudDocument);
		Populate(m_CloundGrid.transform.parent, m_CloundGrid, m_RemoteCloudDocument);

		base.ShowMenu();
	}

	/// <summary>
	/// When the screen is Hidden.
	/// </summary>
	public override void HideMenu()
	{
		// Clears the documents and callback. A later show without Initialise logs the null-data
		// error.
		m_LocalCloudDocument = null;
		m_RemoteCloudDocument = null;
		m_AcceptState = null;
		Generic.DestroyChildren(m_LocalGrid.transform);
		Generic.DestroyChildren(m_CloundGrid.transform);

		base.HideMenu();
	}

	/// <summary>
	/// Sets the cloud documents to compare and the state to set once a choice has been made.
	/// </summary>
	/// <param name="local">The local document.</param>
	/// <param name="remote">The remote document.</param>
	/// <param name="acceptState">An action that is called based on user choice.</param>
	public void Initialise(CloudDocument local, CloudDocument remote, Action<CloudDocument> acceptState)
	{
		m_LocalCloudDocument = local;
		m_RemoteCloudDocument = remote;
		m_AcceptState = acceptState;
	}

	/// <summary>
	/// Chooses the local cloud document.
	/// </summary>
	public void UseLocal_Callback()
	{
		// A null document skips the callback but still closes the screen.
		if (m_LocalCloudDocument != null)
		{
			// m_AcceptState must have been set by Initialise, or this call throws.
			m_AcceptState(m_LocalCloudDocument);
		}

		HideMenu();
	}

	/// <summary>
	/// Chooses the remote cloud document.
	/// </summary>
	public void UseCloud_Callback()
	{
		if (m_RemoteCloudDocument != null)
		{
			m_AcceptState(m_RemoteCloudDocument);
		}

		HideMenu();
	}

	/// <summary>
	/// Populates the grid with the cloud documents data.
	/// </summary>
	/// <param name="lRoot">The local root.</param>
	/// <param name="lGrid">The local grid.</param>
	/// <param name="lDoc">The document.</param>
	private void Populate(Transform lRoot, UIGrid lGrid, CloudDocument lDoc)
	{
		// lRoot is the grid's parent and holds the time label.
		if (lRoot != null
			&& lGrid != null
			&& lDoc != null)
		{
			var dateTime = FuzzNetTime.EpochToDateTime(lDoc.Timestamp, true);
			// Both panels look up the same child path, so the cloud panel needs a
			// "LocalDateTimePanel/Time Label" too.
			lRoot.FindChild("LocalDateTimePanel/Time Label").GetComponent<UILabel>().text = dateTime.ToShortTimeString() + " - " + dateTime.ToShortDateString();

			// Each key is optional, and a missing one adds no row. The numeric values must be
			// stored as ints for these casts to succeed.
			if (lDoc.Content.ContainsKey("Currency_Coins"))
			{
				DisplayItem(lGrid.transform, "Icon_Graphic_Coin", ((int)lDoc.Content["Currency_Coins"]).ToString());
			}

			if (lDoc.Content.ContainsKey("Currency_Gems"))
			{
				DisplayItem(lGrid.transform, "Icon_Graphic_Gem", ((int)lDoc.Content["Currency_Gems"]).ToString());
			}

			if (lDoc.Content.ContainsKey("BestScore"))
			{
				DisplayItem(lGrid.transform, "Icon_Graphic_Score", ((int)lDoc.Content["BestScore"]).ToString());
			}

			if (lDoc.Content.ContainsKey("OwnedItems"))
			{
				// Shows the number of comma-separated entries. An empty string still counts as 1.
				DisplayItem(lGrid.transform, "Icon_Shop", ((string)lDoc.Content["OwnedItems"]).Split(',').Length.ToString());
			}

			lGrid.repositionNow = true;
		}
		else
		{
			Debug.LogError("CloudConflictScreen - Populate Has NULL Data");
		}
	}

	/// <summary>
	/// Displays an item in the grid.
	/// </summary>
	/// <param name="lGrid">The grid containing the data.</param>
	/// <param name="lSpriteName">Name of the sprite.</param>
	/// <param name="lAmount">The amount.</param>
	private void DisplayItem(Transform lGrid, string lSpriteName, string lAmount)
	{
		// Each row is a copy of m_DataPanel and needs "Sprite" and "Amount" children.
		var popup = Instantiate(m_DataPanel);
		Generic.ObjectAttach(popup.transform, lGrid);
		UI.Instance.SetSprite(popup.transform.FindChild("Sprite").GetComponent<UISprite>(), lSpriteName);
		popup.transform.FindChild("Amount").GetComponent<UILabel>().text = lAmount;
	}

	/// <summary>
	/// When back button is pressed.
	/// </summary>
	protected override void BackButton()
	{
		// Back is ignored, so the player has to pick a save.
		MoonBug.Log("Ignored back button in " + ScreenName, false);
	}

	#endregion

}
