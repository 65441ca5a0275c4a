/*
 * Exercises the friends leaderboard page and the in-run friend chase through Host, which starts
 * each test on a fresh device and server folder and advances the scene one frame at a time. The
 * page test drives the UI by sending OnClick to scene paths and reads the labels and sprites back.
 * The chaser tests attach Watch to a FriendChaser or FriendChallengeChaser, call UpdateProgress,
 * and compare the ordered event list. Setting FUZZNET_OFFLINE makes network calls fail partway
 * through a test, and Host.Start clears it for the next test.
 */
using System;
using System.Collections.Generic;
using FuzzNetClient.Core;
using FuzzNetClient.HugoTrollRace2.FriendChallenge;
using FuzzNetClient.HugoTrollRace2.LeaderboardOverride;
using FuzzNetClient.Leaderboards.Standard;
using UnityEngine;
using Xunit;

public class FriendsTests
{
    /// <summary>
    /// Prefix of the leaderboard row objects; rows are numbered from 0, so row i shows rank i + 1.
    /// </summary>
    const string ROW = "UI/FriendsLeaderboard/Friends/List/LBEntry_";

    /// <summary>
    /// A chaser whose events are written down as "show Name", "hide" and "passed Name".
    /// </summary>
    static FriendChaser Watch(FriendChaser lChaser, List<string> lEvents)
    {
        // Handlers append in the order the chaser fires them, so a test can compare the whole
        // sequence with one Assert.Equal.
        lChaser.OnShouldShowFriendChase += (lFriend) => { lEvents.Add("show " + lFriend.DisplayName); };
        lChaser.OnShouldHideFriendChase += () => { lEvents.Add("hide"); };
        lChaser.OnPassedFriend += (lFriend) => { lEvents.Add("passed " + lFriend.DisplayName); };
        return lChaser;
    }

    [Fact]
    public void FriendsPageListsFriendsCollectsAndPokes()
    {
        Host.StartToMainMenu();
        Host.Click("UI/MainMenu/Friends");
        // Before any login, the Friends page shows the login error instead of a list.
        Assert.Equal("Could not log in to Facebook. Please try again later.", Host.Text("UI/FriendsLeaderboard/Friends/Error"));

        // The 3 s wait lets the login finish, and the second click reopens the page so it loads
        // the list.
        GameController.Instance.BeginFacebookLogin(new FacebookLoginOperation());
        Host.Wait(3f);
        Host.Click("UI/MainMenu/Friends");

        Assert.False(Scene.Find("UI/FriendsLeaderboard/Friends/Error").activeSelf);
        string[] lNames = { "Eva Sand", "Maja Berg", "Tom Lund", "Ida Holm", "Ole Dahl", "Ben Ek", "Alex Moor" };
        for (int i = 0; i < lNames.Length; i++)
        {
            Assert.Equal((i + 1).ToString(), Host.Text(ROW + i + "/Rank"));
            Assert.Equal(lNames[i], Host.Text(ROW + i + "/Name"));
            // Only the first three rows show a medal.
            Assert.Equal(i < 3, Scene.Find(ROW + i + "/Medal").activeSelf);
        }
        Assert.Equal("125000", Host.Text(ROW + "0/Score"));
        // Rank 1's medal uses the same colour string that TileShowsMedalColourAndMe expects for a
        // Gold medal.
        Assert.Equal("RGBA(1.000, 0.843, 0.000, 1.000)", Scene.Find(ROW + "0/Medal").GetComponent<UISprite>().color.ToString());
        Assert.Equal("RGBA(0.330, 0.410, 0.800, 1.000)", Scene.Find(ROW + "6/Background").GetComponent<UISprite>().color.ToString());
        Assert.False(Scene.Find(ROW + "6/Poke").activeSelf);
        Assert.Equal("7", Host.Text(ROW + "4/Runs"));

        // Collecting on row 4, which shows 7 runs, pays 250 coins, resets its run count to 0,
        // hides Collect and writes 0 for fb-2004 into the server state file.
        int lCoins = Host.Setting("Currency_Coins");
        Host.Click(ROW + "4/Collect");
        Assert.Equal(lCoins + 250, Host.Setting("Currency_Coins"));
        Assert.Equal("0", Host.Text(ROW + "4/Runs"));
        Assert.False(Scene.Find(ROW + "4/Collect").activeSelf);
        Assert.Contains("\"fb-2004\":0", Host.ServerText());

        // Poking row 1 logs a metric, hides that Poke button, stores a LastPoke setting keyed by
        // fb-2001 and records the friend in the server state.
        Host.Click(ROW + "1/Poke");
        Assert.Contains("[Metrics] PokeFriend", Host.Log);
        Assert.False(Scene.Find(ROW + "1/Poke").activeSelf);
        long lPoked;
        Assert.True(User.Instance.GetSetting("LastPoke-fb-2001", out lPoked));
        Assert.Contains("\"Friend\":\"fb-2001\"", Host.ServerText());

        // A failed picture download is only logged; the rows checked above still show.
        Assert.Contains("Error downloading image at url:http://graph.facebook.com/2005/picture", Host.Log);

        Host.Click("UI/FriendsLeaderboard/GameCenter");
        Assert.Contains("Leaderboards shown", Host.Log);

        // With the network off, reopening the page shows the refresh error instead of the login
        // error.
        Environment.SetEnvironmentVariable("FUZZNET_OFFLINE", "1");
        Host.Click("UI/MainMenu/Friends");
        Assert.Equal("Could not refresh the leaderboard. Please try again later.", Host.Text("UI/FriendsLeaderboard/Friends/Error"));
    }

