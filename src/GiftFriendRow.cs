using FuzzNetClient.Leaderboards.Standard;
using Funfair;
using UnityEngine;

/// <summary>
/// One friend row showing name and profile picture.
/// </summary>
public class GiftFriendRow : MonoBehaviour 
{
	public UITexture m_ProfilePicture;
	public UILabel m_PlayerName;
	public UIButton button;
	private Texture2D m_LoadedProfilePic;
	private static Texture2D m_StaticTempTexture;
	private LeaderboardEntry m_Data;
	
	internal void Init(LeaderboardEntry leaderboardEntry, string name, Color rowColour, Color rowFgColor, MonoBehaviour giftBoxPage)
	{
		// Loading the picture needs an active host for the coroutine, so fall back to this row
		// when no page is given.
		if(giftBoxPage == null) // This is alot of faff for a ui cleanup!
		{
			giftBoxPage = this;
		}

		m_Data = leaderboardEntry;
		
		// If the name is empty, try and revert to the native name!    		
		if(string.IsNullOrEmpty(m_Data.User.DisplayName) && m_Data.IsMe)
		{
			m_PlayerName.text = LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Me.ToString());
		}
		else // othewise just use the fb display name
		{
			m_PlayerName.text = m_Data.User.DisplayName;
		}
		
		m_PlayerName.color = rowFgColor;
		
		gameObject.SetActive(true);
		if(m_Data.Image != null)
		{
			m_ProfilePicture.mainTexture = leaderboardEntry.Image;
		}
		else if((giftBoxPage).gameObject.activeInHierarchy)
		{
			giftBoxPage.StartCoroutine(FacebookLoginManager.LoadSocialNetworkProfilePictureAsync(m_Data.User.ImageUrl, m_ProfilePicture,null,"GiftFriendRow"));
		}
	}

	public void OnDestroy()
	{
		// Tell Facebook login manager to clean up profile images!
		FacebookLoginManager.DeleteProfilePicture(m_ProfilePicture);
		// This only stops coroutines hosted on this row, not ones started on the page.
		this.StopAllCoroutines();
	}
}
