/*
 * Builds the friends leaderboard once the social page connects. It fetches friend scores first,
 * then requests per-friend run counts. It builds rows only when both calls return data and the
 * run-count array is non-empty. Each row gets the run count matched by user identifier, a rank, a
 * colour pair (a separate pair for the player's own row) and NGUI delegates that bind that
 * friend's counter to OnCollect and OnPoke. Poking sends a request, stores the poke time and
 * disables the clicked button. Collecting sends a request and, on success, zeroes the counter,
 * grants coins and refreshes the tile.
 */
using System;
using System.Collections.Generic;
using RalraNex;
using Funfair;
using FuzzNetClient.Leaderboards.Standard;
using FuzzNetClient.HugoTrollRace2.LeaderboardOverride;
using FuzzNetClient.HugoTrollRace2.FriendInteraction;
using FuzzNetClient;
using UnityEngine;

public class FriendsPage : SocialPageBase
{
    /// <summary>
    /// Subtracted from the grid's local y after ResetPosition, so a value of 20 moves the list 20
    /// units down.
    /// </summary>
    [SerializeField]
    private float m_RepositionOffset = 0.0f;

    [SerializeField]
    [Header("-= Colours =-")]
    protected ColourData m_RowColour = new ColourData()
        {
            BgColor = new Color(0.77f,0.77f,0.77f,1),
            FgColor = new Color(1,1,1,1),
        };

    [SerializeField]
    protected ColourData m_MeRowColour = new ColourData()
        {
            BgColor = new Color(0.33f,0.41f,0.8f,1),
            FgColor = new Color(1,1,1,1),
        };

