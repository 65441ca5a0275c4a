/*
 * Plays whole runs through GameController: intro, endless, boss, death, save-me, the results
 * screens and back to the menu. Play steps frames while keeping invincibility active and can stop
 * early at a target state. RunToResults adds a crash and a declined save-me and returns the HUD
 * score read before the crash. Tests seed settings through User.Instance before a run, read them
 * back with Host.Setting and check the best score in the server state file. The last tests call
 * screens and the controller directly.
 */
using System;
using UnityEngine;
using Xunit;

public class RunTests
{
    static GameController Game { get { return GameController.Instance; } }

    /// <summary>
    /// Every screen used here is a singleton reached through UISingletonScreen&lt;T&gt;.
    /// </summary>
    static T Screen<T>() where T : class
    {
        return UISingletonScreen<T>.Instance;
    }

    static void Tap(string lPath)
    {
        Scene.Find(lPath).SendMessage("OnClick");
        Host.Step();
    }

    /// <summary>
    /// Runs frames until the state is reached or the time is up; the invincibility pickup stands in
    /// for the player's dodging.
    /// </summary>
    static void Play(float lSeconds, GameController.State lUntil = GameController.State.Null)
    {
        // With the default State.Null target, the loop runs for the full time unless the state
        // becomes Null.
        for (float t = 0f; t < lSeconds && Game.state != lUntil; t += Host.Frame)
        {
            if (!PickupManager.Instance.IsActive(ePickups.Invincibility))
            {
                PickupManager.Instance.Collect(ePickups.Invincibility);
            }
            Host.Step();
        }
    }

    /// <summary>
    /// From the main menu: a run of lSeconds in Endless, a crash, the save-me declined.
    /// </summary>
    static int RunToResults(float lSeconds)
    {
        Screen<MainMenuScreen>().OnStartPressed();
        // Waits at most 10 s for the intro to reach Endless, and only then times lSeconds of play.
        Play(10f, GameController.State.Endless);
        Play(lSeconds);
        // The score is read before Death so it can be compared with the results screens.
        int lScore = Screen<HUDEndlessPage>().Score;
        Game.Death();
        // The 2.5 s cover the death cutscene, so Decline is tapped on save-me.
        Host.Wait(2.5f);
        Tap("UI/SaveMe/Decline");
        Host.Step();
        Assert.Equal(GameController.State.Result, Game.state);
        return lScore;
    }

    [Fact]
    public void ARunGoesFromTheMainMenuThroughTheBossToDeath()
    {
        Host.StartToMainMenu();
        Game.tutorialComplete = true;
        Screen<MainMenuScreen>().OnStartPressed();
        Assert.Equal(GameController.State.Intro, Game.state);
        Assert.Contains("[Music] Playing None", Host.Log);
        Play(10f, GameController.State.Endless);
        Assert.Contains("[GameController] StartEndless", Host.Log);

        HugoController lHugo = HugoController.Instance;
        Play(3f);
        float lDistance = UI.Instance.m_Distance;
        float lStats = Game.stats.endlessDistanceSinceTutorial;
        Play(3f);
        // After 6 s in Endless, the player follows the track's target velocity at above 15 and
        // still accelerating. Distance and stats each grew by more than 40 over the last 3 s.
        Assert.Equal(Game.endlessTrackController.GetHugoTargetVelocity(), lHugo.TargetVelocity);
        Assert.True(lHugo.CurrentVelocity > 15f && lHugo.CurrentVelocityDelta > 0f);
        Assert.True(UI.Instance.m_Distance > lDistance + 40f);
        Assert.True(Game.stats.endlessDistanceSinceTutorial > lStats + 40f && Game.stats.distanceInTheme > 0f);
        Assert.Equal(Screen<HUDEndlessPage>().Score + "m", Host.Text("UI/HUDEndless/Distance"));
        Assert.Equal("5", Host.Text("UI/HUDEndless/Coins"));
        Assert.False(Scene.Find("World/IntroRoot").activeSelf);

        // StartBoss disables the track. Play stops as soon as the state is Endless again, waiting
        // at most 60 s, and the track is active again after the battle.
        Game.StartBoss();
        Assert.Equal(HugoController.eState.Boss, lHugo.HugoState);
        Assert.False(Game.endlessTrackController.gameObject.activeSelf);
        Assert.Contains("[EffectsManager] Boss", Host.Log);
        Play(60f, GameController.State.Endless);
        Assert.Equal(GameController.State.Endless, Game.state);
        Assert.Contains("[Scylla] Battle over", Host.Log);
        Assert.True(Game.endlessTrackController.gameObject.activeSelf);

        // First death: the cutscene plays, then the gem tutorial appears with time stopped.
        // Backing out grants 5 gems and shows save-me, where Continue spends 1 gem and resumes
        // Endless.
        Game.Death();
        Assert.Same(Screen<DeathCutsceneScreen>(), UIScreen.TopScreen);
        Assert.True(CutsceneManager.Instance.IsPlaying);
        Host.Wait(2.5f);
        Assert.Same(Screen<GemTutorial>(), UIScreen.TopScreen);
        Assert.Equal(0f, Time.timeScale);
        Host.Back();
        Assert.Equal(5, Host.Setting("Currency_Gems"));
        Assert.Same(Screen<SaveMeScreen>(), UIScreen.TopScreen);
        Tap("UI/SaveMe/Continue");
        Assert.Equal(4, Host.Setting("Currency_Gems"));
        Assert.Equal(GameController.State.Endless, Game.state);

        // The second death gets no input, and after 8 s the state is Result with the score screen
        // on top.
        Game.Death();
        Host.Wait(8f);
        Assert.Equal(GameController.State.Result, Game.state);
        Assert.Same(Screen<ScoreEndFlow>(), UIScreen.TopScreen);
    }

