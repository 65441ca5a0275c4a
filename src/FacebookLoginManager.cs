using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FuzzNetClient;
using FuzzNetClient.Facebook;
using FuzzNetClient.Facebook.SignIn;

/// <summary>
/// Drives the Facebook SDK, logging the user into facebook and acquiring an
/// auth token that we pass to SelnoRel so we can piggyback off Facebook authentication
/// for social features like friends list, name, etc.
/// </summary>
public class FacebookLoginManager : MonoBehaviour
{

    /// <summary>
    /// Only the first instance to run Start becomes Instance. Later instances leave it unchanged
    /// but still call FB.Init.
    /// </summary>
    public static FacebookLoginManager Instance { get; private set; } // The singleton instance we create in Start
    
    [SerializeField] string[] permissions;
    [SerializeField] string appSecret;

    public string facebookAppId = string.Empty;

    private BasicFuzzNetter _selnorel; // The FuzzNetter to push login requests through

    [System.NonSerialized] public string facebookConnectedUserId = string.Empty;
    [System.NonSerialized] public string facebookConnectedAuthToken = string.Empty;

    public string selnorelFacebookLoginUrl = "http://toybox.example:6500";

    public delegate void FacebookLoginCompleteHandler(ConnectFacebook request);
    public delegate void FacebookLoginCancelledHandler();
    public delegate void FacebookLoginPreviousAccountConflictHandler(Action<bool> continueWithFacebookLogin);
    
    public event FacebookLoginCompleteHandler FacebookLoginComplete; // Invoked on facebook login/account conflict complete
    public event FacebookLoginCancelledHandler FacebookLoginCancelled; // Invoked if/when the login flow is cancelled by the user or API
    public event FacebookLoginPreviousAccountConflictHandler FacebookLoginPreviousAccountConflict; // Invoked if we need to determine what user to use (FB or existing device account)

    UI.WaitBackButtonPressedDelegate cancelButtonCallback = null;
    FacebookLoginCompleteHandler m_RestoreCompleteHandler = null;
    void Awake()
    {               
        // Clear any details from a previous login
        facebookConnectedUserId = null;
        facebookConnectedAuthToken = null; 
    }

    void Start()
    {
        if (Instance == null)
        {
            Instance = this;
            // DontDestroyOnLoad only keeps root GameObjects, so a manager placed under a parent is
            // not kept across scene loads.
            if (transform.parent == null)
            {
                DontDestroyOnLoad(gameObject);
            }
        }

        FB.Init(null);
    }

    public bool IsLoggedIn()
    {         
        // Logged in means holding the token returned by the game server in CompleteFacebookLogin,
        // not just an SDK session. Cancel and disconnect clear it back to null.
        return !string.IsNullOrEmpty(facebookConnectedAuthToken);        
    }

