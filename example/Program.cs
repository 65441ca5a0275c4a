using System;
using System.Globalization;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The host: does the engine's part. Builds the scene, runs frames of 1/30 s and reads commands from
/// standard input, one a line (see the README).
/// </summary>
public static class Program
{
    const float k_FrameTime = 1.0f / 30.0f;

    public static void Main(string[] lArgs)
    {
        Engine.Reset();
        Scene.Build();
        Engine.Step(k_FrameTime);

        string lLine;
        while ((lLine = Console.ReadLine()) != null)
        {
            lLine = lLine.Trim();
            if (lLine.Length == 0 || lLine.StartsWith("#"))
            {
                continue;
            }
            Console.WriteLine("> " + lLine);
            if (lLine == "quit")
            {
                break;
            }
            try
            {
                Run(lLine);
            }
            catch (Exception lException)
            {
                Console.WriteLine("Error: " + lException);
            }
            Engine.Step(k_FrameTime);
        }
        PlayerPrefs.Save();
    }

    static void Run(string lLine)
    {
        string[] lWords = lLine.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        switch (lWords[0])
        {
            case "call":
                Call(Find(lWords[1]), lWords[2], lWords.Length > 3 ? string.Join(" ", lWords, 3, lWords.Length - 3) : null);
                break;
            case "click":
                Find(lWords[1]).SendMessage("OnClick");
                break;
            case "key":
                Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), lWords[1]));
                break;
            case "pause":
                Engine.SetApplicationPaused(true);
                break;
            case "resume":
                Engine.SetApplicationPaused(false);
                break;
            case "wait":
                int lFrames = (int)Math.Round(float.Parse(lWords[1], CultureInfo.InvariantCulture) / k_FrameTime);
                for (int i = 0; i < lFrames; i++)
                {
                    Engine.Step(k_FrameTime);
                }
                break;
            case "show":
                if (lWords.Length > 1)
                {
                    Show(Find(lWords[1]).transform, "");
                }
                else
                {
                    foreach (GameObject lRoot in Engine.GetRootGameObjects())
                    {
                        Show(lRoot.transform, "");
                    }
                }
                break;
            default:
                Console.WriteLine("Unknown command: " + lWords[0]);
                break;
        }
    }

    static GameObject Find(string lPath)
    {
        GameObject lObject = Scene.Find(lPath);
        if (lObject == null)
        {
            throw new ArgumentException("No object at " + lPath);
        }
        return lObject;
    }

    /// <summary>
    /// SendMessage, with the argument converted to the type of the method's parameter.
    /// </summary>
    static void Call(GameObject lObject, string lMethod, string lArgument)
    {
        if (lArgument == null)
        {
            lObject.SendMessage(lMethod);
            return;
        }
        object lValue = lArgument;
        foreach (MonoBehaviour lBehaviour in lObject.GetComponents<MonoBehaviour>())
        {
            for (Type lType = lBehaviour.GetType(); lType != null; lType = lType.BaseType)
            {
                foreach (MethodInfo lInfo in lType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (lInfo.Name == lMethod && lInfo.GetParameters().Length == 1)
                    {
                        Type lParameterType = lInfo.GetParameters()[0].ParameterType;
                        lValue = lParameterType.IsEnum ? Enum.Parse(lParameterType, lArgument) : Convert.ChangeType(lArgument, lParameterType, CultureInfo.InvariantCulture);
                    }
                }
            }
        }
        lObject.SendMessage(lMethod, lValue);
    }

    static void Show(Transform lTransform, string lIndent)
    {
        if (!lTransform.gameObject.activeSelf)
        {
            return;
        }
        string lText = lIndent + lTransform.name;
        UILabel lLabel = lTransform.GetComponent<UILabel>();
        if (lLabel != null && lLabel.enabled)
        {
            lText += " [label: " + lLabel.text + "]";
        }
        UISprite lSprite = lTransform.GetComponent<UISprite>();
        if (lSprite != null && lSprite.enabled)
        {
            lText += " [sprite: " + lSprite.spriteName + "]";
        }
        Console.WriteLine(lText);
        for (int i = 0; i < lTransform.childCount; i++)
        {
            Show(lTransform.GetChild(i), lIndent + "  ");
        }
    }
}
