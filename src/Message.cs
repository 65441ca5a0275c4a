/*
 * Singleton message box that shows a title, a body, an optional icon and either one confirm button
 * or a yes/no pair. Each Display call shows the screen, activates one button group and stores
 * callbacks. OnTickPressed or OnCrossPressed run those callbacks after hiding the screen, and the
 * back button is routed to the matching handler. The labels are looked up by name in Start, so
 * Start must run before any Display call.
 */
using System;
using UnityEngine;

public class Message : UISingletonScreen<Message> 
{
	[Header("-Button Groups-")]
	public GameObject m_SimpleGroup;
	public GameObject m_YesNoGroup;

	public UISprite m_MessageIcon;

	Action m_TickCallback, m_CancelCallback;
	private UILabel m_TitleLabel, m_MessageLabel;
	
	protected override string m_ScreenName
	{
		get
		{
			return "Message";
		}
	}

	public override void Start ()
	{
		base.Start();
		_GetLabels();
	}

	/// <summary>
	/// Set by each Display call: the simple box treats back as confirm, and the yes/no box treats
	/// it as no.
	/// </summary>
	Action m_BackButtonAction;
	protected override void BackButton ()
	{
		m_BackButtonAction();
	}

	public void DisplaySimpleMessage(string lTitle, string lMessage, Action lCallback = null, string lIcon = null)
	{
		ShowMenu();

		_DisableAllButtonSets();
		m_SimpleGroup.SetActive(true);
		
		m_TitleLabel.text = lTitle;
		m_MessageLabel.text = lMessage;
		
		m_TickCallback = lCallback;
		m_BackButtonAction = OnTickPressed;
		SetMessageIcon(lIcon);
	}
	
	public void DisplayYesNoMessage(string lTitle, string lMessage, Action lYesCallback, Action lNoCallback = null, string lIcon = null)
	{
		ShowMenu();

		_DisableAllButtonSets();
		m_YesNoGroup.SetActive(true);
		
		m_TitleLabel.text = lTitle;
		m_MessageLabel.text = lMessage;
		
		m_TickCallback = lYesCallback;
		m_CancelCallback = lNoCallback;
		m_BackButtonAction = OnCrossPressed;
		SetMessageIcon(lIcon);
	}

	public void DisplayConnectionRequired(Action lCallback = null, string lIcon = null)
	{
		DisplaySimpleMessage(SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.OfflineMsgTitle),SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.NeedConnection), lCallback, lIcon);
	}
	
	void SetMessageIcon(string lSpriteName)
	{
		// A null or empty sprite name hides the icon, giving a text-only message.
		if(!(lSpriteName == null || string.IsNullOrEmpty(lSpriteName)))
		{
			UI.Instance.SetSprite(m_MessageIcon, lSpriteName);
			m_MessageIcon.gameObject.SetActive(true);
		}
		else
		{
			m_MessageIcon.gameObject.SetActive(false);
		}
	}

	public void OnTickPressed()
	{
		// Hiding first lets a callback open another message on this same singleton without it
		// being hidden afterwards.
		HideMenu();

		if(m_TickCallback != null)
		{
			m_TickCallback();
		}
	}

	public void OnCrossPressed()
	{
		HideMenu();
		
		if(m_CancelCallback != null)
		{
			m_CancelCallback();
		}
	}

	#region Private Functions

	/// <summary>
	/// Fetches each label by its managed name from the UI, and only if it is not set yet.
	/// </summary>
	void _GetLabels()
	{
		if(m_TitleLabel == null)
		{
			m_TitleLabel = UI.Instance.GetLabel("ManagedLabel MessageTitle");
		}
		if(m_MessageLabel == null)
		{
			m_MessageLabel = UI.Instance.GetLabel("ManagedLabel MessageMessage");
		}
	}

	void _DisableAllButtonSets()
	{
		m_SimpleGroup.SetActive(false);
		m_YesNoGroup.SetActive(false);
	}

	#endregion

	#region Test Functions

	/// <summary>
	/// Inspector context-menu entries for previewing both layouts in the editor.
	/// </summary>
	[ContextMenu("Test Simple Message")]
	void TestSimpleMessage()
	{
		DisplaySimpleMessage("Test Message", "This is a big long test message. Check it all out", ()=>{
			Debug.Log("[Message] Test Result: You selected Yes");
		});
	}

	[ContextMenu("Test YesNo Message")]
	void TestYesNoMessage()
	{
		DisplayYesNoMessage("Test Message", "This is a big long test message. Check it all out", ()=>{
			Debug.Log("[Message] Test Result: You selected Yes");
		}, ()=>{
			Debug.Log("[Message] Test Result: You selected No");
		});
	}
	#endregion
}
