using UnityEngine;

/// <summary>
/// The run's HUD. While the game is in Endless it adds the distance run each frame to
/// UI.m_Distance; the score is one point a metre. UI resets the counts when a run starts.
/// </summary>
public class HUDEndlessPage : UISingletonScreen<HUDEndlessPage>
{
    [SerializeField] UILabel m_ScoreLabel;
    [SerializeField] UILabel m_CoinsLabel;
    [SerializeField] UILabel m_DistanceLabel;

    public int Coins { get; private set; }

    public int Score { get; private set; }

    protected override string m_ScreenName { get { return "HUDEndless"; } }

    internal void ResetRun()
    {
        UiInstance.m_Distance = 0f;
        Score = 0;
        Coins = 0;
    }

    /// <summary>
    /// Back does not close the HUD; in a run GameController's back handler acts.
    /// </summary>
    protected override void BackButton()
    {
    }

    void Update()
    {
        if (SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.Endless)
        {
            HugoController lHugo = SingletonMonoBehaviour<HugoController>.Instance;
            UiInstance.m_Distance += lHugo.CurrentVelocityDelta * lHugo.DistanceScale;
            Score = Mathf.FloorToInt(UiInstance.m_Distance);
        }
        m_ScoreLabel.text = Score.ToString();
        m_CoinsLabel.text = Coins.ToString();
        m_DistanceLabel.text = Mathf.FloorToInt(UiInstance.m_Distance) + "m";
    }
}