    [Fact]
    public void TheEndFlowShowsGoalsBossUnlockAndScoreThenReturnsToTheMenu()
    {
        Host.StartToMainMenu();
        // Seeds 3 gems and a best score of 100 for the 30 s run to beat. ScoreProgress.Score
        // starts at 4900, and the bar is shown as complete after this run. The day's word is also
        // completed so the boss unlock screen is due.
        User.Instance.SetSetting("Currency_Gems", 3);
        User.Instance.SetSetting("BestScore", 100);
        User.Instance.SetSetting("ScoreProgress.Score", 4900);
        while (!LetterPickupManager.Instance.TodayComplete)
        {
            LetterPickupManager.Instance.CollectLetter();
        }
        int lScore = RunToResults(30f);

        // The screens come in order: goals, then boss unlock, then score. Missions.Score reaches 2
        // during the 4 s animation, and tapping clears the completed list.
        Assert.Same(Screen<GoalsEndScreen>(), UIScreen.TopScreen);
        Assert.Single(MissionManager.Instance.GetCompletedLastRun());
        Host.Wait(4f);
        Assert.Equal(2, Host.Setting("Missions.Score"));
        Tap("UI/GoalsEndScreen/FullScreen");
        Assert.Empty(MissionManager.Instance.GetCompletedLastRun());

        Host.Step();
        Assert.Same(Screen<BossUnlockEndScreen>(), UIScreen.TopScreen);
        Host.Wait(1f);
        Assert.True(Scylla.Instance.m_ScyllaSub.gameObject.activeSelf);
        Assert.Equal(LetterPickupManager.Instance.CurrentWord, Host.Text("UI/BossUnlockEndScreen/Word/Label"));
        Tap("UI/BossUnlockEndScreen/FullScreen");

        Host.Step();
        Assert.Same(Screen<ScoreEndFlow>(), UIScreen.TopScreen);
        // The score counts up from 0 to the run score over 4 s, and the new best is saved both
        // locally and on the server.
        Assert.Equal("0", Host.Text("UI/ScoreEndFlow/Score/Value"));
        Host.Wait(4f);
        Assert.Equal(lScore.ToString(), Host.Text("UI/ScoreEndFlow/Score/Value"));
        Assert.True(Scene.Find("UI/ScoreEndFlow/Score/HighScore").activeSelf);
        Assert.Equal(lScore, Host.Setting("BestScore"));
        Assert.Equal(5, Host.Setting("Currency_Coins"));
        Assert.Contains("\"Scores\":{\"BestScore\":" + lScore + "}", Host.ServerText());

        // The purchase tutorial opens over the results. Backing out shows the completed score
        // progress, whose Collect opens a mystery box and moves to level 1 with a score of 0.
        Assert.True(Screen<PurchaseTutorial>().IsScreenActive);
        Host.Back();
        Assert.True(Scene.Find("UI/ScoreProgress_Complete").activeSelf);
        Tap("UI/ScoreProgress_Complete/Collect");
        Assert.Same(Screen<MysteryBoxRewardsPage>(), UIScreen.TopScreen);
        Assert.Equal(1, Host.Setting("ScoreProgress.Level"));
        Assert.Equal(0, Host.Setting("ScoreProgress.Score"));
        Host.Back();

        Tap("UI/ScoreEndFlow/Bottom/Buttons/Continue");
        Host.Wait(2f);
        Assert.Equal(GameController.State.MainMenu, Game.state);
        Assert.True(Screen<MainMenuScreen>().IsScreenActive);
        Assert.Equal(1, Host.Setting("ResultsPageCounter"));

        int lBest = lScore;
        // A 1 s run does not beat the best, so the high score marker stays hidden and the server
        // keeps the old best. Its score becomes the score progress, and calling ShowMenu again
        // does not add it twice.
        lScore = RunToResults(1f);
        Host.Wait(3f);
        Assert.Same(Screen<ScoreEndFlow>(), UIScreen.TopScreen);
        Assert.Equal(lScore.ToString(), Host.Text("UI/ScoreEndFlow/Score/Value"));
        Assert.False(Scene.Find("UI/ScoreEndFlow/Score/HighScore").activeSelf);
        Assert.Equal(lBest, Host.Setting("BestScore"));
        Assert.Contains("\"Scores\":{\"BestScore\":" + lBest + "}", Host.ServerText());
        Assert.Equal(0, Host.Setting("ResultsPageCounter"));
        Assert.Equal(lScore, Host.Setting("ScoreProgress.Score"));
        Screen<ScoreEndFlow>().ShowMenu();
        Assert.Equal(lScore, Host.Setting("ScoreProgress.Score"));
        // Restart from the results goes straight to Intro.
        Tap("UI/ScoreEndFlow/Bottom/Buttons/Restart");
        Assert.Equal(GameController.State.Intro, Game.state);
    }

