/*
 * Covers the pause menu, GameController's handling of application pause and resume, the Message
 * popup, and popups queued through MessageManager. Small helpers find objects under the UI root,
 * send a message and advance one frame, and count occurrences of a log line; Run starts a run and
 * waits for the Endless state. The pause menu is checked only after a paused frame and two resumed
 * frames, which PauseThenResume reproduces. Later tests start with Host.StartAfterTutorial, so
 * popups queued at startup appear and are backed out of with Host.BackTo.
 */
using System;
using System.Text.RegularExpressions;
using MessageScreens;
using UnityEngine;
using Xunit;

public class PauseMessageTests
{
    static bool Shown(string lPath)
    {
        // activeInHierarchy is false when any parent is inactive, so a child of a closed screen
        // reads as not shown.
        return Scene.Find("UI/" + lPath).activeInHierarchy;
    }

    static string Text(string lPath)
    {
        return Scene.Find("UI/" + lPath).GetComponent<UILabel>().text;
    }

    static void Call(string lPath, string lMethod)
    {
        Scene.Find("UI/" + lPath).SendMessage(lMethod);
        // One frame lets the screen react before the caller reads it.
        Host.Step();
    }

    static int Count(string lText)
    {
        // Escaping makes the text match literally; the count covers the whole log since
        // Host.Start.
        return Regex.Matches(Host.Log, Regex.Escape(lText)).Count;
    }

    static void Run()
    {
        Call("MainMenu", "OnStartPressed");
        // The 6 s cover the intro, after which the state must be Endless.
        Host.Wait(6f);
        Assert.Equal(GameController.State.Endless, GameController.Instance.state);
    }

    static void PauseThenResume()
    {
        Engine.SetApplicationPaused(true);
        Host.Step();
        Engine.SetApplicationPaused(false);
        Host.Step();
        Host.Step();
    }

