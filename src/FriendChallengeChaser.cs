/*
 * Sets up a friend chase that first targets one challenger's result and then falls back to the
 * server's friend stream. While the current value is below the challenge result, each fetch pushes
 * a single entry for the challenger. After that, fetches go to the base class.
 */
using System;
using UnityEngine;
using FuzzNetClient;
using FuzzNetClient.HugoTrollRace2.Leaderboard;
using FuzzNetClient.HugoTrollRace2.FriendChase;
using FuzzNetClient.HugoTrollRace2.FriendChallenge;

/// <summary>
/// Manages the list of friends to chase.
/// </summary>
public class FriendChallengeChaser : FriendChaser
{
    int m_FriendChallengeScore;
    string m_FriendChallengeDisplayName;
    string m_FriendChallengeImageUrl;

    public FriendChallengeChaser(FriendChallenge lChallenge)
        : base()
    {
        m_FriendChallengeDisplayName = lChallenge.Challenger.DisplayName;
        m_FriendChallengeImageUrl = lChallenge.Challenger.ImageUrl;

        m_FriendChallengeScore = lChallenge.Result;

        // Enum.Parse throws if the challenge's leaderboard type string names no LeaderboardType
        // member.
        m_LeaderboardType = (LeaderboardType)System.Enum.Parse(typeof(LeaderboardType), lChallenge.LeaderboardType);

        // With the trail at int.MaxValue, UpdateProgress shows the challenger as soon as it is on
        // top, for non-negative scores.
        m_ScoreMaximumTrail = int.MaxValue;
    }
    
    protected override void _FetchNextFriends(int lCurrentScore)
    {
        if (m_FriendChaserDisabled)
        {
            return;
        }

        // Example: with a result of 1200, a fetch at 900 pushes the challenger, and a fetch at
        // 1200 uses the server stream with the normal trail.
        if (lCurrentScore >= m_FriendChallengeScore)
        {
            base._FetchNextFriends(lCurrentScore);
            m_ScoreMaximumTrail = SCORE_MAXIMUM_TRAIL;
        }
        else
        {
            FriendChaseScore lFriendChase = new FriendChaseScore();
            lFriendChase.DisplayName = m_FriendChallengeDisplayName;
            lFriendChase.ImageUrl = m_FriendChallengeImageUrl;
            lFriendChase.Score = m_FriendChallengeScore;
            m_FriendChaseScores.Push(lFriendChase);
        }
    }
}