    [Theory]
    [InlineData(0.75f)]
    [InlineData(3.75f)]
    [InlineData(4.75f)]
    public void SkippingTheGoalsWhileABallFliesOrACardSlidesAwardsEachMissionOnce(float lSkipAfter)
    {
        Host.StartToMainMenu();
        User.Instance.SetSetting("Currency_Gems", 3);
        // Seeds two missions with counters already set. Each skip delay lands at a different point
        // in the goals animation, and every case must end at 4 mission points and 8 gems.
        User.Instance.SetSetting("Missions.Active", "score_run_rare,coins_total_1");
        User.Instance.SetSetting("Missions.Counter.score_run_rare", 8000f);
        User.Instance.SetSetting("Missions.Counter.coins_total_1", 200f);
        RunToResults(1f);
        Assert.Same(Screen<GoalsEndScreen>(), UIScreen.TopScreen);
        Tap("UI/GoalsEndScreen/FullScreen");
        Host.Wait(lSkipAfter);
        Tap("UI/GoalsEndScreen/FullScreen");
        Host.Wait(2f);
        Assert.Equal(4, Host.Setting("Missions.Score"));
        Assert.Equal(8, Host.Setting("Currency_Gems"));
    }

    [Fact]
    public void AnOfflineRunEndsOnItsResultsWithTheScoreProgressBar()
    {
        // Start rather than Load, so the network is off before the 5 s of loading; the device's
        // saved settings hold 3 gems.
        Host.Start(null, Host.NewDevice("Currency_Gems\ti\t3"));
        Environment.SetEnvironmentVariable("FUZZNET_OFFLINE", "1");
        Host.Wait(5f);
        RunToResults(1f);
        Host.Wait(3f);
        Assert.True(Screen<ScoreEndFlow>().IsScreenActive);
        Assert.True(Scene.Find("UI/ScoreProgress_Normal").activeSelf);
        // Any exception in the log fails the test.
        Assert.DoesNotContain("Exception", Host.Log);
    }

    [Fact]
    public void TheBossUnlockIsNeededOnceTheDaysWordIsComplete()
    {
        Host.StartToMainMenu();
        BossUnlockEndScreen lScreen = Screen<BossUnlockEndScreen>();
        // NeedToShow is false until the day's word is complete, then true for one call only.
        Assert.False(lScreen.NeedToShow());
        while (!LetterPickupManager.Instance.TodayComplete)
        {
            LetterPickupManager.Instance.CollectLetter();
        }
        Assert.True(lScreen.NeedToShow());
        Assert.False(lScreen.NeedToShow());
    }

    [Fact]
    public void ScoreProgressStaysOnTheLastLevel()
    {
        Host.StartToMainMenu();
        // Level 9 shows the tier 3 chest; collecting at level 3 leaves the level at 3.
        User.Instance.SetSetting("ScoreProgress.Level", 9);
        Screen<ScoreEndFlow>().ShowMenu();
        Assert.Equal("MysteryBox_Tier3", Scene.Find("UI/ScoreProgress_Normal/Chest").GetComponent<UISprite>().spriteName);
        User.Instance.SetSetting("ScoreProgress.Level", 3);
        Screen<ScoreEndFlow>().CollectScoreProgressPrize();
        Assert.Equal(3, Host.Setting("ScoreProgress.Level"));
    }

    [Fact]
    public void ARepeatedStateIsIgnoredAndCloudSyncingStartsOnlyFromTheMenuOrResults()
    {
        Host.StartToMainMenu();
        int lBegun = 0;
        // Counts begin-state events: MainMenu(false) while already on the menu fires none, and
        // MainMenu(true) fires one.
        Game.OnDidBeginState += (lOld, lNew) => { lBegun++; };
        Game.MainMenu(false);
        Assert.Equal(0, lBegun);
        Game.MainMenu(true);
        Assert.Equal(1, lBegun);

        // Cloud sync started from the menu enters CloudSyncing and shows its screen. Started from
        // the intro, StartCloudSync throws NotImplementedException.
        Game.StartCloudSync(new CloudSyncScreens.SyncApplyDownloadedDataState());
        Assert.Equal(GameController.State.CloudSyncing, Game.state);
        Assert.True(Screen<CloudSyncScreens.CloudSynchronisingScreen>().IsScreenActive);
        Game.EndCloudSync();
        Game.GameIntro();
        Assert.Throws<NotImplementedException>(() => Game.StartCloudSync(new CloudSyncScreens.SyncApplyDownloadedDataState()));
    }
}
