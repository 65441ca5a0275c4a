/*
 * Drives one Facebook sign-in as a state machine that the owner polls through Update until it
 * returns false. The first Update subscribes to the login manager's complete, cancelled and
 * previous-account-conflict events, then starts the login. Those callbacks, or the account-switch
 * cloud sync chosen on a conflict, lead into FinaliseFacebookLogin. On success it records a
 * first-time connection and forces a cloud sync, after which Update waits for pending cloud
 * actions and the Facebook reward screen before Finish reports the outcome to the external
 * handler.
 */
using System;
using System.Collections.Generic;
using FuzzNetClient;
using FuzzNetClient.CloudDocument;
using FuzzNetClient.Core.Authentication;
using FuzzNetClient.Facebook;
using FuzzNetClient.Facebook.SignIn;
using FuzzNetClient.Facebook.SignInObtainDataAccessToken;
using FuzzNetClient.HugoTrollRace2;
using LeaderboardOverride = FuzzNetClient.HugoTrollRace2.LeaderboardOverride;
using Leaderboard = FuzzNetClient.HugoTrollRace2.Leaderboard;
using UnityEngine;

public class FacebookLoginOperation {
    /// <summary>
    /// Normal order is None, FacebookLogin, optionally FacebookAccountConflict, WaitForSync,
    /// WaitForCloudActions, WaitForFacebookReward, Completed; a cancel, an error or a failed sync
    /// jumps straight to Completed through Finish.
    /// </summary>
    public enum eState {
        None,
        FacebookLogin, 			// Facebook login started
        FacebookAccountConflict,// Previously facebook logged in account
        WaitForSync,
        WaitForCloudActions,	// Waiting for eg. scene changes, warnings etc
        WaitForFacebookReward,
        Completed
    }

    private enum eResult {
        Complete,
        Error,
        Cancelled
    }

    /// <summary>
    /// Receives false on a cancel or login error, and true once logged in, even when the cloud sync
    /// that follows has failed.
    /// </summary>
    public delegate void LoginCompleteHandler(bool lSuccess);

    // =============================================================== PROPERTIES
    public eState State { get; private set; }

    // =============================================================== VARIABLES
    private Action m_OnWaitingForCloudActionsCallback = null;
    private LoginCompleteHandler m_ExternalCompleteHandler = null;

    // =============================================================== METHODS
    public FacebookLoginOperation(LoginCompleteHandler lCompleteHandler = null, Action lOnWaitingForCloudActions = null) {
        m_ExternalCompleteHandler = lCompleteHandler;
        m_OnWaitingForCloudActionsCallback = lOnWaitingForCloudActions;
        State = eState.None;
    }