    [Fact]
    public void RunShowsAndPassesTheNextFriend()
    {
        Host.StartToMainMenu();
        Scene.Find("UI/MainMenu").SendMessage("OnStartPressed");
        HUDEndlessPage lHUD = HUDEndlessPage.Instance;
        // Stops at score 30, or after 600 frames (20 s at 30 frames per second) so that a stalled
        // run cannot loop forever; the asserts then fail instead.
        for (int i = 0; i < 600 && lHUD.Score < 30; i++)
        {
            Host.Step();
        }
        Assert.Equal("Ben Ek", Host.Text("UI/HUDEndless/FriendChase/Name"));
        // The difference label is Ben Ek's 120 minus the current score; for example, a score of 30
        // shows 90.
        Assert.Equal((120 - lHUD.Score).ToString(), Host.Text("UI/HUDEndless/FriendChase/Difference"));

        // Once the score passes 120, the pass is logged and the chase moves to Ole Dahl, the
        // friend ranked just above Ben Ek.
        for (int i = 0; i < 600 && lHUD.Score < 121; i++)
        {
            Host.Step();
        }
        Host.Wait(0.5f);
        Assert.Contains("[HUD] Passed Ben Ek at 120", Host.Log);
        Assert.Equal("Ole Dahl", Host.Text("UI/HUDEndless/FriendChase/Name"));
    }

    [Fact]
    public void ChaserFetchesShowsHidesPassesAndStopsOnError()
    {
        Host.StartToMainMenu();
        List<string> lEvents = new List<string>();
        FriendChaser lChaser = Watch(new FriendChaser(), lEvents);
        // The first update starts the friends fetch and fires hide. After 0.2 s the list is
        // loaded, so at 100 the chaser shows Ben Ek with a difference of 20 (120 - 100).
        lChaser.UpdateProgress(0, 0, 0);
        Host.Wait(0.2f);
        lChaser.UpdateProgress(100, 0, 0);
        Assert.Equal(20, lChaser.DisplayableScoreDifference);
        // A very negative score clears the displayed friend and fires hide.
        lChaser.UpdateProgress(-1000000000, 0, 0);
        Assert.Null(lChaser.DisplayableFriendChase);
        // Reaching 130 passes Ben Ek's 120, which fires passed and then hide.
        lChaser.UpdateProgress(130, 0, 0);
        Assert.Equal("Ben Ek", lChaser.LastFriendBeaten.DisplayName);
        Assert.Equal(new string[] { "hide", "show Ben Ek", "hide", "passed Ben Ek", "hide" }, lEvents.ToArray());

        // When the first fetch fails offline, the chaser never shows a friend, even after the
        // network returns. Three updates therefore record only two hide events.
        Environment.SetEnvironmentVariable("FUZZNET_OFFLINE", "1");
        lEvents.Clear();
        lChaser = Watch(new FriendChaser(), lEvents);
        lChaser.UpdateProgress(0, 0, 0);
        Host.Wait(0.2f);
        Environment.SetEnvironmentVariable("FUZZNET_OFFLINE", null);
        lChaser.UpdateProgress(0, 0, 0);
        Host.Wait(0.2f);
        lChaser.UpdateProgress(0, 0, 0);
        Assert.Equal(new string[] { "hide", "hide" }, lEvents.ToArray());
    }

