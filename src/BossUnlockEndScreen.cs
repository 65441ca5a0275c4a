/*
 * Shows a one-time end-of-run page for the boss unlock. NeedToShow lets it through only when
 * today's letters are complete and the stored BossUnlocked flag is unset, and it sets that flag as
 * it does so. ShowMenu stops any running cutscene before the base show. The next-frame step stages
 * the cutscene camera and the Scylla model and fills the word display, and HideMenu puts Scylla
 * back at the origin.
 */
using UnityEngine;

public class BossUnlockEndScreen : EndFlowPage<BossUnlockEndScreen>
{
    protected override string m_ScreenName { get { return "BossUnlockEndFlowInner"; } }

    [SerializeField]
    private DailyWordDisplay m_WordDisplay;

    [SerializeField]
    private Vector3 m_ScyllaPosition;

    [SerializeField]
    private Vector3 m_ScyllaRotation;

    public override void ShowMenu()
    {
        CutsceneManager.Instance.StopCutscene();
        base.ShowMenu();
    }

    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();

        CutsceneManager.Instance.CutsceneCamera.depth = 15.0f;
        CutsceneManager.Instance.CutsceneCamera.fieldOfView = 35.0f;
        CutsceneManager.Instance.CutsceneCameraGameObject = true;
        Scylla.Instance.m_Scylla.position = m_ScyllaPosition;
        Scylla.Instance.m_Scylla.rotation = Quaternion.Euler(m_ScyllaRotation);
        Scylla.Instance.m_ScyllaAnimationManager.PlayAnimation("Cutscene_Boss_Unlocked", false);
        Scylla.Instance.m_ScyllaSub.gameObject.SetActive(true);

        if (m_WordDisplay != null)
        {
            // Shows the whole current word by passing its full length as the count.
            m_WordDisplay.SetWord(LetterPickupManager.Instance.CurrentWord, LetterPickupManager.Instance.CurrentWord.Length, 0.5f, null);
        }
    }

    public override void HideMenu()
    {
        Scylla.Instance.m_Scylla.position = Vector3.zero;
        Scylla.Instance.m_Scylla.rotation = Quaternion.identity;
        CutsceneManager.Instance.StopCutscene();
        base.HideMenu();
    }

    public override bool NeedToShow()
    {
        bool unlocked = false;
        User.Instance.GetSetting("BossUnlocked", out unlocked);

        // Asking has a side effect: the first true result also stores BossUnlocked in the cloud,
        // so every later call returns false even if the page never appears.
        if (LetterPickupManager.Instance.TodayComplete
            && unlocked == false)
        {
            //Set the boss unlocked to true
            User.Instance.SetSettingCloud("BossUnlocked", true);
            return true;
        }

        return false;
    }

    public override void Next()
    {
        base.Next();
    }
}
