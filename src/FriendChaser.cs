/*
 * Follows a run's progress against a stack of friends' scores and raises events to show, hide or
 * celebrate passing the next friend. UpdateProgress is called with the run's values and picks one
 * of them by leaderboard type. When the stack is empty it calls _FetchNextFriends, whose server
 * reply is pushed onto the stack by _OnGetFriendChaseStreamComplete. The top of the stack is then
 * compared against each later value. An error or an empty reply sets m_FriendChaserDisabled, and
 * nothing here clears it.
 */
using System.Collections.Generic;
using UnityEngine;
using FuzzNetClient;
using FuzzNetClient.HugoTrollRace2.Leaderboard;
using FuzzNetClient.HugoTrollRace2.FriendChase;

/// <summary>
/// Manages the list of friends to chase.
/// </summary>
public class FriendChaser
{
    /// <summary>
    /// Default trail: a friend is shown once the current value is above their score minus this.
    /// Example: for a friend at 5000, any value above 5000 - 999999999 qualifies.
    /// </summary>
    public const int SCORE_MAXIMUM_TRAIL = 999999999;

    public delegate void PassedFriendDelegate(FriendChaseScore lPassedFriend);
    public event PassedFriendDelegate OnPassedFriend;

    public delegate void ShouldShowFriendChaseDelegate(FriendChaseScore lNewFriend);
    public event ShouldShowFriendChaseDelegate OnShouldShowFriendChase;

    public delegate void ShouldHideFriendChaseDelegate();
    public event ShouldHideFriendChaseDelegate OnShouldHideFriendChase;

    /// <summary>
    /// The top entry is the next friend to beat, and it is refilled only when the stack is empty.
    /// </summary>
    protected Stack<FriendChaseScore> m_FriendChaseScores;
    /// <summary>
    /// Stops a second request from being sent while one is pending; it is cleared when the reply
    /// arrives.
    /// </summary>
    protected bool m_IsFetchInProgress;
    protected bool m_FriendChaserDisabled = false;
    protected int m_CurrentValue = 0;
    protected bool m_CurrentlyDisplayingFriendChase = false;
    protected LeaderboardType m_LeaderboardType = LeaderboardType.BestScore;
    protected int m_ScoreMaximumTrail = SCORE_MAXIMUM_TRAIL;

    FriendChaseScore m_LastBeaten = null;

    /// <summary>
    /// Null unless a chase is currently shown and a friend remains on the stack.
    /// </summary>
    public FriendChaseScore DisplayableFriendChase
    {
        get
        {
            if (m_CurrentlyDisplayingFriendChase)
            {
                if (m_FriendChaseScores.Count > 0)
                {
                    return m_FriendChaseScores.Peek();
                }
            }

            return null;
        }
    }

    public FriendChaseScore LastFriendBeaten
    {
        get
        {
            return m_LastBeaten;
        }
    }

    public int DisplayableScoreDifference
    {
        get
        {
            if (m_CurrentlyDisplayingFriendChase && m_FriendChaseScores.Count > 0)
            {
                // Example: a top friend at 1200 with a current value of 900 gives 300.
                return m_FriendChaseScores.Peek().Score - m_CurrentValue;
            }

            return 0;
        }
    }

    public FriendChaser()
    {        
        m_FriendChaseScores = new Stack<FriendChaseScore>();
    }

    protected virtual void _FetchNextFriends(int lCurrentScore)
    {        
        if (m_IsFetchInProgress || m_FriendChaserDisabled)
        {
            return;
        }

        m_IsFetchInProgress = true;

        GetFriendChaseStream getScoreStream = new GetFriendChaseStream(lCurrentScore, 10);
                        
        ConnectivityMonitor.Primary.FuzzNetter.Send(getScoreStream); // Send request to selnorel

        // Completion continues in _OnGetFriendChaseStreamComplete, which fills the stack and
        // clears m_IsFetchInProgress.
        getScoreStream.fuzznetRequestCompleteCallback = _OnGetFriendChaseStreamComplete;
    }