    [Fact]
    public void PauseMenuFreezesTheRunAndRestartOrQuitAskFirst()
    {
        Host.StartToMainMenu();
        Run();
        // Kept so the test can check that leaving the pause menu restores the run's sleep timeout,
        // which the menu sets to the system setting.
        int lSleep = Screen.sleepTimeout;
        Engine.SetApplicationPaused(true);
        Host.Step();
        // Time stops on the paused frame itself, before the menu is checked.
        Assert.Equal(0f, Time.timeScale);
        Engine.SetApplicationPaused(false);
        Host.Step();
        Host.Step();

        Assert.Same(PauseMenu.Instance, UIScreen.TopScreen);
        Assert.False(Shown("HUDEndless"));
        Assert.True(Shown("PauseMenu/Pause/Daily/Timer"));
        Assert.False(Shown("PauseMenu/Pause/DailyUnavailable"));
        Assert.NotEmpty(Text("PauseMenu/Pause/Daily/Word/Label"));
        Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
        Assert.Equal(0f, Time.timeScale);
        // Back closes the menu and restores the time scale, the HUD and the saved sleep timeout.
        Host.Back();
        Assert.False(PauseMenu.Instance.IsScreenActive);
        Assert.True(Shown("HUDEndless"));
        Assert.Equal(1f, Time.timeScale);
        Assert.Equal(lSleep, Screen.sleepTimeout);

        PauseThenResume();
        // CloudActionRequired is set by reflection on UserBase<User>. While downloaded cloud data
        // is ready, Restart is hidden, and clearing the value shows it again on the next frame.
        typeof(UserBase<User>).GetProperty("CloudActionRequired").SetValue(User.Instance, eCloudActionRequired.DownloadedDataReady);
        Host.Step();
        Assert.False(Shown("PauseMenu/Pause/Restart"));
        typeof(UserBase<User>).GetProperty("CloudActionRequired").SetValue(User.Instance, eCloudActionRequired.None);
        Host.Step();
        Assert.True(Shown("PauseMenu/Pause/Restart"));
        // Restart asks first; the tick goes back to Intro, and 6 s later the run is Endless again
        // for the next pause.
        Call("PauseMenu", "PauseMenuRestartCallback");
        Assert.Equal("Restart", Text("Message/ManagedLabel MessageTitle"));
        Assert.True(Shown("Message/YesNo"));
        Call("Message", "OnTickPressed");
        Assert.Equal(GameController.State.Intro, GameController.Instance.state);
        Host.Wait(6f);

        PauseThenResume();
        // Quit also asks. The cross keeps the pause menu on top, and only the tick returns to the
        // main menu with time running.
        Call("PauseMenu", "PauseMenuExitCallback");
        Assert.Equal("Quit", Text("Message/ManagedLabel MessageTitle"));
        Call("Message", "OnCrossPressed");
        Assert.Same(PauseMenu.Instance, UIScreen.TopScreen);
        Host.Back();
        Assert.False(PauseMenu.Instance.IsScreenActive);
        PauseThenResume();
        Call("PauseMenu", "PauseMenuExitCallback");
        Call("Message", "OnTickPressed");
        Assert.Equal(GameController.State.MainMenu, GameController.Instance.state);
        Assert.Same(MainMenuScreen.Instance, UIScreen.TopScreen);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void PauseFlipsOnceSkipsOneResumeAndDropsAResumeDuringAnAdvert()
    {
        Host.StartToMainMenu();
        Run();
        // Two pause signals before one frame log System Paused only once.
        Engine.SetApplicationPaused(true);
        Engine.SetApplicationPaused(true);
        Host.Step();
        Assert.Equal(1, Count("System Paused"));
        Engine.SetApplicationPaused(false);
        Host.Step();
        Host.Back();

        // The flag makes exactly one resume skip the menu; the following pause and resume shows it
        // again.
        GameController.Instance.SkipPauseOnNextResume(true);
        PauseThenResume();
        Assert.False(PauseMenu.Instance.IsScreenActive);
        Assert.Equal(1f, Time.timeScale);
        PauseThenResume();
        Assert.True(PauseMenu.Instance.IsScreenActive);
        Host.Back();

        Engine.SetApplicationPaused(true);
        // A resume sent while the double-video advert plays leaves the pause menu closed. The next
        // resume adds one System Resume to the log and opens the menu.
        HugoAdverts.Instance.DisplayAdvert(HugoAdverts.AdSector.DOUBLE_VIDEO, null);
        Engine.SetApplicationPaused(false);
        Host.Step();
        Assert.Equal(3, Count("System Resume"));
        Assert.False(PauseMenu.Instance.IsScreenActive);
        Engine.SetApplicationPaused(false);
        Host.Step();
        Assert.Equal(4, Count("System Resume"));
        Assert.True(PauseMenu.Instance.IsScreenActive);
    }

    [Fact]
    public void MessagesShowTheirTextsAndBackActsAsOkOrNo()
    {
        Host.StartToMainMenu();
        string lRan = "";
        // The callback records whether the message was still active when it ran; the expected "ok"
        // shows that it ran after closing.
        Message.Instance.DisplaySimpleMessage("Title", "Text", delegate { lRan += Message.Instance.IsScreenActive ? "ok-shown " : "ok "; }, "Icon_Gem");
        Host.Step();
        Assert.Equal("Title", Text("Message/ManagedLabel MessageTitle"));
        Assert.Equal("Text", Text("Message/ManagedLabel MessageMessage"));
        Assert.True(Shown("Message/Simple"));
        Assert.False(Shown("Message/YesNo"));
        Assert.Equal("Icon_Gem", Message.Instance.m_MessageIcon.spriteName);
        Assert.True(Shown("Message/Icon"));
        // Back acts as OK on a simple message and as No on a yes/no message. The second yes/no has
        // no No callback, and the tick runs its yes, giving "ok no yes ".
        Host.Back();
        Assert.False(Message.Instance.IsScreenActive);

        Message.Instance.DisplayYesNoMessage("Sure?", "Really", delegate { lRan += "yes "; }, delegate { lRan += "no "; });
        Host.Step();
        Assert.True(Shown("Message/YesNo"));
        Assert.False(Shown("Message/Simple"));
        Assert.False(Shown("Message/Icon"));
        Host.Back();
        Message.Instance.DisplayYesNoMessage("Sure?", "Really", delegate { lRan += "yes "; });
        Call("Message", "OnTickPressed");
        Assert.Equal("ok no yes ", lRan);

        // The connection message fills in its title and text without a frame step.
        Message.Instance.DisplayConnectionRequired();
        Assert.Equal("You are offline", Text("Message/ManagedLabel MessageTitle"));
        Assert.StartsWith("This needs an internet connection", Text("Message/ManagedLabel MessageMessage"));
    }

    [Fact]
    public void UpdateNoticeShowsTheServerStringsAndOpensTheStore()
    {
        Host.StartAfterTutorial(false);
        // Online, the update popup queued at startup is reached by backing out of anything above
        // it. Its labels come from the server, and Update logs the store link through OpenURL.
        Host.BackTo(UpdateAvailablePopup.Instance);
        Assert.Equal("Update available", Text("UpdateAvailable/title"));
        Assert.Equal("Tap Update to visit the store.", Text("UpdateAvailable/content4"));
        Call("UpdateAvailable", "OnUpdateClicked");
        Assert.Contains("OpenURL: market://details?id=com.example.endlessrunner", Host.Log);

        Host.BackTo(MainMenuScreen.Instance);
        // Offline, a newly created UpdateAvailable message never rises above the main menu.
        Environment.SetEnvironmentVariable("FUZZNET_OFFLINE", "1");
        MessageManager.Instance.CreateMessage("UpdateAvailable");
        Host.Wait(1f);
        Assert.Same(MainMenuScreen.Instance, UIScreen.TopScreen);
    }

    [Fact]
    public void MessageWaitsWhileItsScreenIsNotReady()
    {
        // Started offline, the popup cannot fetch its strings and logs an error. It is still not
        // shown a second after the network returns.
        Host.StartAfterTutorial(true);
        Assert.Same(MainMenuScreen.Instance, UIScreen.TopScreen);
        MessageManager.Instance.CreateMessage("UpdateAvailable");
        Host.Wait(1f);
        Assert.Contains("[UpdateAvailablePopup]Error getting", Host.Log);
        Environment.SetEnvironmentVariable("FUZZNET_OFFLINE", null);
        Host.Wait(1f);
        Assert.Same(MainMenuScreen.Instance, UIScreen.TopScreen);
    }

    [Fact]
    public void RunEndShowsTheGemTutorialThenTheRatePrompt()
    {
        Host.StartAfterTutorial(false);
        Host.BackTo(MainMenuScreen.Instance);
        Run();
        // Death is sent to the GameController object; 3 s later the gem tutorial is on top with
        // time stopped.
        Scene.Find("GameController").SendMessage("Death");
        Host.Wait(3f);
        Assert.Same(GemTutorial.Instance, UIScreen.TopScreen);
        Assert.Equal(0f, Time.timeScale);
        // Backing out grants 5 gems and restarts time; 1.5 s into save-me, its countdown reads 4.
        Host.Back();
        int lGems;
        Assert.True(User.Instance.GetSetting("Currency_Gems", out lGems));
        Assert.Equal(5, lGems);
        Assert.Equal(1f, Time.timeScale);
        Host.Wait(1.5f);
        Assert.Equal("4", Text("SaveMe/Timer"));
        // Backing out of save-me and continuing the score flow leads to the rate prompt.
        Host.Back();
        Host.Wait(3f);
        Call("ScoreEndFlow", "ContinuePressed");
        Host.Wait(3f);
        Host.BackTo(RateMeScreen.Instance);

        Call("RateThisApp", "RateYesCallback");
        Host.Step();
        string lLog = Host.Log;
        Assert.Contains("[Metrics] Rate Yes=1", lLog);
        // InRange checks the order: Rate Close is logged after the OpenURL line and no later than
        // Rate Yes.
        Assert.InRange(lLog.IndexOf("[Metrics] Rate Close=1"), lLog.IndexOf("OpenURL: market://details?id=com.example.endlessrunner") + 1, lLog.IndexOf("[Metrics] Rate Yes=1"));
        Assert.False(RateMeScreen.Instance.IsScreenActive);

        CloudSyncRequiredScreen.Instance.ShowMenu();
        // Back does not close the cloud sync screen.
        Host.Back();
        Assert.Same(CloudSyncRequiredScreen.Instance, UIScreen.TopScreen);
    }

    [Theory]
    [InlineData("RateYesCallback", false)]
    [InlineData("RateNoCallback", false)]
    [InlineData("RateLaterCallback", true)]
    public void RatePromptIsNotAskedAgainOnceAnswered(string lAnswer, bool lAskedAgain)
    {
        Host.StartAfterTutorial(false);
        Host.BackTo(MainMenuScreen.Instance);
        // Each case runs on a fresh device; only Later lets the next RunEnded show the prompt
        // again.
        RateThisApp.RunEnded();
        Host.Step();
        Assert.Same(RateMeScreen.Instance, UIScreen.TopScreen);
        Call("RateThisApp", lAnswer);
        Host.Step();
        Assert.False(RateMeScreen.Instance.IsScreenActive);

        RateThisApp.RunEnded();
        Host.Step();
        Assert.Equal(lAskedAgain, RateMeScreen.Instance.IsScreenActive);
    }
}
