/*
 * Picks an unowned store item the player can afford, or a promoted item from a fixed id list, and
 * posts it to the message manager. It then shows that item as a popup with a 3D model that grows
 * in and a buy button. CreateMessage fills m_Item through SelectPromoItem or
 * CheckForAffordableItem, and MessageSetup can also set it from message data. ShowMenu then fills
 * the labels through RefreshDisplay and spawns either a trolley or a character model. Buying goes
 * through the user or the store, then PurchaseSuccess saves the new outfit or trolley to cloud
 * settings and closes the screen.
 */
using UnityEngine;
using System.Collections.Generic;
using FuzzNetClient.Store.Core;
using FuzzNetClient.HugoTrollRace2.StoreItems;
using FuzzNetClient.Enums;
using FuzzNetClient.Achievements;
using FuzzNetClient;
using MessageScreens;

public class CanAffordPopup : UIScreen, IMessage
{
	#region Member Variables

	[Header("-= Character =-")]
	[SerializeField] Vector2 m_CharacterPosition = Vector2.zero;
	/// <summary>
	/// Height and Scale become the y and z of the spawned character's local position in ShowMenu,
	/// not its size; the size comes from m_ComeInCurve.
	/// </summary>
	[SerializeField] float m_CharacterHeight = -0.8f;
	[SerializeField] float m_CharacterScale = 2.8f;
	/// <summary>
	/// Yaw in degrees around the model's local y axis.
	/// </summary>
	[SerializeField] float m_CharacterRotation = 150.0f;

	[Header("-= Trolley =-")]
	[SerializeField] Vector2 m_TrolleyPosition = Vector2.zero;
	/// <summary>
	/// As with the character fields, Height and Scale set the y and z of the trolley's local
	/// position.
	/// </summary>
	[SerializeField] float m_TrolleyHeight = -0.8f;
	[SerializeField] float m_TrolleyScale = 2.8f;
	[SerializeField] float m_TrolleyRotation = 150.0f;

	[SerializeField] private string m_MessageName;
	[SerializeField] private string m_PopupScreenName;

	[Header("-= Item Selection Mode =-")]
	[SerializeField] private eSelectionMode m_Mode;
	/// <summary>
	/// Currencies in the order their candidate lists are tried; a currency missing here is never
	/// offered, and an empty array yields no item.
	/// </summary>
	[SerializeField] private CostPriorityType[] m_CurrencyPriority;
	/// <summary>
	/// Promoted item ids; SelectPromoItem removes owned or hidden entries at runtime, so the list
	/// shrinks over the session.
	/// </summary>
	[SerializeField] private List<int> m_ItemIdList;

	#region Screen Display
	[Header("-= Textures =-")]
	[SerializeField] private UITexture m_IconTexture;

	[Header("-= Audio =-")]
	[SerializeField] private UIPlaySound m_BuySound;
	[SerializeField] private AudioClip m_CoinPurchase;
	[SerializeField] private AudioClip m_GemPurchase;
	[SerializeField] private AudioClip m_TokenPurchase;
	[Header("-= Other =-")]
	[SerializeField] private PriceRewardLabel m_PriceLabel;
	[SerializeField] private UILabel m_DescriptionLabel;
	[SerializeField] private UILabel m_ItemNameLabel;
	[SerializeField] private UILabel m_BuyLabel;

	#endregion

	#region Character Display
	[Header("-= lItem =-")]
	[SerializeField] AnimationCurve m_ComeInCurve;
	StoreItem m_Item;
	CharacterHandlerHugo m_UICharacter;
	Trolley m_UITrolley;
	/// <summary>
	/// Elapsed scale-in time, reset in ShowMenu and shared by the character and trolley branches of
	/// Update.
	/// </summary>
	float m_Time;
	/// <summary>
	/// Scale-in length in seconds; m_ComeInCurve is evaluated at the elapsed time to give the
	/// model's uniform scale, so its value near this time sets the final size.
	/// </summary>
	[SerializeField] float m_ComeInTime = 1.0f;
	#endregion

	/// <summary>
	/// Candidate lists filled by PopulatePotentialItems, one per currency of an item's first cost.
	/// </summary>
	private List<StoreItem> m_CoinItems = new List<StoreItem>();
	private List<StoreItem> m_GemItems = new List<StoreItem>();
	private List<StoreItem> m_TokenItems = new List<StoreItem>();

	public enum eSelectionMode
	{
		Random,
		Priciest,
		Cheapest,
		List
	}

	public enum CostPriorityType
	{
		Coins,
		Gems,
		Tokens
	}

	#endregion

	#region Properties