    public bool HasFacebookAccount()
    {
        // API Logins
        string fbUserId = PlayerPrefs.GetString("FacebookUserId", null);
        // "none" is the value DisconnectFacebook writes, so a disconnected account counts as
        // absent, the same as a key that was never set.
        if (!string.IsNullOrEmpty(fbUserId) && fbUserId != "none")
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Joins the permissions with commas, e.g. {"a","b"} gives "a,b". An empty array gives an empty
    /// string.
    /// </summary>
    string GetPermissionsAsString()
    {
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        for (int i = 0; i < permissions.Length; ++i)
        {
            if (i > 0)
            {
                sb.Append(",");
            }
            sb.Append(permissions[i]);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Requests user login via the Facebook SDK, or continues directly if already signed in to the SDK.
    /// Either way FBLoginCallback continues the login flow.
    /// </summary>
    /// <param name="selnorel">
    /// The selnorelter to push login requests through.
    /// </param>
    public void Login(BasicFuzzNetter selnorel)
    {
        
		SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(true);
        // The delegate is built once and reused, so the same instance can later be removed with
        // -=. A new lambda on every call could not be unsubscribed.
        if (cancelButtonCallback == null)
        {
            cancelButtonCallback = delegate()
            {
                Debug.Log("Running FacebookLoginManager.cancelButtonCallback");
                SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
                SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
                CancelFacebookLogin(0);
            };
        }

        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed += cancelButtonCallback;

        _selnorel = selnorel;

        // With an SDK session already present, the SDK dialog is skipped and FBLoginCallback runs
        // with a null result, which it treats as no error.
        if (FB.IsLoggedIn)
        {
            MoonBug.Log("[Facebook] FB.Login called - signed in to SDK, calling callback directly.");
            FBLoginCallback();
        }
        else
        {
            MoonBug.Log("[Facebook] FB.Login called - not signed in yet, invoking login");
            FB.Login(GetPermissionsAsString(), FBLoginCallback);
        }
    }

    /// <summary>
    /// Has three outcomes: an SDK error shows a message, no SDK session counts as a cancel, and
    /// anything else goes on to the server login.
    /// </summary>
    void FBLoginCallback(FBResult result = null)
    {
        Debug.Log("[Facebook] FBLoginCallback");
        if (result != null && result.Error != null)
        {
            // ! Cancelled login flow, inform user !
            MetricsManager.LogEventWithParameters("Facebook", new Dictionary<string, string>() { {"Failed Login", result.Error} });

            MoonBug.Log("[Facebook] FB.LoginCallback, error has occured. Displaying message.");
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()),
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Facebook.ToString()),
                delegate() { CancelFacebookLogin(0); });

            SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
            SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
        }
        else if (!FB.IsLoggedIn)
        {
            // ! Cancelled login flow, inform user !
            MetricsManager.LogEventWithParameters("Facebook", new Dictionary<string, string>() { { "Cancelled Login", "1" } });

            CancelFacebookLogin(0);
            MoonBug.Log("[Facebook] FB.LoginCallback, IsLoggedIn is false, likely cancelled.  Call cancelling logic.");
        }
        else
        {
            MoonBug.Log("[Facebook] FB.LoginCallback, success, continue with login flow.");            
            // PreviousFacebookUserId is written only by DisconnectFacebook. The "none" default
            // means no earlier account was disconnected on this device.
            string lPreviousFbUserId = PlayerPrefs.GetString("PreviousFacebookUserId", "none");

            // FB.UserId differs from previous login. Ask user for their preference!
            if (lPreviousFbUserId != "none" && lPreviousFbUserId != FB.UserId)
            {                
                // The listener decides. True drops the device account links and then connects.
                // False logs out of the SDK.
                if (FacebookLoginPreviousAccountConflict != null)
                {
                    FacebookLoginPreviousAccountConflict.Invoke(
                        delegate(bool shouldContinue)
                        {
                            if (shouldContinue)
                            {
                                // Connect to facebook with new userId etc, discarding current device account links.
                                AnonymousIdentifierManager.OnSocialNetworkLogout(
                                    delegate()
                                    {
                                        // The server login is sent only after
                                        // OnSocialNetworkLogout has called back.
                                        LoginToFacebookWithAuthToken(FB.UserId, FB.AccessToken);
                                    }
                                );
                            }
                            else
                            {
                                // Cancelled login - logout of FB SDK, if other properties are needed add here.
                                SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);                                
                                SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
                                // Ending the SDK session means the next Login shows the SDK dialog
                                // instead of reusing this account.
                                FB.Logout();
                            }
                        }
                    );
                }
                else
                {
                    Debug.LogError("[Facebook] YOU MUST ASSIGN A LISTENER FOR FacebookLoginAccountConflict EVENTS! Facebook Login flow terminated.");
                }
                
            }
            else
            {
                // Carry on logging in regardless!
                LoginToFacebookWithAuthToken(FB.UserId, FB.AccessToken);
            }
        }
    }

    private void InitialiseNewWebView()
    {
    }

    /// <summary>
    /// This function restores a facebook session established by this component in a previous application play session.
    /// If the Facebook SDK still holds a session, LoginToFacebookWithAuthToken is called with the SDK's user id and access token;
    /// otherwise the callback receives null.
    /// </summary>    
    public void RestoreFacebookSession(AuthenticatedFuzzNetter selnorel, Action<ConnectFacebook> callback)
    {
        // Later Sends use whichever selnorelter was passed most recently, whether here or in Login.
        _selnorel = selnorel; // We need the authenticated selnorelter for this function.        

        Debug.Log("[Facebook] RestoreFacebookSession called");

        if (FB.IsInitialized)
        {
            // The restore result reaches callback through FacebookLoginComplete, which
            // CompleteFacebookLogin fires. The handler stays for later logins too, so the previous
            // restore's handler is removed first and only one is ever subscribed.
            FacebookLoginComplete -= m_RestoreCompleteHandler;
            m_RestoreCompleteHandler = (cf) => { callback(cf); };
            FacebookLoginComplete += m_RestoreCompleteHandler;

            // API Logins            
            string fbUserId = PlayerPrefs.GetString("FacebookUserId", "none");
            if (FB.IsLoggedIn)
            {// We also have a session in the FB SDK, so let's keep trying!

                if (fbUserId == "none")
                {
                    fbUserId = FB.UserId;
                }

                Debug.Log("[Facebook] Session is restorable, begin restoration. Existing Fbuid: " + fbUserId);

                LoginToFacebookWithAuthToken(FB.UserId, FB.AccessToken);
            }
            else
            {// Session cannot be restored!

                Debug.Log("[Facebook] Session is not to be restored. FB.IsLoggedIn: " + FB.IsLoggedIn + " FacebookUserId: " + fbUserId);
                callback(null);
            }
        }
        else // FB.Init not yet finished...
        {
            Debug.Log("[Facebook] FB.Init not complete, defferring session restoration.");
            // The Init callback re-enters this method, which then takes the initialised branch.
            FB.Init(
                () => {
                    RestoreFacebookSession(selnorel, callback);
                }
            );
        }
    }

    public void DisconnectFacebook(AuthenticatedFuzzNetter selnorel, Action<bool> callback)
    {
        DisconnectFacebook disconnectFacebook = new DisconnectFacebook();
        disconnectFacebook.UserId = facebookConnectedUserId;
        disconnectFacebook.fuzznetRequestCompleteCallback =
            (request) =>
            {
                // A FacebookRequiresLogin error also counts as disconnected, so the local details
                // are cleared either way.
                if (request.fuzznetError == null || request.fuzznetError is FacebookRequiresLogin)
                {
                    Debug.Log("[Facebook] Logged out successfully");
                    // Keeping the old id lets FBLoginCallback spot a different account at the next
                    // login. Writing "none" makes HasFacebookAccount return false.
                    PlayerPrefs.SetString("PreviousFacebookUserId", facebookConnectedUserId);
                    PlayerPrefs.SetString("FacebookUserId", "none");
                    PlayerPrefs.Save();

                    facebookConnectedAuthToken = null;
                    facebookConnectedUserId = null;
                    callback(true);
                }
                else
                {
                    Debug.LogError("[Facebook] Failed to log out with error: " + request.fuzznetError.message);
                    callback(false);
                }
            };

        selnorel.Send(disconnectFacebook);

        // Also log out of FB SDK.
        FB.Logout();
    }

    /// <summary>
    /// Takes an already tested Facebook UserId and Facebook Auth Token to start a Facebook login API request
    /// </summary>    
    public void LoginToFacebookWithAuthToken(string facebookUserId, string facebookAccessToken)
    {        
        ConnectFacebook connectFacebook = new ConnectFacebook(facebookUserId, facebookAccessToken);
        connectFacebook.fuzznetRequestCompleteCallback =
               (request) =>
               {
                   // Every reply, including an error, goes to CompleteFacebookLogin, which always
                   // ends by firing FacebookLoginComplete.
                   CompleteFacebookLogin((ConnectFacebook)request);
               };

        _selnorel.Send(connectFacebook);
    }

    void LoginToFacebookWithUserIdOnly(string facebookUserId)
    {
        ConnectFacebook connectFacebook = new ConnectFacebook(facebookUserId);
        connectFacebook.fuzznetRequestCompleteCallback =
           (request) =>
           {
               FuzzNetError fuzznetError = request.fuzznetError;
               if (fuzznetError != null)
               {
                   Debug.LogError(fuzznetError.message);
               }
               else
               {
                   Debug.Log("[Facebook] Completing facebook login, new access token received: " + ((request.fuzznetResponse as ConnectFacebookResponse).NewAccessToken != null));
               }
               CompleteFacebookLogin(connectFacebook);
           };

        _selnorel.Send(connectFacebook);
    }


    /// <summary>
    /// This is the end of the login process.
    /// </summary>    
    protected void CompleteFacebookLogin(ConnectFacebook connectFacebook)
    {
        // Without a ConnectFacebookResponse, PlayerPrefs and the connected id and token are left
        // unchanged. Listeners get the request with its error.
        if (connectFacebook.fuzznetResponse != null &&
            connectFacebook.fuzznetResponse is ConnectFacebookResponse)
        {
            Debug.Log("[Facebook] Success, storing facebook details in PlayerPrefs");
            PlayerPrefs.SetString("FacebookUserId", connectFacebook.UserId);
            PlayerPrefs.SetString("FacebookName", (connectFacebook.fuzznetResponse as ConnectFacebookResponse).DisplayName);
            PlayerPrefs.Save();

            Debug.Log("[Facebook] PlayerPrefs saved.");

            facebookConnectedUserId = connectFacebook.UserId;
            facebookConnectedAuthToken = (connectFacebook.fuzznetResponse as ConnectFacebookResponse).NewAccessToken;
            Debug.Log("[Facebook] Updating IdentifierManager");

            // Listeners are told only after the identifier manager calls back. The wait panel is
            // hidden at that point.
            AnonymousIdentifierManager.OnSocialNetworkLogin(
                (connectFacebook.fuzznetResponse as ConnectFacebookResponse).ExistingIdentifier,
                delegate()
                {
                    SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
                    SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
                    FireFacebookLoginComplete(connectFacebook);
                }
            );            
        }
        else
        {
            SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
            SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
            FireFacebookLoginComplete(connectFacebook);
        }
    }

    private void FireFacebookLoginComplete(ConnectFacebook connectFacebook)
    {
        if (FacebookLoginComplete != null)
        {
            Debug.Log("[Facebook] Invoking FacebookLoginComplete delegate");
            FacebookLoginComplete(connectFacebook);
        }
        else
        {
            Debug.LogWarning("[Facebook] No callback assigned to FacebookLoginComplete delegate.");
        }
    }

    /// <summary>
    /// Clears the connected id and token and the wait panel, then notifies FacebookLoginCancelled
    /// listeners if any are attached.
    /// </summary>
    public void CancelFacebookLogin(int unused)
    {
        facebookConnectedAuthToken = null;
        facebookConnectedUserId = null;
        SingletonMonoBehaviour<UI>.Instance.DisplayWaitPanelWithCancelButton(false);
        SingletonMonoBehaviour<UI>.Instance.OnWaitBackButtonPressed -= cancelButtonCallback;
        if (FacebookLoginCancelled != null)
        {
            FacebookLoginCancelled();
        }
    }

    void Update()
    {
    }

    // Loads image of url and assigns it to the texture parameter with *ORIGINAL SIZE* retained.
    public static IEnumerator LoadSocialNetworkProfilePictureAsync(string url, UITexture texture, System.Action OnProfilePictureReady, string lName)
    {
        // A null url leaves the texture unchanged and never calls OnProfilePictureReady.
        if (url == null)
        {
            yield break;
        }

        WWW getImageWWW = new WWW(url);

        // Wait until finished.
        yield return getImageWWW;

        if (!string.IsNullOrEmpty(getImageWWW.error))
        {
            MoonBug.Log("[UI] Error downloading image at url:" + url + "  error: " + getImageWWW.error);
        }
        else
        {
            // The 4x4 size is only a starting size. LoadImageIntoTexture resizes the texture to
            // the downloaded image.
            texture.mainTexture = new Texture2D(4, 4, TextureFormat.ARGB32, false);

            getImageWWW.LoadImageIntoTexture(texture.mainTexture as Texture2D);
            // Only that exact prefix is replaced and the query is cut off, e.g. lName "Bob" with a
            // path ending "123/picture?type=large" gives "Bob_ProfilePic_123/picture".
            texture.mainTexture.name = lName + url.Replace("http://graph.facebook.com/","_ProfilePic_").Split('?')[0];
            yield return null;

            if (OnProfilePictureReady != null)
                OnProfilePictureReady();
        }

        // Reached on both the error and the success path.
        getImageWWW.Dispose();
        getImageWWW = null;
    }

    public static void DeleteProfilePicture(UITexture lTexture)
    {
        if (lTexture != null && lTexture.mainTexture != null)
        {
            // A runtime-created texture is not freed by dropping references to it, so it is
            // destroyed explicitly.
            GameObject.DestroyImmediate(lTexture.mainTexture);
            lTexture.mainTexture = null;
        }
    }
}
