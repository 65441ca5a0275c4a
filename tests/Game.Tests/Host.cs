using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: Host.RemoveFolders]

/// <summary>
/// Drives the game as the host does: a fresh device (persistent path) and server folder, the scene built
/// through example/Scene.cs, frames of 1/30 s. Captures what the game prints.
/// </summary>
public static class Host
{
    public const float Frame = 1.0f / 30.0f;

    static StringWriter s_Log;

    public static string Log { get { return s_Log.ToString(); } }

    // The folders that a test makes, removed when it ends.
    static readonly string s_Folders = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class RemoveFoldersAttribute : Xunit.Sdk.BeforeAfterTestAttribute
    {
        public override void After(System.Reflection.MethodInfo lTest)
        {
            if (Directory.Exists(s_Folders))
            {
                Directory.Delete(s_Folders, true);
            }
        }
    }

    /// <summary>
    /// A new device on a new server; returns the server folder so a second device can share it.
    /// </summary>
    public static string Start(string lServerFolder = null, string lDevice = null)
    {
        if (lServerFolder == null)
        {
            lServerFolder = NewFolder();
        }
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", lDevice ?? NewFolder());
        Environment.SetEnvironmentVariable("FUZZNET_STANDIN_DATA", lServerFolder);
        Environment.SetEnvironmentVariable("FUZZNET_OFFLINE", null);
        Environment.SetEnvironmentVariable("FACEBOOK_STANDIN_USER", null);
        s_Log = new StringWriter();
        Console.SetOut(s_Log);
        Engine.Reset();
        Scene.Build();
        Step();
        return lServerFolder;
    }

    /// <summary>
    /// Start, then the 5 s that loading takes.
    /// </summary>
    public static string Load(string lServerFolder = null, string lDevice = null)
    {
        lServerFolder = Start(lServerFolder, lDevice);
        Wait(5f);
        return lServerFolder;
    }

    public static string Device
    {
        get { return Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH"); }
    }

    /// <summary>
    /// A new device whose saved settings hold these lines ("key\ti\t7000").
    /// </summary>
    public static string NewDevice(params string[] lSettings)
    {
        string lDevice = NewFolder();
        File.WriteAllLines(Path.Combine(lDevice, "PlayerPrefs.txt"), lSettings);
        return lDevice;
    }

    public static string NewFolder()
    {
        string lFolder = Path.Combine(s_Folders, Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(lFolder);
        return lFolder;
    }

    public static void Step()
    {
        Engine.Step(Frame);
    }

    public static void Wait(float lSeconds)
    {
        for (float t = 0f; t < lSeconds; t += Frame)
        {
            Engine.Step(Frame);
        }
    }

    /// <summary>
    /// Starts and waits until loading has ended on the main menu.
    /// </summary>
    public static void StartToMainMenu()
    {
        Load();
        Assert.Equal(GameController.State.MainMenu, GameController.Instance.state);
    }

    /// <summary>
    /// A device whose tutorial was done in an earlier run, so MessageManager shows messages from the start.
    /// </summary>
    public static void StartAfterTutorial(bool lOffline)
    {
        string lServer = Load();
        User.Instance.SetSetting("TutorialComplete", true);
        PlayerPrefs.Save();
        Start(lServer, Device);
        Environment.SetEnvironmentVariable("FUZZNET_OFFLINE", lOffline ? "1" : null);
        Wait(5f);
    }

    public static string ServerText()
    {
        return File.ReadAllText(Path.Combine(Environment.GetEnvironmentVariable("FUZZNET_STANDIN_DATA"), "FuzzNetServerState.json"));
    }

    public static int Setting(string lKey)
    {
        int lValue;
        User.Instance.GetSetting(lKey, out lValue);
        return lValue;
    }

    public static string Text(string lPath)
    {
        return Scene.Find(lPath).GetComponent<UILabel>().text;
    }

    public static void Click(string lPath)
    {
        Scene.Find(lPath).SendMessage("OnClick");
        Wait(0.5f);
    }

    public static void Back()
    {
        Engine.PressKey(KeyCode.Escape);
        Step();
    }

    /// <summary>
    /// Backs out of the messages on top (offers the MessageManager queued) until the screen is on top.
    /// </summary>
    public static void BackTo(UIScreen lScreen)
    {
        for (int i = 0; i < 5 && UIScreen.TopScreen != lScreen; i++)
        {
            Back();
            Wait(0.5f);
        }
        Assert.Same(lScreen, UIScreen.TopScreen);
    }
}