	public StoreItem CurrentItem
	{
		get { return m_Item; }
	}

	#endregion

	#region Screen Functions

	protected override string m_ScreenName
	{
		get { return m_PopupScreenName; }
	}

	public override void ShowMenu()
	{
		base.ShowMenu();
		// RefreshDisplay returns early on a null item, but the lines below read m_Item.Name, so an
		// item must already be set.
		RefreshDisplay();

		//Because it is possible for an item to be a trolley now we need to display properly.
		if(m_Item.Name.EndsWith("_cart"))
		{
			// A bare GameObject gets a Trolley component that loads the model by item name and is
			// switched into its UI state.
			GameObject trolley = new GameObject();
			m_UITrolley = trolley.AddComponent<Trolley>();
			m_UITrolley._ChangeTrolley(m_Item.Name);
			m_UITrolley.UIState(true);
			m_UITrolley.enabled = true;

			Generic.ForceLayer(m_UITrolley.gameObject, 19);
			Generic.ObjectAttach(m_UITrolley.transform, SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCamera.transform);

			SingletonMonoBehaviour<CharacterManager>.Instance.SetupDisplayWindow(m_TrolleyPosition, m_UITrolley.transform);

			//Set to a position where it can be seen and is at the correct scale
			m_UITrolley.transform.localPosition = new Vector3(0, m_TrolleyHeight, m_TrolleyScale);
			m_UITrolley.transform.localRotation = Quaternion.Euler(0, m_TrolleyRotation, 0);
			// Starts at one hundredth size so Update can grow it along m_ComeInCurve.
			m_UITrolley.transform.localScale = Vector3.one * 0.01f;
		}
		else
		{
			m_UICharacter = SingletonMonoBehaviour<CharacterManager>.Instance.InitUICharacter(m_Item.Name);

			Generic.ForceLayer(m_UICharacter.gameObject, 19);
			Generic.ObjectAttach(m_UICharacter.transform, SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCamera.transform);
			
			SingletonMonoBehaviour<CharacterManager>.Instance.SetupDisplayWindow(m_CharacterPosition, m_UICharacter.transform);
			
			//Set to a position where it can be seen and is at the correct scale
			m_UICharacter.transform.localPosition = new Vector3(0, m_CharacterHeight, m_CharacterScale);
			m_UICharacter.transform.localRotation = Quaternion.Euler(0, m_CharacterRotation, 0);
			m_UICharacter.transform.localScale = Vector3.one * 0.01f;
			//Play the idle animation
			m_UICharacter.m_AnimationManager.PlayAnimation("FrontEnd_Idle", false);
		}
		// Restarts the scale-in so Update animates the new model from zero.
		m_Time = 0.0f;
	}

	/// <summary>
	/// Refreshes the display.
	/// </summary>
	public void RefreshDisplay()
	{
		if(m_Item == null)
		{
			return;
		}

		// Chooses the buy click sound from the currency of the item's first cost.
		SetButtonSound();
		m_PriceLabel.SetFromItem(m_Item);
		if(m_IconTexture != null)
		{
			string texturePath = m_Item.GetThumbnailPath();
			// The thumbnail is loaded from a Resources path supplied by the item.
			Texture2D icon = (Texture2D)Resources.Load(texturePath, typeof(Texture2D));
			m_IconTexture.mainTexture = icon;
		}

		string itemInfoString = string.Empty;
		itemInfoString = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.OutfitGeneric);
		string currencyString = GetCurrencyString(m_Item);

