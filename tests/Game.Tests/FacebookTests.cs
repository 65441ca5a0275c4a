/*
 * Checks the Facebook login flow: linking through the upsell message, the reward, logging out from
 * settings, switching accounts across devices, cancel and error paths, and the queue of login
 * operations. Server reads part of the server state as JSON, Until plays frame by frame while
 * answering cloud screens and backing out of others, and LoginFromUpsell and LogOutFromSettings
 * perform the UI steps. Environment variables set by the tests choose the login outcome and take
 * the network offline, and each test clears them again where later steps need the defaults.
 */
using System;
using System.Text.Json;
using UnityEngine;
using Xunit;

public class FacebookTests
{
    static JsonElement Server(string lPart)
    {
        // The whole server text is parsed on each call, so every read sees the latest saved state;
        // a missing part makes GetProperty throw.
        return JsonDocument.Parse(Host.ServerText()).RootElement.GetProperty(lPart);
    }

    /// <summary>
    /// Plays on until lDone: messages on top are backed out of, and a save met on the shared account is taken.
    /// </summary>
    static void Until(Func<bool> lDone)
    {
        // The 600-frame cap bounds the loop, and the final assertion fails if lDone never became
        // true. The main menu and the synchronising screen are left alone because they are
        // expected states, not messages to back out of.
        for (int i = 0; i < 600 && !lDone(); i++)
        {
            UIScreen lTop = UIScreen.TopScreen;
            if (lTop is CloudConflictScreen)
            {
                lTop.SendMessage("UseCloud_Callback");
            }
            else if (lTop is CloudSyncRequiredScreen)
            {
                lTop.SendMessage("DismissedCallback");
            }
            else if (lTop != null && !(lTop is MainMenuScreen) && !(lTop is CloudSyncScreens.CloudSynchronisingScreen))
            {
                Engine.PressKey(KeyCode.Escape);
            }
            Host.Step();
        }
        Assert.True(lDone());
    }

    static void ToTheMainMenu()
    {
        // Requires both the main menu on top and no pending cloud action, so a conflict still
        // being processed keeps the loop going.
        Until(delegate() { return UIScreen.TopScreen is MainMenuScreen && User.Instance.CloudActionRequired == eCloudActionRequired.None; });
    }

    /// <summary>
    /// The upsell comes as a message; its Login is tapped.
    /// </summary>
    static void LoginFromUpsell()
    {
        // Marks the tutorial complete before creating the upsell message, which the wait below
        // then expects to reach the top.
        MessageScreens.MessageManager.Instance.SetTutorialComplete(true);
        MessageScreens.MessageManager.Instance.CreateMessage("FacebookUpsell");
        Until(delegate() { return UIScreen.TopScreen == FacebookUpsell.Instance; });
        Scene.Find("UI/FacebookUpsell/Login").SendMessage("OnClick");
        Host.Wait(2f);
    }

    static void LogOutFromSettings()
    {
        PauseMenu.Instance.PauseMenuSettingsCallback();
        // Opens settings through the pause menu's callback and taps logout, then allows a second
        // for it to take effect.
        Scene.Find("UI/Settings/FacebookLogout").SendMessage("OnClick");
        Host.Wait(1f);
    }

