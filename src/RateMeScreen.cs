/*
 * Rate-this-app screen that also acts as a message for the message manager and is always ready to
 * display. Each of the three answers closes the screen and logs a "Rate" metrics event with one
 * parameter naming the choice. Yes and no also record that the user has rated; later does not. Yes
 * opens the rating URL first and closes one frame later.
 */
using UnityEngine;
using MessageScreens;
using Generics;
using System.Collections.Generic;

public class RateMeScreen : UISingletonScreen<RateMeScreen>, MessageScreens.IMessage
{
  [Header("-RateThisApp-")]
  public string m_RatingAppleAppStoreURL   = string.Empty;
  public string m_RatingGooglePlayURL    = string.Empty;
  public string m_RatingAmazonAppStoreURL    = string.Empty;
  public string m_RatingWindowsPhoneAppStoreURL = string.Empty;
  public string m_RatingWindowsAppStoreURL   = string.Empty;

  public Vector2 m_FocalPosition = Vector2.zero;
  public float m_FocalScale = 0;
  public float m_FocalRotation = 0;

  private GameController.backButtonDelegate m_prevBackCallback;
  
  protected override string m_ScreenName
  {
    get{ return "RateThisApp"; }
  }

  /// <summary>
  /// Show the Menu.
  /// </summary>
  override public void ShowMenu()
  {
    base.ShowMenu();
  }

  public override void ShowMenu_InvokeNextFrame()
  {
    base.ShowMenu_InvokeNextFrame();
    // Schedules ChracterInvoke half a second after showing; HideMenu cancels it so it cannot run
    // after the screen closes.
    this.InvokeFF("ChracterInvoke", 0.5f);
  }

  /// <summary>
  /// Hide the Menu
  /// </summary>
  override public void HideMenu()
  {
    this.CancelInvokeFF("ChracterInvoke");
    
    // Closing stops the character window and puts the character controller back on its "FrontEnd"
    // animation instantly.
    SingletonMonoBehaviour<CharacterManager>.Instance.StopDisplayWindow();
    SingletonMonoBehaviour<HugoController>.Instance.PlayAnimationInstant("FrontEnd",true);

    base.HideMenu();
  }

  // ---------------------------------------------------------
  // Poke where we want to go when people choose to rate
  public void OpenAppStoreURL()
  {
    // Only m_RatingGooglePlayURL is opened; the other store URL fields are not read here.
    Application.OpenURL( m_RatingGooglePlayURL );
  }

  public void ChracterInvoke()
  {
  }

  public void RateYesCallback()
  {
    OpenAppStoreURL();
    // Closing waits one frame after the URL is opened. Because WaitClose logs again, a yes answer
    // sends two "Rate" events, "Close" and then "Yes".
    this.InvokeFrameFF("WaitClose", 1);
    
      Dictionary<string,string> lParams = new Dictionary<string,string>();
      lParams.Add("Close","1");
      MetricsManager.LogEventWithParameters("Rate", lParams, false);
      
  }

  public void WaitClose()
  {
    HideMenu();

      Dictionary<string,string> lParams = new Dictionary<string,string>();
      lParams.Add("Yes","1");
      MetricsManager.LogEventWithParameters("Rate", lParams, false);

    // Only yes and no record the rating; "later" leaves it unrecorded.
    RateThisApp.UserHasRated();
  }
  public void RateNoCallback()
  {
    HideMenu();
    RateThisApp.UserHasRated();

      Dictionary<string,string> lParams = new Dictionary<string,string>();
      lParams.Add("No","1");
      MetricsManager.LogEventWithParameters("Rate", lParams, false);
  }
  public void RateLaterCallback()
  {
    HideMenu();

      Dictionary<string,string> lParams = new Dictionary<string,string>();
      lParams.Add("Later","1");
      MetricsManager.LogEventWithParameters("Rate", lParams, false);
  }

  // ============================
  
  public void MessageSetup(MessageScreens.MessageManager.MessageData pMsg)
  {}
  public bool ReadyToDisplayMessage()
  {
    // No conditions: this message can be shown whenever the manager asks.
    return true;
  }
  public void OnMessageManagerWillShow()
  {}
  public void OnTestMessage( out object pMessageData )
  {
    pMessageData = null;
  }

  bool MessageScreens.IMessage.IsScreenActive { get { return IsScreenActive; } }
}
