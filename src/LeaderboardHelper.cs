/*
 * Sends two server requests for friends' data and sorts their scores locally. Each Get method
 * builds its request, attaches a completion handler, and sends it over the primary connection.
 * Network errors are reported as request errors, so a dropped connection takes the same
 * warning-and-null path as a server error.
 */
using System;
using FuzzNetClient;
using FuzzNetClient.Leaderboards.Standard;
using FuzzNetClient.HugoTrollRace2.Leaderboard;
using FuzzNetClient.HugoTrollRace2.LeaderboardOverride;
using FuzzNetClient.HugoTrollRace2.FriendInteraction;

/// <summary>
/// Friends' best scores and run counts from the server. The callbacks receive null when the request fails.
/// </summary>
public static class LeaderboardHelper
{
    public static void GetFriendsLeaderboard(bool lIncludeMe, Action<LeaderboardEntry[]> lCallback)
    {
        GetFriendScores lRequest = new GetFriendScores()
        {
            LeaderboardKey = LeaderboardType.BestScore.ToString(),
            IncludeMe = lIncludeMe
        };
        lRequest.fuzznetRequestCompleteCallback = (lReq) =>
        {
            if (lReq.fuzznetError != null)
            {
                MoonBug.LogWarning("[Leaderboards] Could not get friends' scores: " + lReq.fuzznetError.message);
                lCallback(null);
                return;
            }
            lCallback((lReq.fuzznetResponse as GetFriendScoresResponse).Entries);
        };
        ConnectivityMonitor.Primary.FuzzNetter.Send(lRequest, new FuzzNetter.Options() { networkErrorAsFuzzNetError = true });
    }

    public static void GetFriendsRunCounts(Action<FriendRunCounter[]> lCallback)
    {
        GetFriendRunCounters lRequest = new GetFriendRunCounters();
        lRequest.fuzznetRequestCompleteCallback = (lReq) =>
        {
            if (lReq.fuzznetError != null)
            {
                MoonBug.LogWarning("[Leaderboards] Could not get friends' run counts: " + lReq.fuzznetError.message);
                lCallback(null);
                return;
            }
            lCallback((lReq.fuzznetResponse as GetFriendRunCountersResponse).Counters);
        };
        ConnectivityMonitor.Primary.FuzzNetter.Send(lRequest, new FuzzNetter.Options() { networkErrorAsFuzzNetError = true });
    }

    /// <summary>
    /// Sorts in place, highest score first; equal scores keep their order.
    /// </summary>
    public static LeaderboardEntry[] DescendingBubbleSortByResultValue(LeaderboardEntry[] lEntries)
    {
        // Each pass sinks the lowest remaining score to the end: 3, 7, 5 becomes 7, 5, 3 on the
        // first pass, and the second pass finds nothing to swap. Empty and one-entry arrays skip
        // the loop.
        for (int lPass = 0; lPass < lEntries.Length - 1; lPass++)
        {
            for (int i = 0; i < lEntries.Length - 1 - lPass; i++)
            {
                if (lEntries[i].Score < lEntries[i + 1].Score)
                {
                    LeaderboardEntry lSwap = lEntries[i];
                    lEntries[i] = lEntries[i + 1];
                    lEntries[i + 1] = lSwap;
                }
            }
        }
        // Returns the same array that was passed in, now reordered.
        return lEntries;
    }
}
