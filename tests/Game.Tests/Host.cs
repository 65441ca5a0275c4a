using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Drives the game as the host does: a fresh device (persistent path) and server folder, the scene built
/// through example/Scene.cs, frames of 1/30 s. Captures what the game prints.
/// </summary>
public static class Host
{
    public const float Frame = 1.0f / 30.0f;

    static StringWriter s_Log;

    public static string Log { get { return s_Log.ToString(); } }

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

    public static string NewFolder()
    {
        string lFolder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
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
        Start();
        Wait(5f);
        Assert.Equal(GameController.State.MainMenu, GameController.Instance.state);
    }
}