    [Fact]
    public void ChallengerIsChasedBeforeTheFriends()
    {
        Host.StartToMainMenu();
        FriendChallenge lChallenge = new FriendChallenge() { Challenger = new UserInfo() { DisplayName = "Rita" }, Result = 50, LeaderboardType = "BestScore" };
        List<string> lEvents = new List<string>();
        FriendChaser lChaser = Watch(new FriendChallengeChaser(lChallenge), lEvents);
        // The challenger Rita, at 50, is chased before any friend; at 10 the difference is 40.
        lChaser.UpdateProgress(0, 0, 0);
        lChaser.UpdateProgress(10, 0, 0);
        Assert.Equal(40, lChaser.DisplayableScoreDifference);
        // Crossing 50 fires passed Rita and hide, and the repeated 60 adds one more hide. After
        // 0.2 s for the friends fetch, 70 shows Ben Ek.
        lChaser.UpdateProgress(60, 0, 0);
        lChaser.UpdateProgress(60, 0, 0);
        Host.Wait(0.2f);
        lChaser.UpdateProgress(70, 0, 0);
        Assert.Equal(new string[] { "hide", "show Rita", "passed Rita", "hide", "hide", "show Ben Ek" }, lEvents.ToArray());

        // Only the BestScore leaderboard type is accepted; any other type makes the constructor
        // throw.
        lChallenge.LeaderboardType = "BestJumps";
        Assert.Throws<ArgumentException>(() => new FriendChallengeChaser(lChallenge));
    }

    [Theory]
    [InlineData("Platinum", "Kim", false, "Kim", "RGBA(0.900, 0.900, 0.900, 1.000)")]
    [InlineData("Gold", null, true, "Me", "RGBA(1.000, 0.843, 0.000, 1.000)")]
    [InlineData("Silver", null, false, null, "RGBA(0.650, 0.650, 0.650, 1.000)")]
    [InlineData("Bronze", "Kim", true, "Kim", "RGBA(0.804, 0.498, 0.196, 1.000)")]
    [InlineData(null, null, true, "Me", null)]
    public void TileShowsMedalColourAndMe(string lMedal, string lName, bool lIsMe, string lShown, string lColour)
    {
        Host.StartToMainMenu();
        // A null medal builds a plain LeaderboardEntry, which shows no award. The name shown is
        // DisplayName when set, Me when it is null and IsMe is true, and null otherwise.
        LeaderboardEntry lEntry = lMedal == null ? new LeaderboardEntry() : new DecoratedLeaderboardEntry() { MedalType = lMedal };
        lEntry.User = new UserInfo() { DisplayName = lName };
        lEntry.IsMe = lIsMe;
        // The scene's template tile is copied, so the template itself is left unchanged.
        LeaderboardTile lTile = UnityEngine.Object.Instantiate(Scene.Find("UI/FriendsLeaderboard/Friends/Template")).GetComponent<LeaderboardTile>();
        lTile.Init(lEntry, "1", Color.white, Color.white, Color.black, Color.black);
        Assert.Equal(lShown, lTile.m_PlayerName.text);
        Assert.Equal(lColour != null, lTile.m_Award.gameObject.activeSelf);
        if (lColour != null)
        {
            Assert.Equal(lColour, lTile.m_Award.color.ToString());
        }
    }

    [Fact]
    public void BubbleSortPutsHighestFirstAndKeepsTies()
    {
        // Needs no scene. Scores 5, 9, 1, 9 sort to 9, 9, 5, 1, and Assert.Same checks that the 9
        // from index 1 stays ahead of the one from index 3, so equal scores keep their input
        // order.
        LeaderboardEntry[] lEntries = new LeaderboardEntry[4];
        int[] lScores = { 5, 9, 1, 9 };
        for (int i = 0; i < 4; i++)
        {
            lEntries[i] = new LeaderboardEntry() { Score = lScores[i] };
        }
        LeaderboardEntry lFirstNine = lEntries[1];
        LeaderboardEntry[] lSorted = LeaderboardHelper.DescendingBubbleSortByResultValue(lEntries);
        Assert.Equal(new int[] { 9, 9, 5, 1 }, Array.ConvertAll(lSorted, e => e.Score));
        Assert.Same(lFirstNine, lSorted[0]);
    }
}
