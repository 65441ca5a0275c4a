/*
 * Fills one leaderboard row from an entry: name, score and rank labels, row colours that mark the
 * current user, an optional medal tint, and a profile picture taken from the entry or loaded
 * asynchronously. Init also activates the row's object; OnDestroy releases the picture and stops
 * this component's coroutines.
 */
using UnityEngine;

using FuzzNetClient.Leaderboards.Standard;
using FuzzNetClient.Core;
using FuzzNetClient;
using FuzzNetClient.HugoTrollRace2;
using FuzzNetClient.HugoTrollRace2.LeaderboardOverride;

/// <summary>
/// Leaderboard tile.
/// </summary>
public class LeaderboardTile : MonoBehaviour 
{
	[Header("-Player Data_")]
	public UILabel 					m_PlayerPos;
	public UITexture 				m_ProfilePicture;
	public UILabel 					m_PlayerName;
	public UILabel 					m_ResultLabel;
	public UISprite					m_Award;

	[Header("-General Display-")]
	public UISprite					m_BackgroundSprite;

	private LeaderboardEntry 		m_Data;


	public virtual void Init(LeaderboardEntry lData,string rank, Color rowColour, Color rowFgColor, Color meRowColor, Color meRowFGColor, MonoBehaviour coroutineOwner = null)
	{
		m_Data = lData;

		// With no owner given, the tile runs its own image load.
		if(coroutineOwner == null)
		{
			coroutineOwner = this;
		}

		// The player's own entry with no display name shows the localised Me text instead.
		if(string.IsNullOrEmpty(m_Data.User.DisplayName) && m_Data.IsMe)
		{
			m_PlayerName.text = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Me.ToString());
		}
		else
		{
			m_PlayerName.text = m_Data.User.DisplayName;
		}
		m_PlayerName.color = m_Data.IsMe ? meRowFGColor : rowFgColor;

		m_ResultLabel.text = m_Data.Score.ToString();
		m_ResultLabel.color = m_Data.IsMe ? meRowFGColor : rowFgColor;

		if(m_PlayerPos != null)
		{
			m_PlayerPos.text = rank;
			m_PlayerPos.color = m_Data.IsMe ? meRowFGColor : rowFgColor;
		}
		m_BackgroundSprite.color = m_Data.IsMe ? meRowColor : rowColour;
		gameObject.SetActive(true);
		// Only decorated entries get a medal; an unknown medal type leaves the sprite visible with
		// its current colour.
		if(m_Data is DecoratedLeaderboardEntry && m_Award != null)
		{
			m_Award.gameObject.SetActive(true);
			switch(((DecoratedLeaderboardEntry)m_Data).MedalType)
			{
				case "Platinum":
					m_Award.color = new Color(0.9f, 0.9f, 0.9f);
					break;
				case "Gold":
					m_Award.color = new Color(1.0f, 0.843f, 0.0f);
					break;
				case "Silver":
					m_Award.color = new Color(0.65f, 0.65f, 0.65f);
					break;
				case "Bronze":
					m_Award.color = new Color(0.804f, 0.498f, 0.196f);
					break;
			}
		}
		else if(m_Award != null)
		{
			m_Award.gameObject.SetActive(false);
		}

		if(m_ProfilePicture != null)
		{
			if(m_Data.Image != null)
			{
				m_ProfilePicture.mainTexture = lData.Image;
			}
			else if(coroutineOwner.gameObject.activeInHierarchy)
			{
				// Unity won't start a coroutine on an inactive object, so the load is attempted
				// only while the owner is active in the hierarchy.
				coroutineOwner.StartCoroutine(FacebookLoginManager.LoadSocialNetworkProfilePictureAsync(m_Data.User.ImageUrl, m_ProfilePicture, null, "LeaderboardTile"));
			}
		}
	}

	public virtual void OnDestroy()
	{
		FacebookLoginManager.DeleteProfilePicture(m_ProfilePicture);
		// StopAllCoroutines stops only coroutines run by this component, not any started on a
		// different coroutineOwner.
		StopAllCoroutines();
	}
}