    [Fact]
    public void UpsellLoginLinksTheAccountGrantsTheRewardOnceAndSettingsLogsOut()
    {
        Host.Load();
        // The best score set before linking must reach the linked account's Scores on the server.
        User.Instance.SetSetting("BestScore", 1234);
        int lCoins = Host.Setting("Currency_Coins");
        // The connection goes down and up again: a second restore, yet one restore callback hears the login.
        Environment.SetEnvironmentVariable("FUZZNET_OFFLINE", "1");
        Host.Step();
        Environment.SetEnvironmentVariable("FUZZNET_OFFLINE", null);
        Host.Wait(1f);

        LoginFromUpsell();
        // Splitting the log after FB.Login on the callback text gives one piece more than the
        // number of matches, so 2 means exactly one restore callback after the login.
        Assert.Equal(2, Host.Log.Substring(Host.Log.IndexOf("FB.Login called")).Split("RestoreFacebookSession callback").Length);

        // The server's link for id 1001 names the account, which the device must now use as its
        // account identifier.
        string lAccount = Server("FacebookLinks").GetProperty("1001").GetString();
        Assert.Equal(1234, Server("Accounts").GetProperty(lAccount).GetProperty("Scores").GetProperty("BestScore").GetInt32());
        Assert.Equal(lAccount, PlayerPrefs.GetString("FuzzNetAccountIdentifier"));
        Assert.Equal("1001", PlayerPrefs.GetString("FacebookUserId"));
        Assert.Equal("Alex Moor", PlayerPrefs.GetString("FacebookName"));
        Assert.Same(FacebookReward.Instance, UIScreen.TopScreen);
        // The reward offers 1000 coins. Escape collects them, and showing and hiding the reward
        // again must not pay a second time.
        Assert.Equal("1000", Host.Text("UI/FacebookReward/Grid/FacebookReward_kRewardCoins/Amount"));

        Engine.PressKey(KeyCode.Escape);
        Host.Wait(1f);
        Assert.Equal(lCoins + 1000, Host.Setting("Currency_Coins"));
        Assert.False(FacebookUpsell.Instance.IsScreenActive);
        Assert.True(GameController.Instance.hasFBLoggedInEver);
        FacebookReward.Instance.ShowMenu();
        FacebookReward.Instance.HideMenu();
        Assert.Equal(lCoins + 1000, Host.Setting("Currency_Coins"));

        // Logging out sets the id to "none", keeps the old id as the previous one, ends the SDK
        // session and removes the server link.
        LogOutFromSettings();
        JsonElement lLinkedAccount;
        Assert.Equal("none", PlayerPrefs.GetString("FacebookUserId"));
        Assert.Equal("1001", PlayerPrefs.GetString("PreviousFacebookUserId"));
        Assert.False(FB.IsLoggedIn);
        Assert.False(Server("FacebookLinks").TryGetProperty("1001", out lLinkedAccount));
    }

    [Fact]
    public void LoggingInAsAnotherIdAndSayingYesSwitchesToThatAccountsSave()
    {
        string lServer = Host.Load();
        string lDevice = Host.Device;
        LoginFromUpsell();
        ToTheMainMenu();

        // A second device takes the account's save, signs in as 1002 (linked to a new account) and earns coins there.
        Host.Load(lServer);
        ToTheMainMenu();
        // The variable makes the next login come back as id 1002.
        Environment.SetEnvironmentVariable("FACEBOOK_STANDIN_USER", "1002");
        LoginFromUpsell();
        ToTheMainMenu();
        User.Instance.SetSettingCloud("Currency_Coins", 777);
        User.Instance.CloudSyncForce();
        Host.Wait(1f);
        int lOtherCoins = Host.Setting("Currency_Coins");
        string lOtherAccount = Server("FacebookLinks").GetProperty("1002").GetString();

        // The first device again: the SDK still holds 1001, which is restored when the connection comes up.
        Host.Load(lServer, lDevice);
        ToTheMainMenu();
        Assert.True(FacebookLoginManager.Instance.IsLoggedIn());
        // Device A still has its own save, not device B's coins.
        Assert.NotEqual(lOtherCoins, Host.Setting("Currency_Coins"));
        LogOutFromSettings();
        // After logging out, a login as 1002 on a device holding 1001's account must ask before
        // switching.
        Environment.SetEnvironmentVariable("FACEBOOK_STANDIN_USER", "1002");
        LoginFromUpsell();

        Assert.Same(Message.Instance, UIScreen.TopScreen);
        Assert.Equal("Switch account?", Host.Text("UI/Message/ManagedLabel MessageTitle"));
        Scene.Find("UI/Message/YesNo/Yes").SendMessage("OnClick");
        // Yes loads the other account's save; after the wait, the coins, account identifier and id
        // must all be 1002's.
        Host.Wait(5f);

        Assert.Contains("[User] Account switch completed successfully", Host.Log);
        Assert.Equal(lOtherCoins, Host.Setting("Currency_Coins"));
        Assert.Equal(lOtherAccount, PlayerPrefs.GetString("FuzzNetAccountIdentifier"));
        Assert.Equal("1002", PlayerPrefs.GetString("FacebookUserId"));
        Assert.Equal(GameController.State.MainMenu, GameController.Instance.state);
    }