		if(m_DescriptionLabel != null)
		{
			// Fills the localised body template: {0} is the currency name, {1} the localised item
			// name, {2} the generic outfit text.
			m_DescriptionLabel.text = string.Format(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.YouCanNowAfford_Item_Body), GetCurrencyString(m_Item), LocalisationManager.Instance.GetLocalisation(m_Item.Name),itemInfoString);
		}

		if(m_ItemNameLabel != null)
		{
			m_ItemNameLabel.text = LocalisationManager.Instance.GetLocalisation(m_Item.Name);
		}
		// Token items read Unlock and all others read Buy.
		m_BuyLabel.text = GetBuyString(m_Item);
	}

	public override void HideMenu()
	{
		// Stops the display window before destroying the models, then plays the front-end
		// cutscene; base.HideMenu runs last.
		SingletonMonoBehaviour<CharacterManager>.Instance.StopDisplayWindow();

		if(m_UICharacter != null)
		{
			UnityEngine.Object.Destroy(m_UICharacter.gameObject);
		}

		if(m_UITrolley != null)
		{
			Destroy(m_UITrolley.gameObject);
		}

		#region Prepare for game.
		SingletonMonoBehaviour<CutsceneManager>.Instance.PlayCutscene("Frontend", false, false);
		#endregion

		base.HideMenu();
	}

	public void Update()
	{
		// Grows only while the screen is active; once m_Time reaches m_ComeInTime the scale stays
		// at the last evaluated value.
		if(IsScreenActive)
		{
			//Character scale up
			if(m_UICharacter != null && m_Time < m_ComeInTime)
			{
				m_Time += Time.deltaTime;
				m_UICharacter.transform.localScale = Vector3.one * m_ComeInCurve.Evaluate(m_Time);
			}
			if(m_UITrolley != null && m_Time < m_ComeInTime)
			{
				m_Time += Time.deltaTime;
				m_UITrolley.transform.localScale = Vector3.one * m_ComeInCurve.Evaluate(m_Time);
			}
		}
	}

	#endregion

	#region Public Functions


	public void CreateMessage()
	{
		if(MessageManager.Instance != null)
		{
			// List mode draws from the promo ids; the other modes search the Outfit store for
			// affordable items.
			if(m_Mode == eSelectionMode.List)
			{
				SelectPromoItem();
			}
			else
			{
				CheckForAffordableItem();
			}

			//if one is selected then we can display a message to the screen
			if(m_Item != null)
			{
				// Nothing is posted when no item qualified.
				MessageManager.Instance.CreateMessage(m_MessageName, m_Item);
			}
		}
	}
	#region Purchase Buttons
	public void BuyButtonPressed()
	{
		//if this item is a token package then we need to buy a special way!
		if(m_Item.Costs[0] is TokenPackage)
		{
			// Token items are unlocked through the user and treated as bought at once; coin and
			// gem items go to the store, which receives PurchaseSuccess as its callback.
			SingletonMonoBehaviour<User>.Instance.Purchase(m_Item.ItemId);
			PurchaseSuccess(m_Item);
		}
		//Otherwise normal way of purchasing items
		else
		{
			SingletonMonoBehaviour<StoreManager>.Instance.Purchase(m_Item, PurchaseSuccess);
		}
	}

	void PurchaseSuccess(StoreItem lItem)
	{
		eAvatar charEnum = (eAvatar)CharacterManager.Instance.CharacterIndex;
		// Items from the Trolley store front save only the trolley choice; anything else saves the
		// shown character's index and the outfit name, which needs m_UICharacter, as set when
		// ShowMenu took the character branch.
		if(StoreManager.Instance.FindStoreFront(lItem.ItemId).Name == "Trolley")
		{
			User.Instance.SetSettingCloud("Outfit_Trolley", lItem.Name);
		}
		else
		{
			User.Instance.SetSettingCloud("Outfit_Character", m_UICharacter.CharacterIndex);
			User.Instance.SetSettingCloud("Outfit_Outfit", lItem.Name);
		}
		CharacterManager.Instance.ResetCharacter();

		// Dirty hack to ensure we have the ability to unlock cosmetics
		// without showing hugo in the store changing outfit.
		CharacterManager.Instance.InitOppositeCharacter();

		// Closes the popup only if it is still open.
		if(IsScreenActive) HideMenu();
	}
	#endregion

	#region Determine and Prepare Item

	/// <summary>
	/// Rebuilds the candidate lists from scratch and clears m_Item so a failed search leaves no
	/// stale item. Example: with priority [Gems, Coins], no affordable gem item and two coin items,
	/// the gem list is skipped and m_Mode picks between the two coin items.
	/// </summary>
	public void CheckForAffordableItem()
	{
		//clear all the potential lists just in case.
		m_CoinItems.Clear();
		m_GemItems.Clear();
		m_TokenItems.Clear();
		eAvatar charEnum = (eAvatar)CharacterManager.Instance.CharacterIndex;

		m_Item = null;

		// Only the Outfit store front is searched.
		PopulatePotentialItems("Outfit");

		List<StoreItem> items = null;
		for(int i = 0; i < m_CurrencyPriority.Length; ++i)
		{
			items = GetItemList(i);

			if(items != null && items.Count > 0)
			{
				m_Item = SelectItem(items, m_Mode);
				break;
			}
		}
	}

	/// <summary>
	/// Keeps items that are not owned, are affordable and cost more than zero; the last test drops
	/// free items and any whose first cost is not coins, gems or tokens.
	/// </summary>
	void PopulatePotentialItems(string lStoreName)
	{
		StoreFront store = SingletonMonoBehaviour<StoreManager>.Instance.FindStoreFront(lStoreName);

		if(store != null)
		{
			for(int i = 0; i < store.Items.Length; ++i)
			{
				if(!SingletonMonoBehaviour<User>.Instance.CheckPurchase(store.Items[i].ItemId))
				{
					List<eAvatar> avatarsFound = new List<eAvatar>(store.Items[i].GetCharacters());
					
					if(CanAfford(store.Items[i]) && GetCurrencyInt(store.Items[i]) > 0)
					{
						StorePotentialItem(store.Items[i]);
					}
				}
			}
		}
	}

	/// <summary>
	/// Maps a position in m_CurrencyPriority to its candidate list, or null for an out-of-range
	/// index.
	/// </summary>
	List<StoreItem> GetItemList(int lPriority)
	{
		if(lPriority >= 0 && lPriority < m_CurrencyPriority.Length)
		{
			switch(m_CurrencyPriority[lPriority])
			{
				case CostPriorityType.Coins:
					return m_CoinItems;
				case CostPriorityType.Gems:
					return m_GemItems;
				case CostPriorityType.Tokens:
					return m_TokenItems;
			}
		}
		return null;
	}

	/// <summary>
	/// Files an item by the type of its first cost only; Contains keeps each list free of
	/// duplicates.
	/// </summary>
	void StorePotentialItem(StoreItem lItem)
	{
		if(lItem.Costs[0] is CoinPackage && !m_CoinItems.Contains(lItem))
		{
			m_CoinItems.Add(lItem);
		}
		else if(lItem.Costs[0] is GemPackage && !m_GemItems.Contains(lItem))
		{
			m_GemItems.Add(lItem);
		}
		else if(lItem.Costs[0] is TokenPackage && !m_TokenItems.Contains(lItem))
		{
			m_TokenItems.Add(lItem);
		}
	}

	/// <summary>
	/// Returns null for an empty list or for List mode, which has no case here.
	/// </summary>
	StoreItem SelectItem(List<StoreItem> lFromList, eSelectionMode lMode)
	{
		StoreItem itemReturned = null;
		if(lFromList.Count > 0)
		{
			switch(lMode)
			{
				case eSelectionMode.Random:
					// The int overload of Random.Range excludes the upper bound, so every index
					// can be drawn and Count cannot.
					itemReturned = lFromList[UnityEngine.Random.Range(0, lFromList.Count)];
					break;
				case eSelectionMode.Priciest:
					itemReturned = lFromList[0];
					int currencyStored = GetCurrencyInt(itemReturned);
					int currencyAtI;
					for(int i = 1; i < lFromList.Count; ++i)
					{
						currencyAtI = GetCurrencyInt(lFromList[i]);
						// Strict greater-than keeps the earliest of tied prices: costs 100, 250,
						// 250 choose the item at index 1.
						if(currencyAtI > currencyStored)
						{
							currencyStored = currencyAtI;
							itemReturned = lFromList[i];
						}
					}
					break;
				case eSelectionMode.Cheapest:
					itemReturned = lFromList[0];
					currencyStored = GetCurrencyInt(itemReturned);
					currencyAtI = 0;
					for(int i = 1; i < lFromList.Count; ++i)
					{
						currencyAtI = GetCurrencyInt(lFromList[i]);
						// Likewise, strict less-than keeps the first of equal lowest prices.
						if(currencyAtI < currencyStored)
						{
							currencyStored = currencyAtI;
							itemReturned = lFromList[i];
						}
					}
					break;
			}
		}

		return itemReturned;
	}

	/// <summary>
	/// Draws a random id; if it is owned or its item is hidden, the id is deleted and another is
	/// drawn, ending with a usable item or with an empty list and m_Item null.
	/// </summary>
	void SelectPromoItem()
	{
		m_Item = null;
		if(m_ItemIdList != null && m_ItemIdList.Count > 0)
		{
			//take a random number from the Promos list.
			int promoIdIndex = Random.Range(0, m_ItemIdList.Count);
			int itemId = m_ItemIdList[promoIdIndex];

			//Because these values are manually added in a list we have to check if they exist within the system or if the players already own them
			bool deadResource = false;
			if(!SingletonMonoBehaviour<User>.Instance.CheckPurchase(itemId))
			{
				//Find the store item that we will be using
				m_Item = SingletonMonoBehaviour<StoreManager>.Instance.FindItemID(itemId);

				//Check the characters are unlocked
				if(CharacterManager.CheckHidden(m_Item))
				{
					// An item tied to a hidden character counts as unusable even when unowned.
					deadResource = true;
				}
			}
			else
			{
				deadResource = true;
			}

			//Remove the value from the list to make room for the next one.
			if(deadResource)
			{
				m_ItemIdList.RemoveAt(promoIdIndex);
				// Each call removes one entry, so the recursion is at most as deep as the list is
				// long.
				SelectPromoItem();
			}
		}
	}
	#endregion

	#region Helper Functions for Determining the correct Selection

	void SetButtonSound()
	{
		if(m_Item != null)
		{
			// Any cost that is not coins or gems falls through to the token sound.
			if(m_Item.Costs[0] is CoinPackage)
			{
				m_BuySound.audioClip = m_CoinPurchase;
			}
			else if(m_Item.Costs[0] is GemPackage)
			{
				m_BuySound.audioClip = m_GemPurchase;
			}
			else
			{
				m_BuySound.audioClip = m_TokenPurchase;
			}
		}
	}

	/// <summary>
	/// False when the item has no costs or its first cost is of another type. Example: 500 stored
	/// coins against a 300-coin cost returns true, and an equal balance also counts.
	/// </summary>
	bool CanAfford(StoreItem lItem)
	{
		if(lItem.Costs != null && lItem.Costs.Length > 0)
		{
			if(lItem.Costs[0] is CoinPackage)
			{
				int coins = 0;
				// Coin and gem balances come from user settings, while tokens are counted per
				// character.
				SingletonMonoBehaviour<User>.Instance.GetSetting("Currency_Coins", out coins);
				return coins >= ((CoinPackage)lItem.Costs[0]).Coins;
			}
			else if(lItem.Costs[0] is GemPackage)
			{
				int gems = 0;
				SingletonMonoBehaviour<User>.Instance.GetSetting("Currency_Gems", out gems);
				return gems >= ((GemPackage)lItem.Costs[0]).Gems;
			}
			else if(lItem.Costs[0] is TokenPackage)
			{
				// Token balances belong to a character: the first one the item lists.
				eAvatar characterFromPackage = lItem.GetCharacters()[0];
				int tokens = CharacterManager.Instance.GetCharacterTokens(characterFromPackage.ToString());
				return tokens >= ((TokenPackage)lItem.Costs[0]).Tokens;
			}
		}

		return false;
	}

	string GetCurrencyString(StoreItem lItem)
	{
		if(lItem.Costs[0] is CoinPackage)
		{
			return LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Coins);
		}
		else if(lItem.Costs[0] is GemPackage)
		{
			return LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Gems);
		}
		else if(lItem.Costs[0] is TokenPackage)
		{
			return LocalisationManager.Instance.GetLocalisation(LocalisationEnum.MysteryBox_Tokens);
		}

		// Fallback text for a cost type other than the three handled.
		return "ERROR";
	}

	string GetBuyString(StoreItem lItem)
	{
		if(lItem.Costs[0] is TokenPackage)
		{
			return LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Unlock);
		}
		return LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Buy);
	}

	/// <summary>
	/// Price in the item's own currency, used for sorting and for rejecting zero-priced items;
	/// unknown cost types count as 0.
	/// </summary>
	int GetCurrencyInt(StoreItem lItem)
	{
		if(lItem.Costs[0] is CoinPackage)
		{
			return ((CoinPackage)lItem.Costs[0]).Coins;
		}
		else if(lItem.Costs[0] is GemPackage)
		{
			return ((GemPackage)lItem.Costs[0]).Gems;
		}
		else if(lItem.Costs[0] is TokenPackage)
		{
			return ((TokenPackage)lItem.Costs[0]).Tokens;
		}
		
		return 0;
	}
	#endregion
	#endregion

	#region IEvent Functions
	/// <summary>
	/// Replaces m_Item only when data is present; data that is not a StoreItem sets it to null
	/// through the as cast.
	/// </summary>
	public void MessageSetup(MessageManager.MessageData pMsg)
	{
		//set the pMsg.messageData to m_Item;
		if(pMsg.messageData != null)
		{
			m_Item = pMsg.messageData as StoreItem;
		}
	}

	public bool ReadyToDisplayMessage()
	{
		// The message is held back until an item is set.
		return m_Item != null;
	}

	public void OnMessageManagerWillShow(){}

	public void OnTestMessage(out object pMessageData)
	{
		// Supplies a fixed outfit item so the popup can be shown without a real affordability
		// search.
		pMessageData = StoreManager.Instance.FindItemName("Outfit", "hugocharacter_adventurer_outfit");
	}

	#endregion

	#region MESSAGE INTERFACE
	/// <summary>
	/// Explicit interface member that forwards to the screen's own IsScreenActive.
	/// </summary>
	bool IMessage.IsScreenActive
	{
		get
		{
			return IsScreenActive;
		}
	}
	#endregion
}
