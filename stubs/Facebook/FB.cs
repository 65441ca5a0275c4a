// Stand-in for the Facebook SDK (6.x API): signs in the account named by FACEBOOK_STANDIN_USER (default 1001;
// "cancel" and "error" end the login without one).
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public delegate void InitDelegate();

public delegate void FacebookDelegate(FBResult result);

public class FBResult
{
    private string m_Error;

    public FBResult(string lError)
    {
        m_Error = lError;
    }

    public string Error
    {
        get { return m_Error; }
    }
}

public sealed class FB
{
    // The session lives on a scene object; as the SDK's own storage, a file in the device's folder keeps
    // it for the next start, apart from PlayerPrefs.
    private static FBSession s_Session;

    internal static string SessionFile
    {
        get { return Path.Combine(Application.persistentDataPath, "FacebookSession.txt"); }
    }

    private static FBSession Session
    {
        get
        {
            if (s_Session == null)
            {
                GameObject lObject = new GameObject();
                lObject.name = "FacebookStandIn";
                s_Session = lObject.AddComponent<FBSession>();
                if (File.Exists(SessionFile))
                {
                    s_Session.SetUser(File.ReadAllText(SessionFile));
                }
            }
            return s_Session;
        }
    }

    public static bool IsInitialized
    {
        get { return s_Session != null && s_Session.m_Initialized; }
    }

    public static bool IsLoggedIn
    {
        get { return s_Session != null && s_Session.m_UserId != null; }
    }

    public static string UserId
    {
        get { return IsLoggedIn ? s_Session.m_UserId : ""; }
    }

    public static string AccessToken
    {
        get { return IsLoggedIn ? s_Session.m_AccessToken : ""; }
    }

    public static void Init(InitDelegate onInitComplete)
    {
        Session.m_Initialized = true;
        if (onInitComplete != null)
        {
            onInitComplete();
        }
    }

    public static void Login(string scope, FacebookDelegate callback)
    {
        Session.StartCoroutine(Session.SignIn(callback));
    }

    public static void Logout()
    {
        if (s_Session != null)
        {
            s_Session.m_UserId = null;
            s_Session.m_AccessToken = null;
        }
        File.Delete(SessionFile);
    }
}

public class FBSession : MonoBehaviour
{
    internal bool m_Initialized;
    internal string m_UserId;
    internal string m_AccessToken;

    internal IEnumerator SignIn(FacebookDelegate lCallback)
    {
        // The login dialog takes at least a frame.
        yield return null;
        string lUser = Environment.GetEnvironmentVariable("FACEBOOK_STANDIN_USER");
        if (string.IsNullOrEmpty(lUser))
        {
            lUser = "1001";
        }
        // "cancel" closes the dialog with no session; "error" answers as a failing SDK does.
        if (lUser == "cancel" || lUser == "error")
        {
            if (lCallback != null)
            {
                lCallback(new FBResult(lUser == "error" ? "The login failed" : null));
            }
            yield break;
        }
        SetUser(lUser);
        File.WriteAllText(FB.SessionFile, lUser);
        if (lCallback != null)
        {
            lCallback(new FBResult(null));
        }
    }

    internal void SetUser(string lUser)
    {
        m_UserId = lUser;
        m_AccessToken = "fbtoken-" + lUser;
    }
}