    protected virtual void _OnGetFriendChaseStreamComplete(FuzzNetRequest lRequest)
    {
        if (lRequest.fuzznetError != null)
        {
            m_FriendChaserDisabled = true;
            m_IsFetchInProgress = false;

            if (OnShouldHideFriendChase != null)
            {
                OnShouldHideFriendChase();
            }

            return;
        }

        GetFriendChaseStreamResponse lResponse = lRequest.fuzznetResponse as GetFriendChaseStreamResponse;
        int length = lResponse.FriendChaseScores.Length;

        // An empty reply disables chasing but falls through, so the flags below are still reset.
        if (length == 0)
        {
            m_FriendChaserDisabled = true;

            if (OnShouldHideFriendChase != null)
            {
                OnShouldHideFriendChase();
            }
        }

        if (m_FriendChaseScores.Count > 0)
        {
            Debug.LogError("[FriendChaser] m_FriendChaseScores must be empty before filling from server.");
        }

        // Feed in m_FriendChaseScores backwards to ensure correct order for Stack pop operations.
        for (int lIndex = length - 1; lIndex >= 0; --lIndex)
        {
            // The stack is last-in-first-out, so the first element of FriendChaseScores, the
            // nearest friend, ends up on top and is chased first.
            m_FriendChaseScores.Push(lResponse.FriendChaseScores[lIndex]);
        }

        // A new batch starts, so the previously beaten friend no longer applies.
        m_LastBeaten = null;
        m_IsFetchInProgress = false;
    }

    public void UpdateProgress(int lScore, int lCoins, int lDistance)
    {
        if (m_FriendChaserDisabled)
        {
            return;
        }

        // Leaderboard types not listed here leave m_CurrentValue unchanged.
        switch (m_LeaderboardType)
        {
            case LeaderboardType.BestScore:                
                m_CurrentValue = lScore;                
                break;
            case LeaderboardType.BestCoins:
                m_CurrentValue = lCoins;
                break;
            case LeaderboardType.BestDistance:
                m_CurrentValue = lDistance;
                break;
        }

        FriendChaseScore lFriend = m_FriendChaseScores.Count > 0 ? m_FriendChaseScores.Peek() : null;

        // With no friend left, a fetch is requested from the current value and the display is
        // hidden until one arrives.
        if (lFriend == null)
        {
            m_CurrentlyDisplayingFriendChase = false;

            _FetchNextFriends(m_CurrentValue);

            if (OnShouldHideFriendChase != null)
            {
                OnShouldHideFriendChase();
            }

        }
        else if (m_CurrentValue >= lFriend.Score)
        {
            // PASSED FRIEND

            m_LastBeaten = m_FriendChaseScores.Pop();

            // The popped friend is passed on. Example: at a value of 1200 against a score of 1200
            // the friend is beaten, and the next call compares against the new top.
            if (OnPassedFriend != null)
            {
                OnPassedFriend(lFriend);
            }

            m_CurrentlyDisplayingFriendChase = false;
            if (OnShouldHideFriendChase != null)
            {
                OnShouldHideFriendChase();
            }
        }
        else if (m_CurrentValue > lFriend.Score - m_ScoreMaximumTrail)
        {
            // SHOW FRIEND NAME
            if (!m_CurrentlyDisplayingFriendChase)
            {
                // Raised only on the change from hidden to shown, not on every update while in
                // range.
                if (OnShouldShowFriendChase != null)
                {
                    OnShouldShowFriendChase(lFriend);
                }
            }

            m_CurrentlyDisplayingFriendChase = true;
        }
        else
        {
            // HIDE NAME OF CHASE	
            if (m_CurrentlyDisplayingFriendChase)
            {
                // Hide is raised only if a chase was being shown.
                if (OnShouldHideFriendChase != null)
                {
                    OnShouldHideFriendChase();
                }
            }
            m_CurrentlyDisplayingFriendChase = false;
        }
    }

}