    [Fact]
    public void CancelEndsQuietlyAndAnErrorShowsTheMessageAndEndsTheLogin()
    {
        Host.Load();
        // With "cancel", the login ends with the upsell still on top, no wait panel, no SDK
        // session and no server link.
        Environment.SetEnvironmentVariable("FACEBOOK_STANDIN_USER", "cancel");
        LoginFromUpsell();
        Assert.Same(FacebookUpsell.Instance, UIScreen.TopScreen);
        Assert.False(Scene.Find("UI/WaitPanel").activeSelf);
        Assert.False(FB.IsLoggedIn);
        Assert.DoesNotContain("FacebookLinks", Host.ServerText());

        // With "error", the failure message is shown, and OK returns to the upsell.
        Environment.SetEnvironmentVariable("FACEBOOK_STANDIN_USER", "error");
        Host.Click("UI/FacebookUpsell/Login");
        Assert.Same(Message.Instance, UIScreen.TopScreen);
        Assert.Equal("Could not log in to Facebook. Please try again later.", Host.Text("UI/Message/ManagedLabel MessageMessage"));
        Host.Click("UI/Message/Simple/OK");
        Assert.Same(FacebookUpsell.Instance, UIScreen.TopScreen);

        // The server login fails: the same message, without the wait panel over it.
        Environment.SetEnvironmentVariable("FACEBOOK_STANDIN_USER", null);
        Environment.SetEnvironmentVariable("FUZZNET_OFFLINE", "1");
        Host.Click("UI/FacebookUpsell/Login");
        Assert.Same(Message.Instance, UIScreen.TopScreen);
        Assert.False(Scene.Find("UI/WaitPanel").activeSelf);
        Host.Click("UI/Message/Simple/OK");
        Environment.SetEnvironmentVariable("FUZZNET_OFFLINE", null);
        // Back online with the variable cleared, the same button completes the link as 1001.
        Host.Click("UI/FacebookUpsell/Login");
        Host.Wait(2f);
        Assert.Same(FacebookReward.Instance, UIScreen.TopScreen);
        Assert.Equal("1001", PlayerPrefs.GetString("FacebookUserId"));
    }

    [Fact]
    public void AnotherIdThanTheOneLoggedOutAsksAndNoEndsTheSdkSession()
    {
        Host.Load();
        // A previous id of 1002 that differs from the login's 1001 triggers the switch question;
        // No must end the SDK session and leave no account.
        PlayerPrefs.SetString("PreviousFacebookUserId", "1002");
        LoginFromUpsell();
        Assert.Equal("Switch account?", Host.Text("UI/Message/ManagedLabel MessageTitle"));
        Host.Click("UI/Message/YesNo/No");
        Assert.False(FB.IsLoggedIn);
        Assert.False(FacebookLoginManager.Instance.HasFacebookAccount());
    }

    [Theory]
    [InlineData(null, false)]
    [InlineData("none", false)]
    [InlineData("1001", true)]
    public void HasFacebookAccountIgnoresNone(string lUserId, bool lExpected)
    {
        Host.Start();
        // A null case leaves the id unset. Only a real id counts as an account, and the upsell is
        // ready exactly when there is none.
        if (lUserId != null)
        {
            PlayerPrefs.SetString("FacebookUserId", lUserId);
        }
        Assert.Equal(lExpected, FacebookLoginManager.Instance.HasFacebookAccount());
        Assert.Equal(!lExpected, FacebookUpsell.Instance.ReadyToDisplayMessage());
    }

    [Fact]
    public void OnlyTheFrontOperationRunsAndWaitCancelEndsItQuietly()
    {
        Host.StartToMainMenu();
        bool? lFirstResult = null;
        FacebookLoginOperation lFirst = new FacebookLoginOperation(delegate(bool lSuccess) { lFirstResult = lSuccess; });
        FacebookLoginOperation lSecond = new FacebookLoginOperation();
        // With two operations queued, after one step only the first has reached its Facebook
        // login, and the second is still None.
        GameController.Instance.BeginFacebookLogin(lFirst);
        GameController.Instance.BeginFacebookLogin(lSecond);
        Host.Step();
        Assert.Equal(FacebookLoginOperation.eState.FacebookLogin, lFirst.State);
        Assert.Equal(FacebookLoginOperation.eState.None, lSecond.State);

        // Cancel on the wait panel ends the first operation with false and shows no message, and
        // the second then leaves None.
        Scene.Find("UI/WaitPanel/Cancel").SendMessage("OnClick");
        Host.Step();
        Assert.False(lFirstResult.Value);
        Assert.Equal(FacebookLoginOperation.eState.Completed, lFirst.State);
        Assert.NotEqual(FacebookLoginOperation.eState.None, lSecond.State);
        Assert.False(Message.Instance.IsScreenActive);
    }

    [Fact]
    public void FacebookConnectedIsTrueOnlyTheFirstTime()
    {
        Host.StartToMainMenu();
        Assert.False(GameController.Instance.hasFBLoggedInEver);
        // FacebookConnected returns true only on the first call, which also sets
        // hasFBLoggedInEver, and false afterwards.
        Assert.True(GameController.Instance.FacebookConnected());
        Assert.False(GameController.Instance.FacebookConnected());
        Assert.True(GameController.Instance.hasFBLoggedInEver);
    }
}