    protected override void OnConnected()
    {
        base.OnConnected();
        LeaderboardHelper.GetFriendsLeaderboard(true, lScores =>
            {
                // A null score list counts as a refresh failure, and the run-count request is
                // never made.
                if(lScores == null )
                {
                    _DisplayError(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_LeaderboardRefreshing));
                    return;
                }
                // The scores don't have friend counts, need to get that separatly
                LeaderboardHelper.GetFriendsRunCounts(lRuns =>
                {
                    if(lRuns == null )
                    {
                        _DisplayError(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.Error_LeaderboardRefreshing));    
                    }
                    else if(lRuns.Length == 0)
                    {
                        // An empty run-count array ends in _DisplayError instead of rows, even
                        // when scores were returned.
                        _DisplayError(LocalisationManager.Instance.GetLocalisation(LocalisationEnum.None));    
                    }
                    else
                    {
                        _GenerateFriendsLeaderboardContent(lScores, lRuns);
                    }
                });
            });
    }

    private void _GenerateFriendsLeaderboardContent(LeaderboardEntry[] lScores, FriendRunCounter[] lRunCounts)
    {
        // Clears the rows from any earlier build so that connecting again does not stack duplicate
        // tiles.
        Generic.DestroyChildren(m_FFGrid.transform);
        for(int i = 0; i < lScores.Length; i++)
        {   
            LeaderboardEntry lEntry = lScores[i];

            // Create Row
            GameObject lPlayerListItem = Instantiate(m_ListTemplate);

            lPlayerListItem.name = string.Format("LBEntry_{0}",i);

            Generic.ObjectAttach(lPlayerListItem.transform, m_FFGrid.transform);


            FriendRunCounter lCounter = null;
            // Linear search by identifier for each score, so work grows with scores times
            // counters; with no match, lCounter stays null and the tile is given a count of 0.
            for(int j = 0; j < lRunCounts.Length; j++)
            {
                if(lRunCounts[j].User.Identifier.Equals(lScores[i].User.Identifier))
                {
                    lCounter = lRunCounts[j];
                    break;
                }
            }
            RunCountLeaderboardTile lTile = lPlayerListItem.GetComponent<RunCountLeaderboardTile>();
            
            // On Collect
            EventDelegate lOnCollect = new EventDelegate(this, "OnCollect");
            // NGUI fills delegate parameters by position, so the single FriendRunCounter parameter
            // receives this row's counter.
            lOnCollect.parameters[0].value = lCounter;
            // On Friend
            EventDelegate lOnPoke = new EventDelegate(this, "OnPoke");
            lOnPoke.parameters[0].value = lCounter;            
            // Don't poke if you dont have a lCounter
            if(lCounter == null || lCounter.User == null || string.IsNullOrEmpty(lCounter.User.Identifier))
            {
                lOnPoke = null;
            }

            ColourData lColourData = lEntry.IsMe ? m_MeRowColour : m_RowColour;
            
            // Rank follows the order lScores arrives in, so the first entry is rank 1.
            lTile.Init(lEntry, lCounter == null ? 0 : lCounter.Count, i+1, lColourData.BgColor, lColourData.FgColor, lOnCollect, lOnPoke, this);
        }

        // The drag control is only switched on when at least one row exists.
        if(lScores.Length > 0)
        {
            m_DragControll.SetActive(true);
        }

        // The table is laid out before the scroll position is reset, so the reset works from the
        // new layout; the offset is applied after that.
        m_ItemTable.Reposition();
        m_FFGrid.ResetPosition();
        m_FFGrid.transform.localPosition -= Vector3.up * m_RepositionOffset;
        
        m_LoadingIndicator.SetActive(false);

        // Runs after the rows are created so that the new tiles are included in the badge refresh.
        BadgeManager.Instance.RefreshBadgesForScreen(this.GetComponent<UIPanel>());
    }

    public void OnPoke(FriendRunCounter lFriendRunCounter)
    {
        string lId = lFriendRunCounter.User.Identifier;
        
        string lFBName;
        User.Instance.GetSetting("FacebookName",out lFBName);
        string lMessage = string.Format(LocalisationManager.Instance.GetLocalisation("PokeMessage"),lFBName);
        // A missing response or a network-access error is logged and recorded as PokeFriendFailed;
        // any other completion records PokeFriend.
        PokeFriend lPokeFriend = new PokeFriend(lId)
            {
                fuzznetRequestCompleteCallback = (lReq) =>
                {
                    if(lReq.fuzznetResponse == null || lReq.fuzznetError is FuzznetNetworkAccessError)
                    {
                        Debug.LogError("Could not poke friend. " + lReq.fuzznetError.message);
                        MetricsManager.LogEventWithParameters("PokeFriendFailed", new Dictionary<string, string>(){{"Error Message", lReq.fuzznetError.message}},  false);
                        return;
                    }

                    MetricsManager.LogEvent("PokeFriend",false);
                }
            };

        GameController.Instance.fuzzNetter.Send(lPokeFriend, new FuzzNetter.Options()
            {
                networkErrorAsFuzzNetError = true,
            });

        // Saved under a per-friend key as milliseconds since the Unix epoch (one second after the
        // epoch gives 1000), when the request is sent and not when it completes.
        User.Instance.SetSetting(string.Format("LastPoke-{0}", lId), (long)(FuzzNetTime.UtcNow - new DateTime(1970,1,1,0,0,0,DateTimeKind.Utc)).TotalMilliseconds);
        // UIButton.current is the button whose click invoked this; clearing its handlers and
        // hiding it stops a second poke from the same row.
        UIButton.current.onClick.Clear();
        UIButton.current.gameObject.SetActive(false);
    }
        
    
    private void OnCollect(FriendRunCounter lFriendRunCounter)
    {
        // Captured now because the request callback runs later and needs this button to find its
        // tile.
        UIButton lActiveButton = UIButton.current;

        CollectFriendRaceCount lCountRequest = new CollectFriendRaceCount
            {
                Identifiers = new []{lFriendRunCounter.User.Identifier},
                fuzznetRequestCompleteCallback = lReq =>
                {
                    if(lReq.fuzznetError != null)
                    {
                        MoonBug.LogWarning("[Leaderboards]Error collecting from friend: " + lReq.fuzznetError.message);
                        return;
                    }
                
                    // A flat 250 coins per collection, whatever the counter's value was.
                    const int REWARD = 250;
                
                    // The local counter is zeroed so that the tile and any later collect see 0
                    // after the server collection.
                    lFriendRunCounter.Count = 0;
                    User.Instance.IncrementSettingCloud("Currency_Coins" ,REWARD);
                    RunCountLeaderboardTile lTile = lActiveButton.GetComponentInParent<RunCountLeaderboardTile>();
                    lTile.RefreshUI(0);
                }
            };
        
        GameController.Instance.fuzzNetter.Send(lCountRequest, new FuzzNetter.Options()
            {
                networkErrorAsFuzzNetError = true,
            });
    }
}
