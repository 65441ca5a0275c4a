// Stand-in for the Unity engine: inspector attributes, Time, Input, Screen, Application, Debug and the immediate-mode GUI.
using System;
using System.IO;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    public class HideInInspector : Attribute
    {
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    public sealed class RangeAttribute : Attribute
    {
        /// <summary>
        /// The bounds are dropped here, unlike Unity, which keeps them as the attribute's min and
        /// max fields.
        /// </summary>
        public RangeAttribute(float min, float max)
        {
        }
    }

    public sealed class MultilineAttribute : Attribute
    {
    }

    public sealed class ContextMenu : Attribute
    {
        public ContextMenu(string itemName)
        {
        }
    }

    public sealed class ExecuteInEditMode : Attribute
    {
    }

    // The clock runs only through Engine.Step.
    public static class Time
    {
        private static float s_TimeScale = 1f;

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value; }
        }

        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get; private set; }
        public static int frameCount { get; private set; }

        internal static void Advance(float lDeltaTime)
        {
            frameCount++;
            unscaledDeltaTime = lDeltaTime;
            deltaTime = lDeltaTime * timeScale;
            time += deltaTime;
            timeSinceLevelLoad += deltaTime;
            realtimeSinceStartup += lDeltaTime;
        }

        internal static void Reset()
        {
            timeScale = 1f;
            time = 0f;
            deltaTime = 0f;
            unscaledDeltaTime = 0f;
            realtimeSinceStartup = 0f;
            timeSinceLevelLoad = 0f;
            frameCount = 0;
        }
    }

    public enum KeyCode
    {
        Escape = 27,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276
    }

    // A key the host presses is down, and released, within the next frame.
    public sealed class Input
    {
        public static bool GetKeyUp(KeyCode key)
        {
            return Engine.s_Keys.Contains(key);
        }
    }

    public sealed class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public sealed class Screen
    {
        private static int s_SleepTimeout = SleepTimeout.SystemSetting;

        public static int sleepTimeout
        {
            get { return s_SleepTimeout; }
            set { s_SleepTimeout = value; }
        }
    }

    public class Application
    {
        private static int s_TargetFrameRate = -1;

        public static int targetFrameRate
        {
            get { return s_TargetFrameRate; }
            set { s_TargetFrameRate = value; }
        }

        /// <summary>
        /// This is always true here, unlike Unity, where it is false in edit mode.
        /// </summary>
        public static bool isPlaying
        {
            get { return true; }
        }

        public static string persistentDataPath
        {
            get
            {
                string lPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                return string.IsNullOrEmpty(lPath) ? Path.Combine(Path.GetTempPath(), "UnityStandIn") : lPath;
            }
        }

        /// <summary>
        /// The URL is only written to standard output here; Unity opens it.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("OpenURL: " + url);
        }
    }

    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message);
        }

        public static void LogWarning(object message)
        {
            Console.Out.WriteLine("Warning: " + message);
        }

        public static void LogError(object message)
        {
            Console.Out.WriteLine("Error: " + message);
        }

        public static void LogException(Exception exception)
        {
            Console.Out.WriteLine("Error: " + exception);
        }
    }

    // Nothing is drawn: buttons are never pressed.
    public class GUI
    {
        public static void DragWindow()
        {
        }
    }

    public class GUILayout
    {
        public static void Label(string text)
        {
        }

        public static void Space(float pixels)
        {
        }

        public static bool Button(string text)
        {
            return false;
        }
    }
}
