/*
 * Plays back last run's completed missions in the end-of-run flow, moving through Intro,
 * ProcessMissions and Complete. After the intro tween, each card's point balls are tweened one at
 * a time, and every ball that lands adds one mission point. An optional gem ball follows the last
 * point, then the card is popped, and the next card starts after the slide event. Next, from the
 * full-screen button or back, ends the intro, or awards all remaining missions at once, or on
 * Complete clears session data, hides the page and shows any queued mystery box prizes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MysteryBox;

public class GoalsEndScreen : EndFlowPage<GoalsEndScreen> 
{

    enum State
    {
        Intro, ProcessMissions, Complete
    }

    State m_State = State.Intro;
    [SerializeField]
    MissionsPage m_MissionPage;
    [SerializeField]
    TweenPosition m_ActiveMissionsTween;
    [SerializeField]
    TweenPosition m_CompletedTween;
    [SerializeField]
    MissionGroupDisplay m_CompletedDisplay;

    [SerializeField]
    GemsContainer m_GemContainer;

    [SerializeField]
    AudioSource m_GemAudio;
    [SerializeField]
    GameObject m_GemEffect;

    /// <summary>
    /// Index 0 is the mission whose card is on top and being processed.
    /// </summary>
    List<Mission> m_CompletedMissions;

    List<MysteryBox.PrizeInstance> m_PendingPrizes = new List<MysteryBox.PrizeInstance>();

    int m_PrevLevel = 0;

    /// <summary>
    /// Set just before PopTop, so only a slide started by this screen moves processing on.
    /// </summary>
    bool m_ExpectingCardSlideEvent = false;

    /// <summary>
    /// Counts balls sent for the current card, the gem included; while a ball is in flight it is
    /// one ahead of the points landed.
    /// </summary>
    int m_PointCounter = 0;

    MissionCard m_PointTweeningCard;

	protected override string m_ScreenName { get { return "GoalsEndFlowInner"; } }

    VariableSegmentedProgress m_SegmentProgress;

    public override void ShowMenu()
    {
        base.ShowMenu();

        
        m_PrevLevel = MissionManager.Instance.CurrentLevel;

        m_SegmentProgress = GetComponentInChildren<VariableSegmentedProgress>();

        if (m_ActiveMissionsTween != null)
        {
            m_ActiveMissionsTween.gameObject.SetActive(false);
        }

        if (m_CompletedTween != null)
        {
            m_CompletedTween.gameObject.SetActive(false);
        }

        m_CompletedMissions = MissionManager.Instance.GetCompletedLastRun();
        
        if (m_CompletedMissions != null && m_CompletedMissions.Count > 0)
        {
            for (int i = 0; i < m_CompletedMissions.Count; ++i)
            {
                // Suffixes each name with its index, so two missions named X become X_0 and X_1.
                m_CompletedMissions[i].m_Name += "_" + i;
            }

            // At most 8 cards are shown, so 11 completed missions show 8.
            int limit = Mathf.Min(m_CompletedMissions.Count, 8);

            m_CompletedDisplay.SetVisibleLimit(limit);
            m_CompletedDisplay.gameObject.SetActive(true);

            // Removing before adding leaves exactly one subscription across repeated shows.
            m_CompletedDisplay.OnCardSlideComplete -= _CardSlideComplete;
            m_CompletedDisplay.OnCardSlideComplete += _CardSlideComplete;

            m_CompletedDisplay.Init(m_CompletedMissions.ToArray(), false, true);


            
        }

        m_ExpectingCardSlideEvent = false;
        m_State = State.Intro;
    }

    public override void ShowMenu_InvokeNextFrame()
    {
        base.ShowMenu_InvokeNextFrame();

        if (m_CompletedMissions != null && m_CompletedMissions.Count > 0)
        {
            if (m_ActiveMissionsTween != null)
            {
                m_ActiveMissionsTween.enabled = false;
                m_ActiveMissionsTween.ResetToBeginning();
            }

            if (m_CompletedTween != null)
            {          
                m_CompletedTween.enabled = true;
                m_CompletedTween.ResetToBeginning();
                m_CompletedTween.PlayForward();
                m_CompletedTween.gameObject.SetActive(true);
            }
        }
        else
        {
            // With nothing to award, the page goes straight to Complete and reveals the active
            // missions.
            _ProcessingComplete();
        }   

    }

    public override void HideMenu()
    {
        base.HideMenu();

        if (m_CompletedDisplay != null)
        {
            Generic.DestroyChildren(m_CompletedDisplay.transform);
        }
        m_CompletedMissions = null;
        m_PointTweeningCard = null;
    }

    public override bool NeedToShow()
    {
        return MissionManager.Instance.GetCompletedLastRun().Count > 0;
    }

    public void IntroComplete()
    {

        if (m_CompletedTween != null)
        {
            m_CompletedTween.enabled = false;
            // Snaps to the tween's end, so an intro cut short by Next still ends in its final
            // position.
            m_CompletedTween.transform.localPosition = m_CompletedTween.to;      
        }  
                

        StartCoroutine( _StartProcessing() );
    }

    IEnumerator _StartProcessing()
    {
        // Only the first call leaves Intro, so a repeated IntroComplete does nothing more.
        if (m_State == State.Intro)
        {
            m_State = State.ProcessMissions;
            yield return new WaitForSeconds(0.25f);

            ProcessNext();
        }
        else
        {
            yield return null;
        }
    }

    public void ProcessNext()
    {
        // Each card starts from zero. An empty list or a missing top card finishes the whole flow
        // through _ProcessingComplete.
        m_PointCounter = 0;
        if (m_CompletedMissions != null && m_CompletedMissions.Count > 0)
        {
            m_PointTweeningCard = m_CompletedDisplay.TopCard;
            if (m_PointTweeningCard == null)
            {
                DebugLog("ERROR Completed mission exist but we have no cards on display.");
                _ProcessingComplete();
            }
            else
            {
                _AnimatePoint();
            }
        }
        else
        {
            _ProcessingComplete();
        }
    }

    void _AnimatePoint()
    {
        DebugLog("_AnimatePoint");
        if (m_State == State.Complete)
            return;

        GameObject pointBall = m_PointTweeningCard.GetPointBall();
        // With no ball returned, nothing is scheduled, and the chain stops here until Next skips
        // ahead.
        if (pointBall == null)
        {
            UnityEngine.Debug.Log("Has ball? " + (pointBall != null) + "  counter = " + m_PointCounter + "    MisisonPoints = " + m_PointTweeningCard.MissionData.GetPoints());
            return;
        }
        // Each ball fades one progress segment and is counted as sent before its tween completes.
        pointBall.GetComponent<MissionPointBall>().TweenPoint(new EventDelegate(_PointAnimationComplete));

        m_SegmentProgress.FadeNextSegment();
        m_PointCounter++;
    }

    void _AnimateGem(GameObject lGem)
    {
        // Without a gem container, the gem is counted and completed at once, with no tween.
        if (m_GemContainer != null)
        {
            if (m_State == State.Complete)
                return;

            m_PointCounter++;
            lGem.GetComponent<MissionPointBall>().TweenPoint(new EventDelegate(_PointAnimationComplete));
        }
        else
        {
            m_PointCounter++;
            _PointAnimationComplete();
        }
    }

    void _PointAnimationComplete()
    {
        DebugLog("_PointAnimationComplete");

        if (m_State == State.Complete)
            return;

        // Each landing adds one point, except the gem, which lands with the counter at points plus
        // one.
        if(m_PointCounter != m_CompletedMissions[0].GetPoints() + 1 )
            MissionManager.Instance.IncreaseMissionScore(1);

        m_MissionPage.RefreshLevel(false);

        // Trace for a 3-point mission: balls land at counts 1, 2 and 3, each adding a point. At 3
        // the card's gem is sent, making the count 4, and at 4 the bonus is awarded and the card
        // popped. Without a gem, the card is popped at 3 and no bonus is awarded on this path.
        if (m_PointCounter >= m_CompletedMissions[0].GetPoints())
        {
            DebugLog("We're done with points.");

            //We need to check for gem container or not.
            GameObject gem = null;
            if ( m_PointCounter == m_CompletedMissions[0].GetPoints() + 1 )
            {
                MissionManager.Instance.AwardBonus(m_CompletedMissions[0]);
                m_GemAudio.Play();
                if (m_GemEffect != null)
                {
                    // Switching off and then on restarts the effect even if it is still active.
                    m_GemEffect.SetActive(false);
                    m_GemEffect.SetActive(true);
                }
            }
            else if(m_PointCounter == m_CompletedMissions[0].GetPoints())
            {
                gem = m_PointTweeningCard.GetGem();
            }

            if (gem != null)
            {
                _AnimateGem(gem);
            }
            else
            {
                DebugLog("Popping mission.");
                m_CompletedDisplay.OnCardSlideComplete -= _CardSlideComplete;
                m_CompletedDisplay.OnCardSlideComplete += _CardSlideComplete;

                m_ExpectingCardSlideEvent = true;
                m_CompletedDisplay.PopTop();

                m_CompletedMissions.RemoveAt(0);
                // The next card counts from zero, also while this one slides away.
                m_PointCounter = 0;

                if (MissionManager.Instance.CurrentLevel > m_PrevLevel)
                {
                    m_PrevLevel = MissionManager.Instance.CurrentLevel;
                }

                // After the last card, ProcessNext finds the list empty and completes the flow;
                // the later slide event is ignored because the state is then Complete.
                if (m_CompletedMissions.Count == 0)
                {
                    DebugLog("We're done with missions to!");

                    ProcessNext();
                }
            }
        }
        else
        {
            _AnimatePoint();
        }
    }

    void _CardSlideComplete()
    {
        DebugLog("_CardSlideComplete");
        // Ignores slides after completion and any slide not started by the pop in
        // _PointAnimationComplete.
        if (m_State == State.Complete || !m_ExpectingCardSlideEvent  )
            return;

        m_ExpectingCardSlideEvent = false;
        ProcessNext();


    }

    /// <summary>
    /// Skip path. Each remaining mission is awarded in full, less points already added for the
    /// current card. The last ball sent is still in flight and its point is not added yet, so a
    /// 5-point mission with its third ball in flight adds 3.
    /// </summary>
    void _ProcessingComplete()
    {
        if (m_State == State.Complete)
            return;

        if (m_CompletedMissions != null && m_CompletedMissions.Count > 0)
        {
            
            for(int i = 0; i < m_CompletedMissions.Count; i++)
            {
                if(m_CompletedMissions[i] == null)
                {
                    continue;
                }
                MissionManager.Instance.PostGameComplete(m_CompletedMissions[i]);
                MissionManager.Instance.AwardBonus(m_CompletedMissions[i]);
                // Only the first, current card is reduced by the points already landed, because
                // the counter is reset after it. With the counter at 0, the clamp gives 0 and the
                // mission gets its full points.
                MissionManager.Instance.IncreaseMissionScore(m_CompletedMissions[i].GetPoints() - Mathf.Clamp(m_PointCounter - 1, 0, m_CompletedMissions[i].GetPoints()));
                m_PointCounter = 0;
                m_MissionPage.RefreshLevel(false);
            }


            // Cards are destroyed, not popped, so no slide event follows.
            Generic.DestroyChildren(m_CompletedDisplay.transform);
            m_MissionPage.RefreshLevel(false);
            m_CompletedMissions.Clear();
        }


        if (m_CompletedTween != null)
        {
            m_CompletedTween.gameObject.SetActive(false);
        }

        if (m_ActiveMissionsTween != null)
        {
            m_ActiveMissionsTween.gameObject.SetActive(true);
            m_ActiveMissionsTween.PlayForward();
        }

        // Set last; the guard at the top turns any second call into a no-op.
        m_State = State.Complete;
        
    }

    public override void Next()
    {
        DebugLog("Next called (skip screen clicked) current state = " + m_State.ToString());

        switch (m_State)
        {
            case State.Intro:
                IntroComplete();
                break;
            case State.ProcessMissions:
                _ProcessingComplete();
                break;
            case State.Complete:
                {
                    DebugLog("Clearing up remaining missions.");
                    // Session mission data is cleared only when the player leaves the completed
                    // page.
                    MissionManager.Instance.ClearSessionList();
                    MissionManager.Instance.ResetSessionProgress();

                    DebugLog("Calling base next.");
                    // base.Next hides this page before any mystery box page is shown.
                    base.Next();

                    

                    //Insert mysterybox
                    if (m_PendingPrizes.Count > 0 && !UIScreen.IsScreenInStack( MysteryBoxRewardsPage.Instance ))
                    {
                        DebugLog("Mysterybox required, inserting into flow.");
                        // Prizes are handed over and cleared only when the rewards page is not
                        // already in the stack; otherwise they stay queued for a later Next.
                        for (int i = 0; i < m_PendingPrizes.Count; ++i)
                        {
                            MysteryBoxRewardsPage.Instance.AddPendingMysteryBoxPrize(m_PendingPrizes[i]);
                        }

                        m_PendingPrizes.Clear();

                        MysteryBoxRewardsPage.Instance.ShowMenu();
                    }

                    break;
                }
        }
        
    }

    public void AddMissionPrize(PrizeInstance lPrize)
    {
        // Queued prizes are shown from Next once the page is complete.
        m_PendingPrizes.Add(lPrize);
    }

    /// <summary>
    /// Discards its message, so the DebugLog calls in this class produce no output; the
    /// missing-ball log uses Debug.Log directly.
    /// </summary>
    public static void DebugLog(string lMessage)
    {
    }
}
