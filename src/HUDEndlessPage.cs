using UnityEngine;
using FuzzNetClient.HugoTrollRace2.FriendChase;

/// <summary>
/// The run's HUD. While the game is in Endless it adds the distance run each frame to
/// UI.m_Distance; the score is one point a metre. UI resets the counts when a run starts. A new
/// FriendChaser each run shows the next friend above the score.
/// </summary>
public class HUDEndlessPage : UISingletonScreen<HUDEndlessPage>
{
    [SerializeField] UILabel m_ScoreLabel;
    [SerializeField] UILabel m_CoinsLabel;
    [SerializeField] UILabel m_DistanceLabel;
    [SerializeField] GameObject m_FriendChase;
    [SerializeField] UILabel m_FriendNameLabel;
    [SerializeField] UITexture m_FriendPicture;
    [SerializeField] UILabel m_FriendDifferenceLabel;

    FriendChaser m_FriendChaser;

    public int Coins { get; internal set; }

    public int Score { get; private set; }

    protected override string m_ScreenName { get { return "HUDEndless"; } }

    internal void ResetRun()
    {
        UiInstance.m_Distance = 0f;
        Score = 0;
        Coins = 0;
        m_FriendChaser = new FriendChaser();
        m_FriendChaser.OnShouldShowFriendChase += _ShowFriendChase;
        m_FriendChaser.OnShouldHideFriendChase += _HideFriendChase;
        m_FriendChaser.OnPassedFriend += (lFriend) => { Debug.Log("[HUD] Passed " + lFriend.DisplayName + " at " + lFriend.Score); };
        _HideFriendChase();
    }

    void _ShowFriendChase(FriendChaseScore lFriend)
    {
        m_FriendNameLabel.text = lFriend.DisplayName;
        FacebookLoginManager.DeleteProfilePicture(m_FriendPicture);
        StartCoroutine(FacebookLoginManager.LoadSocialNetworkProfilePictureAsync(lFriend.ImageUrl, m_FriendPicture, null, "FriendChase"));
        m_FriendChase.SetActive(true);
    }

    void _HideFriendChase()
    {
        m_FriendChase.SetActive(false);
    }

    /// <summary>
    /// Back in a run opens the pause menu, as the application pause does.
    /// </summary>
    protected override void BackButton()
    {
        UISingletonScreen<PauseMenu>.Instance.ShowMenu();
    }

    void Update()
    {
        if (SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Endless)
        {
            HugoController lHugo = SingletonMonoBehaviour<HugoController>.Instance;
            UiInstance.m_Distance += lHugo.CurrentVelocityDelta * lHugo.DistanceScale;
            Score = Mathf.FloorToInt(UiInstance.m_Distance);
            m_FriendChaser.UpdateProgress(Score, Coins, Score);
            m_FriendDifferenceLabel.text = m_FriendChaser.DisplayableScoreDifference.ToString();
        }
        m_ScoreLabel.text = Score.ToString();
        m_CoinsLabel.text = Coins.ToString();
        m_DistanceLabel.text = Score + "m";
    }
}