    /// <summary>
    /// The handlers are declared as null locals first so that each lambda can capture the others
    /// and unsubscribe all three from inside itself.
    /// </summary>
    private void Start() {
        State = eState.FacebookLogin;
        MetricsManager.LogEventWithParameters("Facebook", new Dictionary<string, string>() { { "Login", 1.ToString() } });
        FacebookLoginManager.FacebookLoginCompleteHandler lInternalCompleteHandler = null;
        FacebookLoginManager.FacebookLoginCancelledHandler lInternalCancelledHandler = null;
        FacebookLoginManager.FacebookLoginPreviousAccountConflictHandler lInternalConflictHandler = null;
        lInternalConflictHandler = lContinueWithFacebookLogin => {
            State = eState.FacebookAccountConflict;
            UISingletonScreen<Message>.Instance.DisplayYesNoMessage(
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.FacebookAccountChangeTitle.ToString()),
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.FacebookAccountChange.ToString()),
                () => {
                    // Yes: the switch-accounts sync is given a continuation that lets the login
                    // manager proceed, and its boolean result decides between Complete and Error.
                    SingletonMonoBehaviour<GameController>.Instance.StartCloudSync(new CloudSyncScreens.SyncSwitchFacebookAccountsState(
                        () => {
                            lContinueWithFacebookLogin.Invoke(true);
                        },
                        lSuccess => {
                            FinaliseFacebookLogin(lSuccess ? eResult.Complete : eResult.Error);
                        }));
                },
                () => {
                    // No: tells the login manager not to continue, detaches every handler and ends
                    // as a cancel rather than an error.
                    lContinueWithFacebookLogin.Invoke(false);
                    FacebookLoginManager.Instance.FacebookLoginComplete -= lInternalCompleteHandler;
                    FacebookLoginManager.Instance.FacebookLoginCancelled -= lInternalCancelledHandler;
                    FacebookLoginManager.Instance.FacebookLoginPreviousAccountConflict -= lInternalConflictHandler;
                    FinaliseFacebookLogin(eResult.Cancelled);
                });
        };
        lInternalCompleteHandler = lConnectFacebookRequest => {
            FacebookLoginManager.Instance.FacebookLoginComplete -= lInternalCompleteHandler;
            FacebookLoginManager.Instance.FacebookLoginCancelled -= lInternalCancelledHandler;
            FacebookLoginManager.Instance.FacebookLoginPreviousAccountConflict -= lInternalConflictHandler;
            // A completion that arrives during a conflict is ignored because the account-switch
            // sync callback above finalises that path; success depends only on fuzznetError being
            // null.
            if(State == eState.FacebookLogin) {
                FinaliseFacebookLogin(lConnectFacebookRequest.fuzznetError == null ? eResult.Complete : eResult.Error);
            } else if(State == eState.FacebookAccountConflict) {
                //This is okay
            }
        };
        // A cancel detaches all three handlers before finishing.
        lInternalCancelledHandler = () => {
            FacebookLoginManager.Instance.FacebookLoginComplete -= lInternalCompleteHandler;
            FacebookLoginManager.Instance.FacebookLoginCancelled -= lInternalCancelledHandler;
            FacebookLoginManager.Instance.FacebookLoginPreviousAccountConflict -= lInternalConflictHandler;
            FinaliseFacebookLogin(eResult.Cancelled);
        };
        FacebookLoginManager.Instance.FacebookLoginComplete += lInternalCompleteHandler;
        FacebookLoginManager.Instance.FacebookLoginCancelled += lInternalCancelledHandler;
        FacebookLoginManager.Instance.FacebookLoginPreviousAccountConflict += lInternalConflictHandler;
        FacebookLoginManager.Instance.Login(SingletonMonoBehaviour<GameController>.Instance.fuzzNetter);
    }

    /// <summary>
    /// Routes the login result: a cancel finishes at once, an error finishes only after the player
    /// dismisses the error message, and a success continues into the post-login work below.
    /// </summary>
    void FinaliseFacebookLogin(eResult lResult) {
        if(lResult == eResult.Cancelled) {
            Finish(false);
            return;
        } else if(lResult == eResult.Error) {
            Debug.Log("[Facebook] ConnectFacebookRequest failed.");
            UISingletonScreen<Message>.Instance.DisplaySimpleMessage(
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Title.ToString()),
                SingletonMonoBehaviour<LocalisationManager>.Instance.GetLocalisation(LocalisationEnum.Error_Facebook.ToString()),
                () => {
                    Finish(false);
                });
            return;
        }
        // The wait panel stays up until Finish hides it, or until Update hides it while the game
        // controller is cloud syncing.
        SingletonMonoBehaviour<UI>.Instance.DisplayPanel("WaitPanel", true);
        
        MetricsManager.LogEventWithParameters("Facebook", new Dictionary<string, string>() { { "Logged In", 1.ToString() } });
        bool lLoggedInWithFbBefore = false;
        // The LoggedFacebookConnect setting marks the first connection; only then is the flag
        // stored to the cloud and the local best score submitted to the BestScore leaderboard, and
        // the result of that submission is only logged.
        SingletonMonoBehaviour<User>.Instance.GetSetting("LoggedFacebookConnect", out lLoggedInWithFbBefore);
        if(!lLoggedInWithFbBefore) {
            SingletonMonoBehaviour<User>.Instance.SetSettingCloud("LoggedFacebookConnect", true);
            MetricsManager.LogEventWithParameters("Facebook", new Dictionary<string, string>() { { "First Connect", 1.ToString() } });
            LeaderboardOverride.SubmitScore lSubmitScoreRequest = new LeaderboardOverride.SubmitScore() {
                LeaderboardKey = Leaderboard.LeaderboardType.BestScore.ToString(),
                Score = SingletonMonoBehaviour<User>.Instance.BestScore,
            };
            lSubmitScoreRequest.fuzznetRequestCompleteCallback = (lRequest) => {
                if(lRequest.fuzznetError == null) {
                    Debug.Log("No error, BestScore posted to server for new facebook login");
                } else {
                    Debug.LogError("An error occurred posting the BestScore to the server for the first facebook login.");
                }
            };
            SingletonMonoBehaviour<GameController>.Instance.fuzzNetter.Send(lSubmitScoreRequest);
        }
        Debug.Log("[Facebook] ConnectFacebookRequest succeeded.");

        SingletonMonoBehaviour<GameController>.Instance.StartCoroutine(SingletonMonoBehaviour<GameController>.Instance.UpdatePushNotificationRegistration(0.0f));

        // State is set before forcing the sync so the callback can tell whether Update has already
        // moved past WaitForSync.
        State = eState.WaitForSync;
        SingletonMonoBehaviour<User>.Instance.CloudSyncForce(lSyncSuccess => {
            if(lSyncSuccess) {
                // Update may already have moved on while a cloud action was pending.
                if(State == eState.WaitForSync) {
                    State = eState.WaitForCloudActions;
                }
            } else {
                Debug.LogError("Facebook Login Operation: Facebook logged in, but Cloud sync failed. Cloud sync will occur again later, but may trigger conflicts");
                // A failed sync still reports success because the Facebook login itself went
                // through.
                Finish(true);
            }});
    }

    /// <summary>
    /// Common exit: hides the wait panel, marks the operation Completed so that Update returns
    /// false, then notifies the external handler if one was given.
    /// </summary>
    void Finish(bool lSuccess) {
        SingletonMonoBehaviour<UI>.Instance.DisplayPanel("WaitPanel", false);
        State = eState.Completed;
        if(m_ExternalCompleteHandler != null) {
            m_ExternalCompleteHandler(lSuccess);
        }
    }

    /// <summary>
    /// Returns true while the operation is still running, so the caller keeps polling until it gets
    /// false; the first call starts the login.
    /// </summary>
    public bool Update() {
        if(SingletonMonoBehaviour<GameController>.Instance.state == GameController.State.CloudSyncing) {
            SingletonMonoBehaviour<UI>.Instance.DisplayPanel("WaitPanel", false);
        }
        switch(State) {
            case eState.None:
                Start();
                break;
            case eState.FacebookLogin:
                //Waiting for callback
                break;
            case eState.FacebookAccountConflict:
                //Waiting for callback
                break;
            case eState.WaitForSync:
                // Either this check or the sync callback can move WaitForSync to
                // WaitForCloudActions, whichever sees it first.
                if(SingletonMonoBehaviour<User>.Instance.CloudActionRequired != eCloudActionRequired.None) {
                    if(m_OnWaitingForCloudActionsCallback != null) {
                        m_OnWaitingForCloudActionsCallback();
                        m_OnWaitingForCloudActionsCallback = null;
                    }
                    State = eState.WaitForCloudActions;
                }
                break;
            case eState.WaitForCloudActions:
                // Once no cloud action is pending, the reward screen is shown only if the reward
                // has not been received yet; otherwise the operation finishes directly. While
                // actions are still pending, the waiting callback fires if it has not been used
                // yet.
                if(SingletonMonoBehaviour<User>.Instance.CloudActionRequired == eCloudActionRequired.None) {
					if(!UISingletonScreen<FacebookReward>.Instance.RewardReceived)
					{
						State = eState.WaitForFacebookReward;
						UISingletonScreen<FacebookReward>.Instance.ShowMenu();
					}
					else
					{
						Finish(true);
					}
                } else if(m_OnWaitingForCloudActionsCallback != null) {
                    m_OnWaitingForCloudActionsCallback();
                    m_OnWaitingForCloudActionsCallback = null;
                }
                break;
			// Checks the reward screen's flag on each poll until the player has collected the
			// reward.
			case eState.WaitForFacebookReward:
				if(UISingletonScreen<FacebookReward>.Instance.RewardReceived)
				{
					Finish(true);
				}
				break;
        }
        return State != eState.Completed;
    }
}
