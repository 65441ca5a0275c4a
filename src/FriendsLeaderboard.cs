/*
 * Leaderboard screen that, on showing, activates m_GameCenterButton only if FFAchievementManager
 * reports a login, and, while it is the top screen, lets User process cloud actions every frame.
 */
using UnityEngine;

public class FriendsLeaderboard : UISingletonScreen<FriendsLeaderboard>
{
	protected override string m_ScreenName
	{
		get
		{
			return "FriendsLeaderboard";
		}
	}

	[SerializeField]
	private GameObject m_GameCenterButton;

	public override void ShowMenu()
	{
		if (m_GameCenterButton != null)
		{
			m_GameCenterButton.SetActive(FFAchievementManager.Instance.LoggedIn);
		}
		base.ShowMenu();
	}

	public override void HideMenu()
	{
		base.HideMenu();
	}

	public void Update()
	{
		if (UIScreen.TopScreen == this)
		{
			User.Instance.HandleCloudAction();
		}
	}

	public void OSLeaderboards()
	{
		FFAchievementManager.Instance.ShowLeaderboards();
	}
}
