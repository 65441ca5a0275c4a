/*
 * Drives the end-of-run results screen. When shown, it credits the run once: leaderboard submit,
 * coins, challenge stats and score-progress points. It then animates the score count-up, the
 * bottom panel and the character, and celebrates a new best. A State value moves InitialIntro →
 * Counting → BottomTween → Complete through StartCounting, ShowCompleteScore and
 * BottomTweenComplete, and Next lets a tap finish the current stage early. m_Awarded is set at the
 * end of ShowMenu and cleared by HideMenu, and it gates the crediting so a result shown again is
 * not credited twice. Alongside, it builds a Facebook friends leaderboard, offers an ad to double
 * the coins, and runs a score progress bar whose completion grants a mystery box prize.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using FFImageHelper;
using BrivaRo;
using BrivaRo.UI;
using BrivaRo.Fulfillment;
using BrivaRo.Leaderboards;
using BrivaRo.Leaderboards.Standard;

using FuzzNetClient;
using FuzzNetClient.Leaderboards.Standard;
using FuzzNetClient.HugoTrollRace2.Shop;
using FuzzNetClient.HugoTrollRace2.Achievement;
using FuzzNetClient.HugoTrollRace2.Leaderboard;
using FuzzNetClient.HugoTrollRace2.CloudValue.Change;
using FuzzNetClient.HugoTrollRace2.CloudValue.ChangeResponse;

using Facebook.Unity;

public class ScoreEndFlow : EndFlowPage<ScoreEndFlow>
{
	// =========================================================================================================

	#region Constants & Statics

	protected override string m_ScreenName
	{
		get { return "ScoreEndFlowInner"; }
	}

	/// <summary>
	/// Stages of the results animation in the order they run; Next uses the current one to decide
	/// what a skip tap finishes.
	/// </summary>
	private enum State
	{
		InitialIntro,
		Counting,
		BottomTween,
		Complete,
	}

	#endregion

	// =========================================================================================================

	#region Variables

	// -== Score Group ==-

	[SerializeField][Header("-= Score Group =-")]
	GameObject	m_ScoreGroup				= null;
	[SerializeField]
	BlurCounter m_ScoreLabel				= null;
	[SerializeField]
	TweenPosition m_InitialScoreTween		= null;
	[SerializeField]
	GameObject	m_HighScoreBanner			= null;
	[SerializeField]
	GameObject	m_ScoreBanner				= null;
	/// <summary>
	/// Seconds the score label takes to count up; zero or less makes ShowMenu start counting at
	/// once.
	/// </summary>
	[SerializeField]
	float 		m_CountingTime;

	// -== Bottom Group ==-

	[SerializeField][Header("-= Bottom Group =-")]
	TweenPosition m_BottomIntroTween		= null;
	[SerializeField]
	GameObject	m_TileGroup					= null;
	[SerializeField]
	UITable		m_TileGrid					= null;
	[SerializeField]
	BlurCounter	m_GoldLabel					= null;
	[SerializeField]
	GameObject	m_DoubleButton				= null;
	[SerializeField]
	GameObject	m_ShareButton				= null;

	[SerializeField]
	UIGrid		m_ButtonGrid				= null;
	[SerializeField]
	GameObject	m_ButtonGridRestartButton	= null;

	[SerializeField]
	RunCountLeaderboardTile	m_ScoreTileTemplate	= null;
	[SerializeField]
	ColourData m_NormalColour = null;
	[SerializeField]
	ColourData m_MeColour = null;
	[SerializeField]
    GameObject m_LoggedInGroup = null;
	[SerializeField]
    GameObject m_LoggedOutGroup = null;
    [SerializeField]
    GameObject m_ErrorGroup = null;
    [SerializeField]
	FFGrid		m_FFGrid					= null;

	// -== Score Progress Bar ==-

	[SerializeField][Header("-= Score Progress Bar =-")]
    ClippedProgressBar m_ScoreProgressOld = null;
	[SerializeField]
    ClippedProgressBar m_ScoreProgressNew = null;
	[SerializeField]
    UISprite m_ScoreProgressChest = null;
	[SerializeField]
    UISprite m_ScoreProgressCompleteChest = null;

	// -= Downloaded From Server =-
	[SerializeField][Header("-= Downloaded From Server =-")]
    HTR2GlobalConfig.ScoreProgressLevel[] m_ScoreProgressLevels;

	// -== Character Rendering ==-

	[SerializeField][Header("-= Character Rendering =-")]
	Transform m_FocalControllerHugo		= null;
	/// <summary>
	/// Set in ShowMenu to m_FocalControllerHugo; its local position, scale and y rotation place the
	/// character render window, and its optional tweens move it during the bottom intro.
	/// </summary>
	Transform m_FocalController			= null;
	TweenPosition m_FocalPositionTween 	= null;
	TweenScale m_FocalScaleTween 		= null;

	// -== Particles ==-

	[SerializeField][Header("-= Particles =-")]
	float m_HighScoreDuration;
	[SerializeField]
	float m_ParticleDelayStep;
	[SerializeField]
	ParticleSystem[] m_HighScoreParticles;

	//-== Audio ==-
	[SerializeField][Header("-= Audio =-")]
	AudioSource m_HighScoreAudio;

	private SaveMeTile[] m_SaveMeTiles;

	// -== Actual Variables ==-

	TweenScale m_ScoreScaleTween;
	TweenPosition m_ScorePositionTween;

	/// <summary>
	/// True from the end of ShowMenu until HideMenu; guards the one-time crediting in ShowMenu,
	/// ResultInitCallbackOld and SetupScoreProgress.
	/// </summary>
	bool m_Awarded;
	State m_CurrentState;
	/// <summary>
	/// Stored best minus this run's score; below zero means a new high score.
	/// </summary>
	int m_HighScoreDiff;

	/// <summary>
	/// Set by StartTutorialStep so the purchase tutorial UI is set up only once BottomTweenComplete
	/// has snapped the layout into place.
	/// </summary>
	bool tutorialWaitingForButtonTween = false;

	float m_Timer;
	/// <summary>
	/// Counts up toward the Idle clip length to re-queue Idle; queued one-off clips push it below
	/// zero so Idle waits for them.
	/// </summary>
	float m_AnimTimer;
	/// <summary>
	/// Name of the tile the friends grid should centre on, or null when no centring is needed.
	/// </summary>
	string m_MeTileName;
	#endregion

	#region Menu Functions

    public override void ShowMenu()
    {
        base.ShowMenu();

        // Server-supplied levels replace the serialized ones when present, so the inspector array
        // serves only as a fallback.
        var progress = SingletonMonoBehaviour<HTR2GlobalConfig>.Instance.GetScoreProgressLevels();
        if (progress != null)
            m_ScoreProgressLevels = progress;

        m_CurrentState = State.InitialIntro;
        m_InitialScoreTween.ResetToBeginning();
        m_InitialScoreTween.PlayForward();

        m_ShareButton.SetActive(false);
        m_ButtonGrid.Reposition();
        m_ButtonGrid.repositionNow = true;

        // Taken before ResultInitCallbackOld runs CheckBests, which can store a new best; for
        // example, best 1200 and score 1500 gives -300, a new high score.
        m_HighScoreDiff = User.Instance.BestScore - HUDEndlessPage.Instance.Score;

        m_HighScoreBanner.SetActive(false);

        m_GoldLabel.ShowValue(HUDEndlessPage.Instance.Coins);

        m_SaveMeTiles = GetComponentsInChildren<SaveMeTile>(true);

        // The double-coins offer appears only when the ad slot is available and there are coins to
        // double.
        m_DoubleButton.SetActive(HugoAdverts.Instance.IsAdSectorAvailable(HugoAdverts.AdSector.DOUBLE_VIDEO) && HUDEndlessPage.Instance.Coins > 0);

        m_ScoreLabel.ShowValue(0);

        m_ScoreScaleTween = m_ScoreGroup.GetComponent<TweenScale>();
        m_ScoreScaleTween.ResetToBeginning();
        m_ScoreScaleTween.enabled = false;

        m_ScorePositionTween = m_ScoreGroup.GetComponent<TweenPosition>();
        m_ScorePositionTween.ResetToBeginning();
        m_ScorePositionTween.enabled = false;

        m_ScoreBanner.SetActive(true);



        if (!m_Awarded)
        {
            bool shownUpsell;
            User.Instance.GetSetting("ShownFirstRunUpsell", out shownUpsell);
            int resultsCounter;
            User.Instance.GetSetting("ResultsPageCounter", out resultsCounter);
            // Upsell gate: each result that does not show the upsell increments the counter, so
            // with a stored 3 the test (3 + 1 >= 4) passes and the counter resets to 0. The first
            // eligible result passes through !shownUpsell. Nothing passes until the purchase
            // tutorial is complete, though the counter keeps climbing meanwhile.
            if (((resultsCounter + 1) >= 4 || !shownUpsell) && UISingletonScreen<PurchaseTutorial>.Instance.IsTutorialComplete())
            {
                User.Instance.SetSetting("ShownFirstRunUpsell", true);
                User.Instance.SetSetting("ResultsPageCounter", 0);

                // Show Facebook Message upsell, first run
                if (!GameController.Instance.hasFBLoggedInEver)
                    MessageScreens.MessageManager.Instance.CreateMessage("FacebookUpsell");
            }
            else
                User.Instance.SetSetting("ResultsPageCounter", ++resultsCounter);
        }

        // Log score | Submit to server | Add coins to HUDEndless values / User | Save Achievement Progress
		ResultInitCallbackOld();
		_InitialiseTiles();
		m_FocalController = m_FocalControllerHugo;
		m_FocalPositionTween = m_FocalController.GetComponent<TweenPosition>();
		m_FocalScaleTween = m_FocalController.GetComponent<TweenScale>();

		if (m_FocalPositionTween != null) { m_FocalPositionTween.enabled = false; }
		if (m_FocalScaleTween != null) { m_FocalScaleTween.enabled = false; }

		DisplayCharacter(true);
		HugoController.Instance.PlayAnimationInstant("Idle", true);
		m_AnimTimer = 0f;

		m_HighScoreAudio.gameObject.SetActive(false);

		for (int i=0; i < m_HighScoreParticles.Length; i++)
		{
			m_HighScoreParticles[i].Stop();
			m_HighScoreParticles[i].gameObject.SetActive(false);
			// Parenting the particles to the focal controller makes them follow the character when
			// its tweens move it.
			m_HighScoreParticles[i].transform.parent = m_FocalController;
		}

		// With a positive counting time, the count is left to a caller of the public
		// StartCounting.
		if (m_CountingTime <= 0f) { StartCounting(); }

        SetupScoreProgress();
		// Set after ResultInitCallbackOld and SetupScoreProgress so the score submit, coin credit,
		// challenge stats and score progress run once per result. HideMenu clears it for the next run.
		m_Awarded = true;

        // Use the system screen sleep setting while on results
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    public override void HideMenu()
    {
        base.HideMenu();

		// cleanup delayed invoking of score progress complete panel
        CancelInvoke("DisplayCompleteDelayed");
        // Both score progress panels are hidden so the next result shows only the panel
        // SetupScoreProgress picks.
        UiInstance.DisplayPanel("ScoreProgress_Normal", false);
        UiInstance.DisplayPanel("ScoreProgress_Complete", false);

        // Cleanup tile grid for next use
        Generic.DestroyChildren(m_TileGrid.gameObject);
        m_BottomIntroTween.ResetToBeginning();
        m_TileGroup.gameObject.SetActive(false);
        // Clearing this lets the next ShowMenu credit its run.
        m_Awarded = false;

        // Puts the character back at the tweens' start values so the next show plays the intro
        // from the same pose.
        if (m_FocalPositionTween != null)
        	m_FocalController.localPosition = m_FocalPositionTween.from;
		if (m_FocalScaleTween != null)
        	m_FocalController.localScale = m_FocalScaleTween.from;

        DisplayCharacter(false);
    }

	public override void ViewChange(bool lStatus)
	{
		if (lStatus == true)
		{ DisplayCharacter(true); }
	}

	void Update()
	{
		if (IsScreenActive == true)
		{
			// Pushed every frame so the character window tracks the focal controller while its
			// tweens move it.
			CharacterManager.Instance.DisplayWindowPosition(new Vector2(m_FocalController.localPosition.x, m_FocalController.localPosition.y), m_FocalController.localScale.x, m_FocalController.localEulerAngles.y);
			m_AnimTimer += Time.deltaTime;
			if (m_AnimTimer >= HugoController.Instance.AnimationTime("Idle"))
			{
				m_AnimTimer = 0f;
				HugoController.Instance.PlayAnimationQueued("Idle");
			}

			// Only when this screen is on top: the restart button is hidden while a cloud action
			// is pending, the grid is repositioned only when that visibility changes, and the
			// pending cloud action is handled each frame.
			if(TopScreen == this){
				bool lShowRestartButton = User.Instance.CloudActionRequired == eCloudActionRequired.None;
				if(lShowRestartButton != m_ButtonGridRestartButton.activeSelf){
					m_ButtonGridRestartButton.SetActive(lShowRestartButton);
					m_ButtonGrid.Reposition();
				}
				User.Instance.HandleCloudAction();
			}
		}
	}

    void _InitialiseTiles()
    {
        if (FB.IsLoggedIn)
        {
            m_LoggedInGroup.SetActive(true);
            m_LoggedOutGroup.SetActive(false);
            m_ErrorGroup.SetActive(false);
            // The leaderboard arrives through a callback; a null result shows the error group and
            // leaves any tiles already in the grid in place.
            LeaderboardHelper.GetFriendsLeaderboard(true, lResults =>
            {
				if(lResults == null){
					m_ErrorGroup.SetActive(true);
				}
				else{
					m_MeTileName = null;
					Generic.DestroyChildren(m_TileGrid.gameObject);
					bool lScoreRaised = false;
					// If the player's own entry is below their stored best, it is raised to that
					// best and the list re-sorted; only the first such entry is changed.
					for (int ri = 0; ri < lResults.Length; ri++)
					{
						if(!lResults[ri].IsMe || lResults[ri].Score >= User.Instance.BestScore) continue;
						lResults[ri].Score = User.Instance.BestScore;
						lScoreRaised = true;
						break;
					}

					if(lScoreRaised){
						lResults = LeaderboardHelper.DescendingBubbleSortByResultValue(lResults);
					}

					int count = lResults.Length;
					// With five or fewer tiles, centring on the player's tile is turned off.
					if(count <= 5)
						m_FFGrid.GetComponent<UICenterOnChild>().enabled = false;
					else
						m_FFGrid.GetComponent<UICenterOnChild>().enabled = true;
					
		            for (int i = 0; i < count; i++)
					{
						var tile = Instantiate(m_ScoreTileTemplate);
						tile.name = "ScoreTile_" + i;
						if (lResults[i].IsMe)
						{
							// The rank shown is the list position plus one, so the order after any
							// re-sort sets the ranks.
							tile.Init(lResults[i], 0, i + 1, m_MeColour.BgColor, m_MeColour.FgColor, null, null, this);
							if(count > 5)
							{
								// The centre target is clamped to index 2..count-3 so a window of
								// five stays full. With 8 tiles, the player at 0 centres on
								// ScoreTile_2, at 7 on ScoreTile_5, and at 4 on ScoreTile_4.
								if(i < 2)
									m_MeTileName = "ScoreTile_2";
								else if(i >= count - 2)
									m_MeTileName = "ScoreTile_"+(count-3);
								else
									m_MeTileName = tile.name;
							}
						}
						else
							tile.Init(lResults[i], 0, i + 1, m_NormalColour.BgColor, m_NormalColour.FgColor, null, null, this);

						Generic.ObjectAttach(tile.transform, m_TileGrid.transform);
						tile.transform.localScale = Vector3.one;
						tile.gameObject.SetActive(true);
					}
					m_TileGrid.gameObject.SetActive(true);

					// Layout is deferred to the next frame so the newly created tiles are in place
					// first.
					this.StartCoroutine(_NextFrameGridReposition());
				}
            });
        }
        else
        {
            m_LoggedInGroup.SetActive(false);
            m_LoggedOutGroup.SetActive(true);
        }
    }

    /// <summary>
    /// Waits a frame, lays out and resets the grid, then waits one more frame before centring on
    /// the player's tile, so centring works from the repositioned layout.
    /// </summary>
    IEnumerator _NextFrameGridReposition()
	{
		yield return null;
		m_TileGrid.hideInactive = true;
		m_TileGrid.Reposition();
		m_TileGrid.repositionNow = true;
		m_TileGrid.GetComponent<FFGrid>().ResetPosition();
		yield return null;
		if(!string.IsNullOrEmpty(m_MeTileName))
			m_FFGrid.CenterOnChild(m_MeTileName);
	}
    #endregion

    #region Login Functions

	public void FacebookLoginRequest()
	{
		GameController.Instance.BeginFacebookLogin(new FacebookLoginOperation(_FacebookCallback));
	}

	/// <summary>
	/// Rebuilds the tiles whether or not login succeeded, but only while this screen is active;
	/// after a failure FB.IsLoggedIn is false, so the logged-out group shows.
	/// </summary>
	void _FacebookCallback(bool lSuccess)
	{
		if (IsScreenActive)
		{
			_InitialiseTiles();
		}
	}

    #endregion

	#region Counting / Tweens Management

	/// <summary>
	/// Snaps the intro tween to its end, then counts from 0 up to the run's score over
	/// m_CountingTime and calls ShowCompleteScore when done. Stopping coroutines first ends any
	/// celebration still running.
	/// </summary>
	public void StartCounting()
	{
		m_InitialScoreTween.enabled = false;
		m_InitialScoreTween.transform.localPosition = m_InitialScoreTween.to;
		m_CurrentState = State.Counting;
		StopAllCoroutines();
		m_ScoreLabel.CountUp(0, HUDEndlessPage.Instance.Score, m_CountingTime, ShowCompleteScore);
	}

	/// <summary>
	/// Reached when the count finishes or when Next skips during Counting; forces the label to its
	/// final value and starts every bottom-stage tween.
	/// </summary>
	void ShowCompleteScore()
	{
		StopAllCoroutines();
		m_ScoreLabel.CompleteCountInstant();

		HugoController.Instance.PlayAnimationQueued("IdleTwitch01");
		// The negative timer makes Update's idle loop wait for the twitch clip plus one Idle
		// length before re-queueing Idle.
		m_AnimTimer = HugoController.Instance.AnimationTime("IdleTwitch01")*-1f;
		HugoController.Instance.PlayAnimationQueued("Idle");

		if (m_ScoreScaleTween != null)
		{
			m_ScoreScaleTween.ResetToBeginning();
			m_ScoreScaleTween.PlayForward();
		}

		if (m_ScorePositionTween != null)
		{
			m_ScorePositionTween.ResetToBeginning();
			m_ScorePositionTween.PlayForward();
		}

		m_TileGroup.SetActive(true);
		m_BottomIntroTween.ResetToBeginning();
		m_BottomIntroTween.PlayForward();

		if (m_FocalPositionTween != null)
		{
			m_FocalPositionTween.ResetToBeginning();
			m_FocalPositionTween.PlayForward();
		}

		if (m_FocalScaleTween != null)
		{
			m_FocalScaleTween.ResetToBeginning();
			m_FocalScaleTween.PlayForward();
		}

		m_CurrentState = State.BottomTween;

		// The StopAllCoroutines calls at the top of this method and in StartCounting end any
		// earlier run of this coroutine before it starts again.
		StartCoroutine("_BottomTween_NextFrame");
	}

	IEnumerator _BottomTween_NextFrame()
	{
		yield return null;
		m_ButtonGrid.Reposition();
		m_ButtonGrid.repositionNow = true;

		// Only show High Score stuff if it was a New High Score
		if (m_HighScoreDiff < 0)
		{
			// New best only: swap the banners, queue the celebration clip, and extend the idle
			// wait by its length.
			m_HighScoreBanner.SetActive(true);
			m_ScoreBanner.SetActive(false);

			HugoController.Instance.PlayAnimationQueued("Highscore");
			m_AnimTimer -= HugoController.Instance.AnimationTime("Highscore");

			if (m_HighScoreAudio != null)
			{
				m_HighScoreAudio.Play();
				m_HighScoreAudio.gameObject.SetActive(true);
			}

			// Particles start one per m_ParticleDelayStep, and the remainder pads the sequence to
			// m_HighScoreDuration. Four systems with step 0.25 and duration 2 give 1 second of
			// staggering plus 1 second extra; a duration shorter than the staggering gives no
			// extra.
			float lParticleDelayTotal = m_HighScoreParticles.Length * m_ParticleDelayStep;
			float lExtraDelay = Mathf.Max(m_HighScoreDuration - lParticleDelayTotal, 0f);

			for (int i=0; i < m_HighScoreParticles.Length; i++)
			{
				m_HighScoreParticles[i].gameObject.SetActive(true);
				m_HighScoreParticles[i].Play();
				yield return new WaitForSeconds(m_ParticleDelayStep);
			}

			yield return new WaitForSeconds(lExtraDelay);
		}
		else
		{
			yield return null;
		}
	}

	/// <summary>
	/// Ends the bottom stage, either when a tween finishes or on a Next tap. Every tween is
	/// disabled and its target snapped to the end value, so skipping leaves the same layout as
	/// letting the animation play.
	/// </summary>
	public void BottomTweenComplete()
	{
		m_BottomIntroTween.enabled = false;
		m_BottomIntroTween.transform.localPosition = m_BottomIntroTween.to;

		m_ScoreScaleTween.enabled = false;
		m_ScoreScaleTween.transform.localScale = m_ScoreScaleTween.to;

		m_ScorePositionTween.enabled = false;
		m_ScorePositionTween.transform.localPosition = m_ScorePositionTween.to;

		if (m_FocalScaleTween != null)
		{
			m_FocalScaleTween.enabled = false;
			m_FocalScaleTween.transform.localScale = m_FocalScaleTween.to;
		}

		if (m_FocalPositionTween != null)
		{
			m_FocalPositionTween.enabled = false;
			m_FocalPositionTween.transform.localPosition = m_FocalPositionTween.to;
		}

		m_CurrentState = State.Complete;

		// A tutorial step requested mid-animation waits here so its UI is built over the final
		// layout.
		if (tutorialWaitingForButtonTween)
		{
			UISingletonScreen<PurchaseTutorial>.Instance.SetupTutorialUI();
			tutorialWaitingForButtonTween = false;
		}
	}

	public override void Next()
	{
		// Skip taps do nothing during the intro or once complete.
		switch (m_CurrentState)
		{
		case State.InitialIntro:
			break;
		case State.Counting:
			ShowCompleteScore();
			break;
		case State.BottomTween:
			BottomTweenComplete();
			break;
		case State.Complete:
			break;
		}
	}

	#endregion

	// =========================================================================================================

	#region Button Functions

	public void SharePressed()
	{
	}

	/// <summary>
	/// Fades to black first; hiding, leaving the game and opening the main menu happen in the fade
	/// callback.
	/// </summary>
	public void ContinuePressed()
	{
		// Return to main menu, after call screen transition...
		SingletonMonoBehaviour<ScreenFade>.Instance.FadeScreen(true, Color.black, delegate()
		{
			HideMenu();
	        GameController.Instance.ExitGame();
	        UI.Instance.EndGameCompleteRestartMainMenu();
		});
	}

	/// <summary>
	/// HideMenu is passed as the callback so the restart flow decides when this screen is hidden.
	/// </summary>
	public void RestartPressed()
	{
        // Reset the game
		UI.Instance.EndFlowRestartGame(HideMenu);
	}

	public void DoubleNowPressed()
	{
		// Try fetching the video ad
        HugoAdverts.Instance.DisplayAdvert(HugoAdverts.AdSector.DOUBLE_VIDEO, _DoubleVideoCallback);
	}

	/// <summary>
	/// On success the label counts from the coins to twice that over one second, and the same coin
	/// amount is credited again on top of the credit in ResultInitCallbackOld. Hiding the button
	/// limits this to one doubling per result. Any other result shows a no-ad message.
	/// </summary>
	void _DoubleVideoCallback(BrivaRo.Adverts.AdvertDisplayResult lResult)
	{
		// On watching, display more value
        	if(lResult == BrivaRo.Adverts.AdvertDisplayResult.Success)
        	{
			m_GoldLabel.CountUp(HUDEndlessPage.Instance.Coins, HUDEndlessPage.Instance.Coins * 2, 1f);
			User.Instance.IncrementSettingCloud("Currency_Coins", HUDEndlessPage.Instance.Coins);
			m_DoubleButton.SetActive(false);
        	}
        	else
        	{
			UISingletonScreen<Message>.Instance.DisplaySimpleMessage(LocalisationManager.Instance.GetLocalisation("Error_Title"), LocalisationManager.Instance.GetLocalisation("NoAd"), null, null);
        	}
	}

    #endregion

	#region Award Management

	/// <summary>
	/// The crediting block runs only while m_Awarded is false; the daily word refresh, cutscene
	/// stop and character achievements run on every call.
	/// </summary>
	public void ResultInitCallbackOld()
	{
        LetterPickupManager.Instance.RefreshDailyWordData();

        CutsceneManager.Instance.StopCutscene();
		if (m_Awarded == false)
		{

            List<FuzzNetRequest> lLeaderboardRequests = new List<FuzzNetRequest>();

            // Queues this run's score into the batch, which is sent below only if it is non-empty.
            CheckBestsAndSubmitToServer(LeaderboardType.BestScore, HUDEndlessPage.Instance.Score, lLeaderboardRequests);

            GameController.Instance.RunCount++;

            // All requests go out in one batch, using the REPORT_ERROR error mode.
            if (lLeaderboardRequests.Count > 0)
                GameController.Instance.fuzzNetter.Send(lLeaderboardRequests.ToArray(), new FuzzNetClient.BasicFuzzNetter.Options() { errorMode = FuzzNetClient.BasicFuzzNetter.ErrorMode.REPORT_ERROR });


			int lRunTime = (int)StatsController.Instance.runTime;

            // Void Gold Stats
            User.Instance.IncrementSettingCloud("Currency_Coins", HUDEndlessPage.Instance.Coins);

            HugoController.Instance.ResultMetrics();

            // Calculate Challenge Stats
            if(ChallengeManager.Instance.m_CanShowRewards && ChallengeManager.Instance.Stats != null)
            {
            	Debug.Log("Adding challenge stats for character: "+CharacterManager.Instance.CharacterEnum);
            	// Goal keys combine the goal type with "_" and the character enum, so stats accrue
            	// per character.
            	string characterString = "_"+CharacterManager.Instance.CharacterEnum;
	            ChallengeManager.Instance.Stats.AddToStats(ChallengeManager.ChallengeGoalType.Coins+characterString, HUDEndlessPage.Instance.Coins);
	            ChallengeManager.Instance.Stats.AddToStats(ChallengeManager.ChallengeGoalType.Distance+characterString, UiInstance.m_Distance);
	            ChallengeManager.Instance.Stats.AddToStats(ChallengeManager.ChallengeGoalType.Score+characterString, HUDEndlessPage.Instance.Score);
	            ChallengeManager.Instance.CheckStatsForRewards();
            }
		}

        // Check for Character-dependant Achievement Progress
        switch (CharacterManager.Instance.CharacterIndex)
        {
            // Each run counts toward a per-character achievement; characters not listed earn none
            // here.
            case (int)eAvatar.Miderel:
                FFAchievementManager.Instance.CompleteChallengeTriple("A_HugoRun", "Rank{0}_HugoIsBack");
				break;
            case (int)eAvatar.Hugolina:
                FFAchievementManager.Instance.CompleteChallengeTriple("A_HugolinaRun", "Rank{0}_HugolinaRacerQueen");
				break;
        }
	}

    /// <summary>
    /// Every score is queued for submission and passed to the achievement leaderboard; only the
    /// local best setting is conditional, via CheckBests.
    /// </summary>
    bool CheckBestsAndSubmitToServer(LeaderboardType lLeaderboardType, int lScore, List<FuzzNetRequest> lLeaderboardRequests)
    {
        string key = lLeaderboardType.ToString();

        lLeaderboardRequests.Add(new FuzzNetClient.HugoTrollRace2.LeaderboardOverride.SubmitScore() { LeaderboardKey = key, Score = lScore });

        FFAchievementManager.Instance.UpdateLeaderboard(lLeaderboardType.ToString(), lScore);
        return CheckBests(lLeaderboardType.ToString(), lScore);
    }

	/// <summary>
	/// Writes the new score to the cloud setting of the same name only when it is strictly above
	/// the stored value. Stored 1000 with a new 1000 returns false; with 1250 it stores 1250 and
	/// returns true.
	/// </summary>
	bool CheckBests(string lName, int lNewScore)
	{
        // Get the current best
		int lCurrentBest, lDiff;
		User.Instance.GetSetting(lName, out lCurrentBest);
        lDiff = lNewScore - lCurrentBest;

        if (lDiff > 0)          // big assumption here, if the saved value is higher than the submitted score, no update required
		{
			User.Instance.SetSettingCloud(lName, lNewScore);
			return true;
        }

		return false;
	}

	#endregion

    #region Special Functions

    /// <summary>
    /// Defers the purchase tutorial until BottomTweenComplete.
    /// </summary>
    public void StartTutorialStep()
    {
        tutorialWaitingForButtonTween = true;
    }

    #endregion

    #region Character Functions

	/// <summary>
	/// Hiding resets to an instant Idle clip before stopping the window, so the next display starts
	/// idle.
	/// </summary>
	void DisplayCharacter(bool lShow)
	{
		if (lShow == true)
			CharacterManager.Instance.DisplayCharacterWindow(new Vector2(m_FocalController.localPosition.x, m_FocalController.localPosition.y), m_FocalController.localScale.x, m_FocalController.localEulerAngles.y);
		else
		{
			HugoController.Instance.PlayAnimationInstant("Idle", true);
			CharacterManager.Instance.StopDisplayWindow();
		}
	}

	#endregion

	// =========================================================================================================

	#region RunCountLeaderboardTile Helpers

	void SetButtonEnabled(GameObject lTarget, bool lEnabled)
	{
		// Disabled buttons are drawn at half alpha and lose their 2D collider so taps miss them;
		// the target needs UIWidget, UIButton and BoxCollider2D components.
		UIWidget lWidget = lTarget.GetComponent<UIWidget>();
		lWidget.alpha = (lEnabled == true)
			? 1f
			: 0.5f;

		UIButton lButton = lTarget.GetComponent<UIButton>();
		lButton.GetComponent<BoxCollider2D>().enabled = lEnabled;
	}

	#endregion

    #region Score Progress

    /// <summary>
    /// Sets up two bars as fractions of the level's targetPoints: the old bar tweens to the stored
    /// progress from before this run, and the new bar to progress including this run's score.
    /// </summary>
    void SetupScoreProgress()
    {
        int lCurrentScore = 0;
        TweenProgress lTweenProgress = null;

        // Update score progress level
        int lCurrentLevel;
        User.Instance.GetSetting("ScoreProgress.Level", out lCurrentLevel);
        // Caps the stored level at the last configured one, so past the end the final level
        // repeats.
        lCurrentLevel = Mathf.Min(lCurrentLevel, m_ScoreProgressLevels.Length - 1);

        // Update score
        User.Instance.GetSetting("ScoreProgress.Score", out lCurrentScore);
        lTweenProgress = m_ScoreProgressOld.GetComponent<TweenProgress>();
        // For example, targetPoints 5000 and a stored 2000 gives 0.4.
        lTweenProgress.to = (1f / m_ScoreProgressLevels[lCurrentLevel].targetPoints) * lCurrentScore;
        m_ScoreProgressOld.value = 0f; // make sure progress is zeroed so we can animate it in if necessary
        lTweenProgress.PlayForward();

        lTweenProgress = m_ScoreProgressNew.GetComponent<TweenProgress>();
        lTweenProgress.to = 0;

        // Score accrues only while the bar is not already full; a bar filled on an earlier result
        // whose prize was not collected goes straight to the complete panel.
        if (lCurrentScore < m_ScoreProgressLevels[lCurrentLevel].targetPoints)
        {
            // display the next score; a result shown again has already added it
            if (!m_Awarded)
                lCurrentScore = User.Instance.IncrementSettingCloud("ScoreProgress.Score", HUDEndlessPage.Instance.Score);
            // Continuing the example, a run of 3500 makes 5500, so the new bar goes to 1.1 and the
            // complete panel is shown after one second instead of the normal one.
            lTweenProgress.to = (1f / m_ScoreProgressLevels[lCurrentLevel].targetPoints) * lCurrentScore;
            m_ScoreProgressNew.value = 0f; // make sure progress is zeroed so we can animate it in if necessary

            // have we completed the progress bar?
            if (lCurrentScore >= m_ScoreProgressLevels[lCurrentLevel].targetPoints)
            {
                // wait :)
                Invoke("DisplayCompleteDelayed", 1f);
            }
            else
            {
                // normal panel
                UiInstance.DisplayPanel("ScoreProgress_Normal", true);
            }
        }
        else
        {
            // complete panel
            UiInstance.DisplayPanel("ScoreProgress_Complete", true);
        }
        
        // play
        lTweenProgress.PlayForward();

        // chest images
        var lBoxUIData = SingletonMonoBehaviour<MysteryBox.MysteryBoxManager>.Instance.GetBoxUIData(m_ScoreProgressLevels[lCurrentLevel].mysteryBoxType, MysteryBox.EMysteryBoxStyle.Default);
        // Both chests show the sprite of the current level's mystery box type.
        UiInstance.SetSprite(m_ScoreProgressChest, lBoxUIData.spriteName);
        UiInstance.SetSprite(m_ScoreProgressCompleteChest, lBoxUIData.spriteName);
    }

    /// <summary>
    /// Invoked one second after a bar fills; HideMenu cancels it if the screen closes first.
    /// </summary>
    void DisplayCompleteDelayed()
    {
        UiInstance.DisplayPanel("ScoreProgress_Complete", true);
    }

    // called from script on the complete panel
    public void CollectScoreProgressPrize()
    {
        // Resets the score to 0 and advances the level, capped at the last one, then draws the
        // prize from the level read before the advance, which is the one just completed.
        DisplayCharacter(false);

        // reset score values
        UiInstance.DisplayPanel("ScoreProgress_Complete", false);
        UiInstance.DisplayPanel("ScoreProgress_Normal", true);
        m_ScoreProgressOld.value = 0f;
        m_ScoreProgressNew.value = 0f;
        User.Instance.SetSettingCloud("ScoreProgress.Score", 0);
        int lCurrentLevel;
        User.Instance.GetSetting("ScoreProgress.Level", out lCurrentLevel);
        int lNewLevel = Mathf.Min(m_ScoreProgressLevels.Length - 1, lCurrentLevel + 1);
        User.Instance.SetSettingCloud("ScoreProgress.Level", lNewLevel);
        
        // prize
        var lPrizeInstance = SingletonMonoBehaviour<MysteryBox.MysteryBoxManager>.Instance.RandomPrize(m_ScoreProgressLevels[lCurrentLevel].mysteryBoxType, MysteryBox.EMysteryBoxStyle.Default);
        UISingletonScreen<MysteryBoxRewardsPage>.Instance.AddPendingMysteryBoxPrize(lPrizeInstance);
        UISingletonScreen<MysteryBoxRewardsPage>.Instance.m_Popup = true;
        UISingletonScreen<MysteryBoxRewardsPage>.Instance.ShowMenu();
        // Unity renders higher-depth cameras later, so a depth of 25 draws the cutscene camera
        // over lower-depth ones while the rewards page shows.
        SingletonMonoBehaviour<CutsceneManager>.Instance.CutsceneCamera.depth = 25f;
    }

    #endregion

}
