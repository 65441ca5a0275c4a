/*
 * Starts the game through Host and checks the boot sequence: loading reports progress from 0% to
 * 100% in order and then hands over to the main menu. It also checks that the tutorial flag is
 * read from the settings. Finally, a notification choice made while loading is stored without
 * registering for push notifications.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void LoadingReportsProgressAndEndsOnTheMainMenu()
    {
        Host.Start();
        Assert.Equal(GameController.State.Loading, GameController.Instance.state);
        Assert.True(UISingletonScreen<LoadingScreen>.Instance.IsScreenActive);

        // The state checks above run right after Start; the five-second wait then lets loading
        // finish before the main menu is checked.
        Host.Wait(5f);

        Assert.Contains("[LoadingScreen] Progress 0%", Host.Log);
        Assert.Contains("[LoadingScreen] Progress 100%", Host.Log);
        Assert.True(Host.Log.IndexOf("Progress 0%") < Host.Log.IndexOf("Progress 100%"));
        Assert.Equal(GameController.State.MainMenu, GameController.Instance.state);
        Assert.False(GameController.Instance.isLoading);
        Assert.False(UISingletonScreen<LoadingScreen>.Instance.IsScreenActive);
        Assert.Same(UISingletonScreen<MainMenuScreen>.Instance, UIScreen.TopScreen);
        Assert.Contains("Loaded Tutorial Complete state: false", Host.Log);
    }

    [Fact]
    public void TutorialFlagIsReadFromTheSettings()
    {
        Host.StartAfterTutorial(false);

        Assert.True(GameController.Instance.tutorialComplete);
        Assert.Contains("Loaded Tutorial Complete state: true", Host.Log);
    }

    [Fact]
    public void NotificationSettingIsStoredWhenSetBeforeItIsRead()
    {
        Host.Start();
        // Set immediately after Start, before the setting is read, to show that an early value is
        // stored and not overwritten by loading.
        GameController.Instance.UserNotificationsEnabled = false;
        Host.Wait(1f);

        bool lEnabled;
        Assert.True(User.Instance.GetSetting("UserNotifications", out lEnabled));
        Assert.False(lEnabled);
        Assert.DoesNotContain("Registered for push notifications", Host.Log);
    }
}
