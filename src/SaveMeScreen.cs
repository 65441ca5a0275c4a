using System;
using UnityEngine;

/// <summary>
/// The offer to continue a run after death for gems. Its timer runs only while it is the top screen
/// (not under the death cutscene) and not held for the gem tutorial; running out ends the run.
/// </summary>
public class SaveMeScreen : UISingletonScreen<SaveMeScreen>
{
    [SerializeField] float m_Duration = 5f;
    [SerializeField] int m_GemCost = 1;
    [SerializeField] UILabel m_TimerLabel;
    [SerializeField] UILabel m_CostLabel;

    float m_TimeLeft;
    bool m_TimerHeld;
    bool m_TutorialChecked;

    protected override string m_ScreenName { get { return "SaveMe"; } }

    public override void ShowMenu()
    {
        base.ShowMenu();
        m_TimeLeft = m_Duration;
        m_TimerHeld = false;
        m_TutorialChecked = false;
        m_CostLabel.text = m_GemCost.ToString();
    }

    public void ResumeTimer()
    {
        m_TimerHeld = false;
    }

    public void OnContinuePressed()
    {
        if (User.Instance.DecrementSettingCloud("Currency_Gems", m_GemCost) < 0)
        {
            LocalisationManager lLocalisation = SingletonMonoBehaviour<LocalisationManager>.Instance;
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(lLocalisation.GetLocalisation(LocalisationEnum.Error_Title), lLocalisation.GetLocalisation(LocalisationEnum.Error_NoGems));
            return;
        }
        HideMenu();
        SingletonMonoBehaviour<GameController>.Instance.SaveMeResume();
    }

    public void OnDeclinePressed()
    {
        HideMenu();
        SingletonMonoBehaviour<GameController>.Instance.Result();
    }

    protected override void BackButton()
    {
        OnDeclinePressed();
    }

    void Update()
    {
        if (TopScreen != this || m_TimerHeld)
        {
            return;
        }
        if (!m_TutorialChecked)
        {
            // The gem tutorial shows only to a player who never had gems, and grants some.
            m_TutorialChecked = true;
            UISingletonScreen<GemTutorial>.Instance.ShowMenu();
            if (TopScreen != this)
            {
                m_TimerHeld = true;
                return;
            }
        }
        m_TimeLeft -= Time.unscaledDeltaTime;
        m_TimerLabel.text = ((int)Math.Ceiling(Math.Max(m_TimeLeft, 0f))).ToString();
        if (m_TimeLeft <= 0f)
        {
            OnDeclinePressed();
        }
    }
}
