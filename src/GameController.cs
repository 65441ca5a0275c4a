/*
 * Runs the game's top-level state machine (Null, Loading, CloudSyncing, MainMenu, Intro, Endless,
 * Boss, Death, Result) and the one-time startup around it. Start sets up services and launches the
 * Load coroutine, which builds the endless track and boss content and then enters MainMenu.
 * Entering MainMenu picks a theme, places the intro model and queues CreateTrackObjectPools as
 * trackInitialiser. Update steps that job while the menu shows, and FinishInitialisingTrack drains
 * it when a run begins. Every transition goes through SetState, which calls EndState and then
 * BeginState and raises the exit and begin events around them. Distance stats and several flags
 * are kept in User settings, and application pause, the back key and queued Facebook login
 * operations are also handled here.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Text;
using FuzzNetClient;
using FuzzNetClient.Facebook.SignIn;
using FuzzNetClient.Matchmaking.MatchmakingCommon.Play;
using FuzzNetClient.Store;
using FuzzNetClient.Store.Core;
using FuzzNetColonyCommon.Leaderboard;
using FuzzNetColonyCommon.Matchmaking;
using FuzzNetModelCommon;
using FuzzNetModelCommon.Frames;
using FuzzNetModelCommon.ResponseFrames;
using ResourceMan;

/// <summary>
/// Scene-wide singleton; other systems reach it through
/// SingletonMonoBehaviour&lt;GameController&gt;.Instance and drive the game only through the public
/// transition methods, never by writing m_GameState directly.
/// </summary>
public class GameController : SingletonMonoBehaviour<GameController>, ValidationUtility.IValidatable
{
	#region Public Delegates
	/// <summary>
	/// Handlers receive the state being left and the state being entered, in that order.
	/// </summary>
	public delegate void StateChange(State pOldState, State pNewState);
	public delegate void PauseDelegate(bool lState);
	public delegate void backButtonDelegate();
	public delegate void EndlessStart(Context pTheme);	
	
	#endregion
	
	#region Event handles
	/// <summary>
	/// Raise order for one transition: OnWillExitState and OnDidExitState from EndState, then
	/// OnWillBeginState and OnDidBeginState from BeginState; OnWillBeginState still sees the old
	/// state as m_GameState.
	/// </summary>
	public event StateChange OnWillExitState;
	public event StateChange OnDidExitState;
	public event StateChange OnWillBeginState;
	public event StateChange OnDidBeginState;
	/// <summary>
	/// OnRunWillStart fires on entering Intro, OnRunWillEnd from RunEnd, and OnRunWillReset on
	/// every entry into MainMenu.
	/// </summary>
	public event EndlessStart OnRunWillStart;
	public event Action OnRunWillEnd;
	public event Action OnRunWillReset;
	
	/// <summary>
	/// Subscriptions go to m_PauseCallback; Awake overwrites that delegate with
	/// ApplicationPauseCallback, so handlers added before Awake runs are dropped.
	/// </summary>
	public event PauseDelegate PauseCallback{
		add{
			m_PauseCallback += value;
		}
		
		remove{
			m_PauseCallback -= value;
		}
	}

	#endregion

	private const float kLoadingBarInitial = 0.1f;

	[Header("~ Technical ~")]
	public int m_FPSLimitInEditor = 60;
	public int m_FPSLimitInEditorRange = 5;
	public bool m_FPSLimitInEditorEnabled = false;

	/// <summary>
	/// While true, ApplicationPauseCallback neither freezes time on pause nor shows the pause menu
	/// on resume; OnApplicationPause clears it after each resume has been handled.
	/// </summary>
	private bool m_SkipPauseOnNextResume = false;

	/// <summary>
	/// Warmed once near the end of Load, after the track and boss build jobs, so the first frames
	/// of play don't compile these variants.
	/// </summary>
	[SerializeField]
	[Header("~ Warmup Shaders")]
	[Tooltip("To update, play the game and record the shader variants used during a play session from the editor (under Graphics Settings), save them out as an asset")]
	ShaderVariantCollection m_WarmupShaders;

	public FuzzNetClient.ConnectivityMonitor.IndicatorController OfflineIndicatorController;


	/// <summary>
	/// Theme 0, sub-theme 0, not a transition; Start saves it as the current theme, and MainMenu
	/// falls back to it when the saved theme is missing or not valid for the active package.
	/// </summary>
	public EndlessThemeDescriptor defaultThemeDescriptor = EndlessThemeDescriptor.CreateTheme(0, 0, /*isTransition:*/false);

	/// <summary>
	/// Index into _themePackageSet.gameThemePackages used by GetActiveThemePackage; it must be a
	/// valid index for that array.
	/// </summary>
	[HideInInspector] [SerializeField]
	int activeThemePackageId = 0;

	[SerializeField]
	[Header("~ Theme Setup ~")]
	GameThemePackageSet _themePackageSet;

	[HideInInspector]
	[SerializeField]
	bool _hideTrackGizmos = false;

	/// <summary>
	/// The endless track root is placed at this z. Hugo is then placed at -endlessTrackOffsetZ
	/// relative to the current node, and the intro root hides once Hugo passes endlessTrackOffsetZ
	/// + 100. With -40 that means z &gt; 60.
	/// </summary>
	[SerializeField]
	[Tooltip("This is used to ensure the end of the animation matches up with startline correctly. See Startline.base")]
	private float endlessTrackOffsetZ = -40;

	[Header("~ Endless Track Builder ~")]
	[SerializeField]
	private EndlessTrackControllerData endlessTrackControllerData;
	/// <summary>
	/// Not set from the inspector: Load creates it from endlessTrackControllerData.
	/// </summary>
	[HideInInspector]
	public EndlessTrackController endlessTrackController;
	[SerializeField]
	private IntroController introController;
	[SerializeField]
	[Tooltip("This is disabled when the intro track is out of sight. Parent things in the scene to this to only be shown when the intro track is")]
	GameObject introRoot;
	/// <summary>
	/// Instance of the theme's intro prefab; each MainMenu entry destroys the previous one and
	/// parents a new one under introRoot.
	/// </summary>
	GameObject introModel;

	public DecorationLevel decorationLevel = DecorationLevel.Fantastic;

	[Header("~ Track Lists ~")]
	public TrackSectionListData tutorialTrackList;
	public EndlessTrackCriteriaData startTrackCriteria;
	public EndlessTrackCriteriaData newThemeStartTrackCriteria;

	[Header("~ Debug Start Data ~")]
	public bool debugStartModeEnabled = false;
	public EndlessState.DebugStartMode debugStartMode = EndlessState.DebugStartMode.Default;
	public EndlessState.DebugStartData debugStartData;

	/// <summary>
	/// Lazy cache for UserNotificationsEnabled; null until the first read loads it from User
	/// settings.
	/// </summary>
	Nullable<bool> m_UserNotifications = null;

	public bool debugDisableRandom = false;

	/// <summary>
	/// Set when Intro begins and cleared in RunEnd.
	/// </summary>
	bool m_IsRunActive = false;

	State m_GameState;

	/// <summary>
	/// Theme of the most recent endless node, refreshed every Endless frame; used to stop
	/// distanceInTheme from growing inside transition zones.
	/// </summary>
	EndlessThemeDescriptor lastEndlessTheme;

	/// <summary>
	/// Wall-clock time of the last system pause, read on resume to log how long the app was away.
	/// </summary>
	DateTime m_SystemTime;

	/// <summary>
	/// -1 means no time scale is saved. The first pause stores the current scale, and a resume that
	/// does not show the pause menu restores it and resets this to -1.
	/// </summary>
	float m_OldTimeScale = -1.0f;

	float lastFrameTime  = 0f;

	/// <summary>
	/// Last pause state passed on, so that repeated focus and pause events with the same value
	/// reach m_PauseCallback only once.
	/// </summary>
	bool m_Paused = false;

	[Header("~ Stats ~")]
	public GameController.Stats stats = new GameController.Stats();

	[Header("~ Hide items ~")]
	public float hideRangeStart = 10f;
	public float hideRangeTarget = 50f;
	public float hideRangeVelocity = 25f;

	[Header("~ Bonus ~")]
	public DailyBonusRewards[] dailyRewards = new DailyBonusRewards[5];
	public int dailyVideoGemRewards = 2;

	//Pause callback function
	PauseDelegate m_PauseCallback;
	/// <summary>
	/// Cleared by every BeginState, so a screen or state must set it again after each transition.
	/// </summary>
	backButtonDelegate m_backButtonDel = null;
	
	[SerializeField]
	private bool _tutorialComplete = false;
	/// <summary>
	/// Set by ResetLaneItemsNextFixedUpdate and consumed in FixedUpdate once an active track
	/// controller exists.
	/// </summary>
	bool resetLaneItemsPending = false;

	/// <summary>
	/// Enumerator from CreateTrackObjectPools. Update advances it one step per frame in MainMenu,
	/// and FinishInitialisingTrack drains the rest; null when no pool build is pending.
	/// </summary>
	IEnumerator trackInitialiser;
	/// <summary>
	/// 0..1 progress of the pool build, reported by UpdatePoolsForTheme; FinishInitialisingTrack
	/// rescales whatever is left of it.
	/// </summary>
	public float trackInitialiserProgress { get; private set; }
	/// <summary>
	/// Set at the end of FinishInitialisingTrack. After that, MainMenu no longer queues a pool
	/// build and later runs skip straight to placing the starting tracks.
	/// </summary>
	bool isTrackInitialised = false;
	public float yieldTime = 0.05f;
	/// <summary>
	/// Created with a 1/120 s (about 8.3 ms) per-frame budget for menu-time building;
	/// FinishInitialisingTrack raises maxProcessTime to 1/45 s (about 22 ms) once the intro is
	/// playing.
	/// </summary>
	YieldTimer trackYieldTimer;

	int moonbugToggleDebugStartFuncId = -1;

	/// <summary>
	/// Looks up the "Default" netter on every access rather than caching it.
	/// </summary>
	public AuthenticatedFuzzNetter fuzzNetter
	{
		get
		{
			return FuzzNetterManager.Instance["Default"];
		}
	}

	public GameThemePackageSet themePackageSet
	{
		get
		{
			return _themePackageSet;
		}
	}

	/// <summary>
	/// Indexes the package array directly, without a range check.
	/// </summary>
	public GameThemePackage GetActiveThemePackage()
	{
		return themePackageSet.gameThemePackages[activeThemePackageId];
	}

	/// <summary>
	/// Reads true if either this flag or the global helper flag is set; writing sets both.
	/// </summary>
	public bool hideTrackGizmos
	{
		get
		{
			return _hideTrackGizmos || TrackSystemHelper.hideTrackGizmos;
		}
		set
		{
			_hideTrackGizmos = value;
			TrackSystemHelper.hideTrackGizmos = value;
		}
	}

	public bool isLoading { get; private set; }
	/// <summary>
	/// Seeds Unity's random generator from the current millisecond, a value from 0 to 999.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		
		UnityEngine.Random.seed = System.DateTime.Now.Millisecond;

		//Allow TrackSystemHelper to be fully initialized before we override with editor settings.
		TrackSystemHelper.hideTrackGizmos = hideTrackGizmos;
		
		{
			UnityEngine.Debug.Log("Cheats Inactive");
			// Puts MoonBug into its PreventStop behaviour and disables the component.
			MoonBug moonBug = GetComponent<MoonBug>();
			moonBug.m_State = MoonBug.eBehaviors.PreventStop;
			moonBug.enabled = false;
		}
		BackButtonEnabled = true;

		// Replaces any earlier pause subscribers with ApplicationPauseCallback.
		m_PauseCallback = new PauseDelegate(ApplicationPauseCallback);
	}
	
	/// <summary>
	/// Startup order matters: the resource manager must exist before theme indexes load, stats must
	/// be loaded before anything saves them, and Load is started only after the UI has begun the
	/// game.
	/// </summary>
	public void Start()
	{
		// Debug start mode is always switched off at startup, whatever the inspector says.
		if (debugStartModeEnabled) debugStartModeEnabled = false;

		AddMoonBugFuncs();

		// m_GameState starts as Null, the enum's first member, so the force flag is needed;
		// without it SetState(Null) would do nothing and BeginState would never run.
		SetState(State.Null, true);

		Time.timeScale = 1.0f;
		
		SingletonMonoBehaviour<CameraController>.Instance.focusTransform = SingletonMonoBehaviour<HugoController>.Instance.m_HugoTransformRoot;		
		
		// FirstPlayedDate is written only when no value is stored yet, as an epoch value of the
		// current time, so later launches keep the first one.
		long lFirstPlayedDate = 0;
		if (!SingletonMonoBehaviour<User>.Instance.GetSetting("FirstPlayedDate", out lFirstPlayedDate))
		{
			MoonBug.Log( string.Format("Day 1 Offer - FirstPlayedDate {0}", System.DateTime.Now.ToShortTimeString()) );
			lFirstPlayedDate = FuzzNetTime.DateTimeToEpoch(System.DateTime.Now, true);
			SingletonMonoBehaviour<User>.Instance.SetSetting("FirstPlayedDate", lFirstPlayedDate);
		}
		
		// A fresh resource manager is created before any theme index or theme asset is loaded
		// through ResMan.Instance.
		ResourceMan.ResMan.Instance = new ResourceMan.ResMan(false);

		var themes = GetActiveThemePackage().GetAllThemes();
		var themesBuilder = new StringBuilder();

		for(int i=0; i<themes.Count; ++i)
		{
			ResourceMan.ResMan.Instance.LoadThemeIndex(themes[i], /*preloadedContainer*/ null);
			themesBuilder.Append(themes[i]);
			themesBuilder.Append(", ");
		}
		
		// Must run before any SaveStats; SaveStats logs an error when stats were never loaded,
		// because saving would overwrite the stored distances.
		stats.LoadStats();

		// A missing setting counts as tutorial not complete.
		if (!SingletonMonoBehaviour<User>.Instance.GetSetting("TutorialComplete", out _tutorialComplete))
			_tutorialComplete = false;
		
		EndlessState.SaveTheme(this.defaultThemeDescriptor);

		UnityEngine.Debug.Log("Loaded Tutorial Complete state: " + (_tutorialComplete ? "true" : "false"));

		// First store request passes no netter; each reconnect below requests it again with the
		// authenticated one.
		StoreDataCacheManager.GetCachedStoreData(null, OnStoreDataCacheManagerReady);

		// On every connection-up event this re-registers push notifications, refreshes store data
		// and restores the Facebook session. Bulletins are requested whether or not the restore
		// succeeded, and a successful restore also marks the account connected and registers
		// again.
		ConnectivityMonitor.Primary.OnConnectionUp += (fuzznet) =>
		{
			StartCoroutine(UpdatePushNotificationRegistration(0.0f));
			StoreDataCacheManager.GetCachedStoreData(fuzzNetter, OnStoreDataCacheManagerReady);

			FacebookLoginManager.Instance.RestoreFacebookSession(fuzzNetter, (facebookRequest) =>
			{
				UnityEngine.Debug.Log("[Facebook] RestoreFacebookSession callback was called.");
				if (facebookRequest != null && facebookRequest.fuzznetResponse != null)
				{
					FacebookConnected();
					StartCoroutine(UpdatePushNotificationRegistration(0.0f));
				}

				SingletonMonoBehaviour<BulletinManager>.Instance.RequestBulletins(0);
			});
		};

		ConnectivityMonitor.Primary.OnConnectionDown += (fuzzNetter) =>
		{
		};
		
		OfflineIndicatorController = new ConnectivityMonitor.IndicatorController(ConnectivityMonitor.Primary);
		OfflineIndicatorController.OnDisplayStatusChange += OnConnectivityStatusDisplayChange;
		
		SingletonMonoBehaviour<UI>.Instance.BeginGame();
		// Leaving Null runs no EndState work, so this only raises the state events and applies
		// Loading's never-sleep setting.
		SetState(State.Loading, false);

		// Runs when Load finishes: reloads characters, forces a garbage collection, enters
		// MainMenu (which queues the pool build) and only then clears isLoading and tells the UI
		// loading ended.
		Action OnLoadComplete = ()=>
		{
			//This causes a lot of garbage but can't fix this until we rework the intro/tutorial.
			SingletonMonoBehaviour<CharacterManager>.Instance.ReloadCharacter();
			SingletonMonoBehaviour<CharacterManager>.Instance.InitOppositeCharacter( eAvatar.None );

			System.GC.Collect();

			SetState(State.MainMenu, false);
			isLoading = false;
			SingletonMonoBehaviour<UI>.Instance.LoadingEndCallback();

			//Stop us showing the offline indicator during load
			SingletonMonoBehaviour<GameController>.Instance.OfflineIndicatorController.IsInsideDisplayableZone = true;


		};
		
		// Forwards the 0..1 load progress straight to the loading screen bar.
		Action<float> OnProgressReport = (float pProgress)=>
		{
			UISingletonScreen<LoadingScreen>.Instance.SetLoadingProgress(pProgress);
		};

		// Load gets the active theme package, no forced tutorial, a yieldTime per-frame budget and
		// the two callbacks above.
		IEnumerator job = Load( GetActiveThemePackage(), false, new YieldTimer(yieldTime), OnLoadComplete, OnProgressReport );

		StartCoroutine( job );

		// The language-loaded callback must be set before Init so the first language load also
		// reports its metric.
		SingletonMonoBehaviour<LocalisationManager>.Instance.LoadLanguageCallback = LoadLocalisationMetric;
		SingletonMonoBehaviour<LocalisationManager>.Instance.Init();
		
		// Dont use User repeatedly use the specific one.
		SingletonMonoBehaviour<User>.Instance.OnCloudDataDownloaded += OnCloudDataDownloaded;
		SingletonMonoBehaviour<User>.Instance.OnResetCloudData += OnResetCloudData;

		SingletonMonoBehaviour<MessageScreens.MessageManager>.Instance.SetTutorialComplete(tutorialComplete);
	}

	/// <summary>
	/// Debug start mode counts as tutorial complete when read. The setter writes the cloud setting
	/// only when the value changes.
	/// </summary>
	public bool tutorialComplete 
	{ 
		get
		{
			return debugStartModeEnabled || _tutorialComplete;
		}
		
		set
		{
			if(_tutorialComplete != value)
			{
				SingletonMonoBehaviour<User>.Instance.SetSettingCloud("TutorialComplete", value);
				_tutorialComplete = value;
			}
		}
	}	
	
	/// <summary>
	/// Incremented each time Boss begins and reset to 0 in RunEnd.
	/// </summary>
	public int BossPlayCounterThisRun { get; private set; }
	/**
	 * Cross platform use notification setting.
	 * */
	public bool UserNotificationsEnabled
	{
		get{
			if (m_UserNotifications == null)
			{
				bool _userEnabled;
				if (!SingletonMonoBehaviour<User>.Instance.GetSetting("UserNotifications", out _userEnabled))
					_userEnabled = true;
				
				m_UserNotifications = _userEnabled;
			}
			return m_UserNotifications.Value;
		}
		
		set{
			if (UserNotificationsEnabled != value)
			{
				m_UserNotifications = value;
				SingletonMonoBehaviour<User>.Instance.SetSetting("UserNotifications", m_UserNotifications.Value);
			}
		}
	}

	/// <summary>
	/// Seconds of unscaled time since the last BeginState, so it keeps counting while the game is
	/// frozen with timeScale 0.
	/// </summary>
	public float gameStateAge { get; private set; }

	public backButtonDelegate BackButtonFN
	{
		get{
			return m_backButtonDel;
		}
		
		set{
			m_backButtonDel = value;
		}
	}

	public float MainMenuLoadingProgress { get; private set; }

	public bool BackButtonEnabled { get; set; }

	public int RunCount { get; set; }

	/// <summary>
	/// Points at the endless controller in Endless and at the boss track controller in Boss; it
	/// stays null until one of those states first begins.
	/// </summary>
	public ITrackController ActiveTrackController { get; private set; }

	/// <summary>
	/// State work runs only while timeScale is above 0, so a frozen game also pauses the menu pool
	/// build and distance stats. Facebook operations and the back key are handled every frame
	/// regardless.
	/// </summary>
	void Update()
	{
		gameStateAge += Time.unscaledDeltaTime;
		if (Time.timeScale > 0.0f)
		{
			switch(state)
			{
				case State.MainMenu:
				{
					if( trackInitialiser != null )
					{
						// One MoveNext per frame; when the build ends, the screen may sleep again,
						// having been kept awake in MainMenu until the track is initialised.
						if( !trackInitialiser.MoveNext() )
						{
							trackInitialiser = null;
							Screen.sleepTimeout = SleepTimeout.SystemSetting;
						}
					}
				}break;
				case State.Endless:
				{
					
					if (introRoot.activeSelf)
					{
						// The intro scenery hides once Hugo's front is 100 units past the track
						// origin; with an offset of -40 that happens at z > 60.
						if (SingletonMonoBehaviour<HugoController>.Instance.GetHugoCollisionFront().z > endlessTrackOffsetZ + 100)
						{
							introRoot.SetActive(false);
						}
					}

					// The camera curve advances by the distance Hugo moved this frame, with the
					// effects manager's maximum draw distance passed along.
					SingletonMonoBehaviour<CameraController>.Instance.trackCurveAnimator.AddDistance(SingletonMonoBehaviour<HugoController>.Instance.CurrentVelocityDelta, SingletonMonoBehaviour<EffectsManager>.Instance.GetMaxDrawDistance());
					
					// Update the targetVelocity according to the speed of the current track segment
					SingletonMonoBehaviour<HugoController>.Instance.TargetVelocity = endlessTrackController.GetHugoTargetVelocity();
					
					// Distances count only after the tutorial. The total uses the raw per-frame
					// delta, while distanceInTheme is scaled by DistanceScale and goes back to 0
					// inside transition nodes.
					if (tutorialComplete)
					{
						stats.endlessDistanceSinceTutorial += SingletonMonoBehaviour<HugoController>.Instance.CurrentVelocityDelta;
						// With no current node, lastEndlessTheme keeps the theme from the previous
						// frame.
						if (endlessTrackController.currentNode)
							lastEndlessTheme = ((EndlessTrackNodeData)endlessTrackController.currentNode.userData).themeDescriptor;

						// Don't count transition zones as part of the theme.
						if (lastEndlessTheme.isTransition == true)
						{
							stats.distanceInTheme = 0.0f;
						}
						else
						{
							stats.distanceInTheme += SingletonMonoBehaviour<HugoController>.Instance.CurrentVelocityDelta * SingletonMonoBehaviour<HugoController>.Instance.DistanceScale;
						}
					}

				}break;
			}
		}
		
		UpdateFacebookOperations();
		
		// Escape corresponds to the Android back key; the handler fires on key release and only if
		// a state or screen has set one.
		if (BackButtonEnabled)
		{
			//New Android back button.
			if(Input.GetKeyUp(KeyCode.Escape))
			{
				if(BackButtonFN != null)
				{
					BackButtonFN();
				}

			}
		}
		
	}

	/// <summary>
	/// Lane items are reset here, in the physics step rather than mid-frame; the request stays
	/// pending until an active track controller exists.
	/// </summary>
	public void FixedUpdate()
	{
		if (resetLaneItemsPending && ActiveTrackController != null)
		{
			resetLaneItemsPending = false;
			ActiveTrackController.ResetLaneItems();
		}
	}
	
	//Should pause the game!
	void OnApplicationFocus(bool lHasFocus)
	{
		OnApplicationPause(!lHasFocus);
	}
	
	/// <summary>
	/// A pause is always passed on, but a resume is passed on only when no takeover advert is
	/// active. The m_Paused comparison drops a repeat, for example a focus loss followed by a pause
	/// that both report true. The skip flag is cleared after the callback has run, so that resume
	/// still sees it.
	/// </summary>
	void OnApplicationPause(bool lPause)
	{
		if( lPause || !SingletonMonoBehaviour<HugoAdverts>.Instance.isTakeoverAdActive )
		{
			//Dont throw pause events when an advert is shown.
			UnityEngine.Debug.Log("OnApplicationPause " + lPause);
			if (m_Paused != lPause)
			{
				UnityEngine.Debug.Log("OnApplicationPuase - pause flip passed");
				m_Paused = lPause;
				
				if (m_PauseCallback != null)
				{
					UnityEngine.Debug.Log("OnApplicationPause - pause callback found");
					m_PauseCallback(m_Paused);
				}
			}
		}
		
		if( !lPause )
		{
			m_SkipPauseOnNextResume = false;
		}
	}

	/*
		 * WARNING: This is to resolve bug 3292 (subsequent advert), but is unreliable.
		 *	It relies on OnApplicationPause being the very next event fired by the system after invoking Social-Platform
		 *  post/tweet.
	*/
	public void SkipPauseOnNextResume( bool lSkip )
	{
		m_SkipPauseOnNextResume = lSkip;
	}

	/// <summary>
	/// On pause it records the time, saves stats unless the state is Null, keeps the first time
	/// scale, and freezes time only in Endless with Hugo in a state other than None or Damaged. On
	/// resume, Endless or Boss with an active Hugo shows the pause menu and leaves the time scale
	/// alone; otherwise the saved scale is restored.
	/// </summary>
	void ApplicationPauseCallback(bool lPause)
	{
		if (lPause == true)
		{
			UnityEngine.Debug.Log("[AdvertTest] System Paused");
			
			m_SystemTime = System.DateTime.Now;
			
			if(state != GameController.State.Null)
				stats.SaveStats();
			
			// Only the first pause of a sequence stores the scale, so a second pause after
			// freezing does not record 0 as the value to restore.
			if (m_OldTimeScale < 0.0f)
				m_OldTimeScale = Time.timeScale;
			
			if( (!m_SkipPauseOnNextResume)											&&
			    state==GameController.State.Endless									&&
			    SingletonMonoBehaviour<HugoController>.Instance.HugoState != HugoController.eState.None	&&
			    SingletonMonoBehaviour<HugoController>.Instance.HugoState != HugoController.eState.Damaged)
			{
				// Freeze time if we are paused since we could be a Statemachine being shut down.
				Time.timeScale = 0.0f;
			}
		}else{
			//resumed
			RunCount = 0;
			
			UnityEngine.Debug.Log( string.Format("[AdvertTest] System Resume Delay = {0} Minutes", (System.DateTime.Now.Subtract(m_SystemTime).TotalMinutes).ToString() ) );
			
			UnityEngine.Debug.Log("[HACK]Skip flag state: " + m_SkipPauseOnNextResume);
			
			// Boss is included here although a pause freezes time only in Endless, so a resumed
			// boss fight also opens the pause menu.
			if( !m_SkipPauseOnNextResume &&
			    (state==GameController.State.Endless || state == GameController.State.Boss) &&
				SingletonMonoBehaviour<HugoController>.Instance.HugoState != HugoController.eState.None	&&
				SingletonMonoBehaviour<HugoController>.Instance.HugoState != HugoController.eState.Damaged )
			{
				// only present pause menu when appropriate
				if(!UIScreen.IsScreenInStack( UISingletonScreen<PauseMenu>.Instance ))
				{
					UISingletonScreen<PauseMenu>.Instance.ShowMenu();
				}
				
			}else if(m_OldTimeScale >= 0.0f){
				// Normal time of for whatever other reason 
				Time.timeScale = m_OldTimeScale;
				m_OldTimeScale = -1.0f;
			}
			
			if((System.DateTime.Now.Subtract(m_SystemTime).TotalHours > 24.0f))
			{
			}
		}
	}

	/// <summary>
	/// Static, so the window's open state and position are shared across instances;
	/// ToggleDebugWindow flips it.
	/// </summary>
	static DebugWin debugProps = new DebugWin();
	
	private class DebugWin
	{
		public Rect window;
		
		public bool show = false;
	}

	void ToggleDebugWindow()
	{
		debugProps.show = !debugProps.show;
	}

	/// <summary>
	/// Shows the screen sleep setting (the two named constants by name, any other value as seconds)
	/// and the target frame rate, plus a Close button; DragWindow makes the whole window draggable.
	/// </summary>
	void DrawWindow(int pWindowId)
	{
		string sleepTimeoutLabel;
		switch (Screen.sleepTimeout)
		{
			case SleepTimeout.NeverSleep: sleepTimeoutLabel = "NeverSleep"; break;
			case SleepTimeout.SystemSetting: sleepTimeoutLabel = "SystemSetting"; break;
			default: sleepTimeoutLabel = Screen.sleepTimeout + " secs"; break;
		}
		
		GUILayout.Label(string.Format("Sleep timer: {0}", sleepTimeoutLabel));
		GUILayout.Label(string.Format("Target FPS: {0}", Application.targetFrameRate));
	
		GUILayout.Space(4);
		if (GUILayout.Button("Close"))
		{
			debugProps.show = false;
		}
		
		GUI.DragWindow();
	}

	void OnTrackScenesLoaded()
	{
		Debug.Log("[TrackBuilder] Track scenes loaded");
	}

	/// <summary>
	/// Sends the metric one second later; Invoke finds the method by name, so the string must match
	/// LoadLocalisationInvoke exactly.
	/// </summary>
	public void LoadLocalisationMetric()
	{
		Invoke("LoadLocalisationInvoke", 1.0f);
	}

	/// <summary>
	/// Logs a "Loaded Localisation" event whose single parameter is the current language.
	/// </summary>
	public void LoadLocalisationInvoke()
	{
		string lEventName = "Loaded Localisation";
		Dictionary<string, string> localisationMetric = new Dictionary<string, string>();
		localisationMetric.Add("Locale", LocalisationManager.Instance.CurrentLanguage);
		MetricsManager.LogEventWithParameters(lEventName, localisationMetric);
	}

	public void CheckCollectLeaderboard()
	{
	}

	/// <summary>
	/// The same store fronts go first to in-app purchasing and then to the store.
	/// </summary>
	public void OnStoreDataCacheManagerReady(GetStoreFrontsResponse response)
	{
		InAppPurchaseManager.Instance.Prepare(response.StoreFronts);
		StoreManager.Instance.InitStore(response.StoreFronts);
	}

	public void OnConnectivityStatusDisplayChange(bool showOfflineIndicator)
	{
	}

	
	/// <summary>
	/// Waits waitTime seconds, then registers with the two-letter language code if notifications
	/// are enabled, or unregisters if they are not.
	/// </summary>
	public IEnumerator UpdatePushNotificationRegistration(float waitTime = 0.0f)
	{
		yield return new WaitForSeconds(waitTime);
		
		if (UserNotificationsEnabled)
		{
			HugoNotificationMgr.Instance.RegisterForNotifications(fuzzNetter, LocalisationManager.Instance.GetLocalisationAs2CharCode());
		}
		else
		{
			HugoNotificationMgr.Instance.UnregisterForNotifications();
		}
	}

	/// <summary>
	/// Raises OnRunWillEnd before saving stats, then resets the per-run boss counter and the run
	/// flag; it does not change state.
	/// </summary>
	public void RunEnd()
	{
		if (OnRunWillEnd != null)
		{
			OnRunWillEnd();
		}
		stats.SaveStats();
		BossPlayCounterThisRun = 0;
		m_IsRunActive = false;
	}

	/// <summary>
	/// Returns to MainMenu; the intro model, theme and track are rebuilt by MainMenu's BeginState.
	/// </summary>
	public void ExitGame()
	{
		MoonBug.Log("[GameController] ExitGame");

		BackButtonFN = null;
		SetState(State.MainMenu, false);
		
		//Stop us showing the offline indicator during main menu.
		SingletonMonoBehaviour<GameController>.Instance.OfflineIndicatorController.IsInsideDisplayableZone = true;

	}

	/// <summary>
	/// Clears the tutorial flag through its setter, which writes the cloud setting, then zeroes
	/// both distances and saves them.
	/// </summary>
	public void ResetTutorial()
	{
		tutorialComplete 					= false;
		
		stats.distanceInTheme 				= 0.0f;
		stats.endlessDistanceSinceTutorial 	= 0.0f;
		
		stats.SaveStats();
	}
	
	/// <summary>
	/// Defers the lane reset to the next FixedUpdate that has an active track controller.
	/// </summary>
	public void ResetLaneItemsNextFixedUpdate()
	{
		resetLaneItemsPending = true;
	}
	/// <summary>
	/// Waits one frame, then waits for the performance detector, then runs the endless build and
	/// the boss load in sequence. Progress goes 0..1/3 for the first job and 1/3..2/3 for the
	/// second; for example, a build progress of 0.5 reports 0.167 and a boss progress of 0.5
	/// reports 0.5. Shaders are then warmed, progress goes to 1, and the ready callback runs two
	/// frames later.
	/// </summary>
	IEnumerator Load(GameThemePackage pGameThemePackageToLoad, bool pForceTutorial, YieldTimer pTimer, Action pOnEndlessTrackReady, Action<float> pOnProgressReport = null)
	{
		isLoading = true;

		if( pOnProgressReport != null )
		{
			pOnProgressReport(0);
		}
		
		//Wait a frame so the loading screen can animate in etc
		int startFrame = Time.frameCount;
		// Waits exactly one frame so the loading screen can animate in before heavy work starts.
		while(Time.frameCount - startFrame < 1)
		{
			yield return null;
		}
		
		Stopwatch overall = new Stopwatch();
		Stopwatch processing = new Stopwatch();
		overall.Start();
		
		SingletonMonoBehaviour<PerformanceDetector>.Instance.calculatePerformanceLevel();
		while(!SingletonMonoBehaviour<PerformanceDetector>.Instance.isComplete)
		{
			yield return null;
		}
		UnityEngine.Debug.Log("[TrackBuilder] Performance detector took: " + overall.Elapsed.TotalSeconds);
		
		// Creating the controller also initialises its sub-controllers, and the root is shifted to
		// endlessTrackOffsetZ before anything is built.
		int frameStart = Time.frameCount;
		//Build the endless track, this initilises trackcontoller and the subcontrollers.
		endlessTrackController = EndlessTrackController.Create(endlessTrackControllerData);
		endlessTrackController.transform.position = new Vector3(0, 0, endlessTrackOffsetZ);
		
		//Set up the jobs
		List<IEnumerator> jobs = new List<IEnumerator>();
		
		IEnumerator job = endlessTrackController.Build(pGameThemePackageToLoad.endlessThemePackage, decorationLevel, pTimer,
		                                               (float progress) =>
		{
			//This job gets 1/3rd
			if( pOnProgressReport != null ) pOnProgressReport((0 + progress) / 3);
		});
		jobs.Add(job);
		
		job = Scylla.Instance.Load(pGameThemePackageToLoad.bossThemePackage, decorationLevel, pTimer,
		                           (float progress) =>
		{
			//This job gets 1/3rd
			if( pOnProgressReport != null ) pOnProgressReport((1 + progress) / 3);
		});
		jobs.Add(job);
		
		
		// Nested jobs are stepped by hand and their yield values passed up. The processing
		// stopwatch pauses around each yield, and pTimer.ResumedFromYield gives the job a fresh
		// per-frame budget after resuming.
		for(int i=0; i<jobs.Count; ++i)
		{
			processing.Start();
			while(jobs[i].MoveNext())
			{
				processing.Stop();
				yield return jobs[i].Current;
				processing.Start();
				pTimer.ResumedFromYield();
			}
		}
		
		
		if( pOnProgressReport != null ) pOnProgressReport(2f / 3f);
		
		m_WarmupShaders.WarmUp();
		
		if( pOnProgressReport != null ) pOnProgressReport(1f);
		
		// Two more frames pass before the ready callback.
		for(int i=0; i<2; ++i)
			yield return 0;
		
		
		if (pOnEndlessTrackReady != null)
			pOnEndlessTrackReady();
	}

	/// <summary>
	/// Does nothing once the track is initialised. Otherwise it resets progress, makes a 1/120 s
	/// timer and forwards each yield of the pool update for the given theme, logging an error if
	/// reported progress ever goes down.
	/// </summary>
	public IEnumerator CreateTrackObjectPools(int pThemeIndex)
	{
		if( !isTrackInitialised )
		{
			trackInitialiserProgress = 0;
			trackYieldTimer = new YieldTimer(1.0f / 120.0f);

			IEnumerator job =
				endlessTrackController.UpdatePoolsForTheme(pThemeIndex, /*refreshObjects:*/true, trackYieldTimer,
				                                           (float progress)=>
				{
					if(progress < trackInitialiserProgress)
					{
						Debug.LogError("[Track] Sanity check failed - did not expect progress report to go backwards! Delta: " + (progress - trackInitialiserProgress));
					}
					
					trackInitialiserProgress = progress;
				});


			while(job.MoveNext())
			{
				yield return job.Current;
			}
		}
	}
	

	//This is separated out so we can start streaming the world in while the intro is playing.
	public IEnumerator FinishInitialisingTrack( Action OnComplete = null, Action<float> OnProgress = null )
	{
		// Keeps the screen awake for the whole build, even if the menu-time job had already let it
		// sleep.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		
		if(!isTrackInitialised)
		{
			float startProgress = trackInitialiserProgress;
			
			introController.Animate(/*state*/true);
			trackYieldTimer.maxProcessTime = 1.0f / 45.0f;
			
			float sanityProgress = 0;
			
			introController.SetDoorMaterialProgress( 0.01f );

			// If the menu already finished the build, trackInitialiser is null and this loop is
			// skipped.
			while(trackInitialiser!=null && trackInitialiser.MoveNext())
			{
				float totalProgress = 0.5f * ((trackInitialiserProgress - startProgress) / (1-startProgress));
				if(totalProgress < sanityProgress)
				{
					UnityEngine.Debug.LogError("Expected total progress to only increase, but it decreased:" + (totalProgress - sanityProgress));
				}

				sanityProgress = totalProgress;
				introController.SetDoorMaterialProgress(totalProgress + 0.01f);

				if(OnProgress != null)
					OnProgress(totalProgress);
				
				yield return trackInitialiser.Current;
			}
			
			trackInitialiser = null;
			
			Screen.sleepTimeout = SleepTimeout.NeverSleep;
			
			// Pool objects are made at (0, -1000, -1000), far below and behind the track, with
			// partial allocation.
			IEnumerator job =
				endlessTrackController.builder.InitialisePoolObjects(new Vector3(0.0f, -1000.0f, -1000.0f), /*fullAllocation:*/false, new YieldTimer(yieldTime),
				                                                     (float jobProgress) =>
				{
					float totalProgress = 0.5f + 0.5f * jobProgress;
					if(totalProgress < sanityProgress)
					{
						UnityEngine.Debug.LogError("Err");
					}

					sanityProgress = totalProgress;
				
					introController.SetDoorMaterialProgress( totalProgress );
				
					if(OnProgress != null)
						OnProgress(totalProgress);
				});
			
			while(job.MoveNext())
			{
				yield return job.Current;
			}
			
			introController.Animate(/*state*/false);
		}
		else
		{
			// Already initialised: the door jumps straight to fully open.
			introController.SetDoorMaterialProgress( 1.0f );
		}
		
		//Setup the starting tracks
		if ( debugStartModeEnabled == false || debugStartMode == EndlessState.DebugStartMode.Default )
		{
			endlessTrackController.endlessState.AddStartingTracks( tutorialComplete ? EndlessState.StartMode.Standard : EndlessState.StartMode.Tutorial ); 
		}
		else
		{
			endlessTrackController.endlessState.AddStartingTracksDebug( debugStartData, debugStartMode );
		}
		// Passing -endlessTrackOffsetZ cancels the track root's z offset; with -40, Hugo sits 40
		// units ahead of the current node's instance position.
		SetHugoToEndlessCurrentNode(-endlessTrackOffsetZ);
		
		// Unused assets are unloaded and memory collected before play, then three frames pass
		// before the track is marked initialised and OnComplete runs.
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
		
		
		for(int i=0; i<3; ++i)
			yield return 0;
		
		isTrackInitialised = true;
		
		if(OnComplete != null)
			OnComplete();
	}

	
	/// <summary>
	/// Requires a built track: Hugo is moved to the current node's track instance position plus
	/// pZOffset on z.
	/// </summary>
	void SetHugoToEndlessCurrentNode(float pZOffset = 0)
	{
		if (endlessTrackController.currentNode == null)
			Debug.LogError("Programmer error, Track hasn't been built");
		
		SingletonMonoBehaviour<HugoController>.Instance.SetPositionAndOrientation(endlessTrackController.currentNode.trackInstance.transform.position + new Vector3(0,0,pZOffset));
	}
	
	/// <summary>
	/// Null comes first, so it is the default value of m_GameState.
	/// </summary>
	public enum State
	{
		Null,
		Loading,
		CloudSyncing,
		MainMenu,
		Intro,
		Endless,
		Boss,
		Death,
		Result
	}
	/// <summary>
	/// Play states keep the screen awake. Null, CloudSyncing and MainMenu use the system setting
	/// only after the track is initialised, because the pool build runs during the menu.
	/// </summary>
	public int GetSleepSettingsForState(State pState)
	{
		switch(pState)
		{
			case State.Loading:
			case State.Intro:
			case State.Endless:
			case State.Boss:
			case State.Death:
			case State.Result:
				return SleepTimeout.NeverSleep;
			default:
				return isTrackInitialised ? SleepTimeout.SystemSetting : SleepTimeout.NeverSleep;
		}
	}

	/// <summary>
	/// Repeating the current state is ignored unless forced; otherwise the old state ends (knowing
	/// the next one) before the new one begins.
	/// </summary>
	void SetState(State pState, bool pForceReapply=false)
	{
		if(m_GameState != pState || pForceReapply)
		{
			EndState(m_GameState, pState);
			BeginState(pState);
		}
	}

	public State state
	{
		get{
			return m_GameState;
		}
	}

	/// <summary>
	/// Clears the back-button handler and resets gameStateAge, runs per-state setup, and applies
	/// the sleep setting last, so it overrides anything set inside the switch.
	/// </summary>
	protected void BeginState(State pState)
	{
		if(OnWillBeginState != null)
			OnWillBeginState(m_GameState, pState);
		
		var oldState = m_GameState;
		m_GameState = pState;

		gameStateAge = 0;
		
		BackButtonFN = null;
		
		switch (pState)
		{
		case State.Loading:
			break;
		// Cloud syncing may only begin from MainMenu or Result, where the UI stack is cleared
		// first; any other previous state throws.
		case State.CloudSyncing:
			
			if(oldState == State.MainMenu ||
			   oldState == State.Result)
			{
				UIScreen.ClearStack(/*withAnim:*/true);
				UISingletonScreen<CloudSyncScreens.CloudSynchronisingScreen>.Instance.ShowMenu();
			}else{
				throw new NotImplementedException("GameController doesn't know how to handle going into CloudSyncing state from " + oldState + " yet.");
			}
			
			break;
		// Resets Hugo's camera, distance, respawn point, velocity and session multiplier and the
		// mission session, then rebuilds the endless track from the saved or default theme. It
		// also switches to menu music and ambience, applies all sub-theme texture replacements,
		// swaps in the theme's intro model and queues the pool build if needed.
		case State.MainMenu:

			if(OnRunWillReset != null)
				OnRunWillReset();
			
			SingletonMonoBehaviour<HugoController>.Instance.ResetCamera();
			SingletonMonoBehaviour<HugoController>.Instance.ResetDistance();
			SingletonMonoBehaviour<HugoController>.Instance.ClearRespawnPoint();
			//needs to happen before calling any of the endlessTrackController stuff.
			SingletonMonoBehaviour<HugoController>.Instance.ResetVelocity();

			//Reset temp scores, like multipler - or when the endlesstrackcontroller sets off pickups!
			SingletonMonoBehaviour<HugoController>.Instance.ResetSessionScoreMultiplier();
			SingletonMonoBehaviour<MissionManager>.Instance.ResetSessionProgress();

			EndlessThemeDescriptor theme;
			if (EndlessState.TryGetSavedTheme(out theme) && theme.IsValidForThemePackage(GetActiveThemePackage().endlessThemePackage))
			{
				// Use the saved theme theme is valid for this theme pack.
			}
			else
			{
				theme = defaultThemeDescriptor;
			}
			endlessTrackController.Reset();
			endlessTrackController.endlessState.PushState(theme);
			
			SingletonMonoBehaviour<MusicBehaviour>.Instance.playing = MusicBehaviour.Music.Menu;
			SingletonMonoBehaviour<MusicBehaviour>.Instance.PlayingAmbient = MusicBehaviour.eAmbient.Menu;

			var mainTheme = theme.GetTheme(GetActiveThemePackage().endlessThemePackage);
			var subTheme = theme.GetSubTheme(GetActiveThemePackage().endlessThemePackage);

			for(int i = 0; i < mainTheme.subThemes.Length; ++i)
			{
				mainTheme.subThemes[i].PresentTextureReplacements();
			}
			
			//Remove the old intro model
			if(introModel)
				Destroy(introModel.gameObject);
			
			introRoot.SetActive(true);
			var introModelPrefab = ResourceMan.ResMan.Instance.LoadObjectWithContext<GameObject>(theme.GetThemeContext(GetActiveThemePackage().endlessThemePackage), mainTheme.introModel);
			introModel = GameObject.Instantiate(introModelPrefab);
			introModel.transform.position = mainTheme.introPos;
			introModel.transform.rotation = Quaternion.Euler(mainTheme.introRot);
			introModel.transform.parent = introRoot.transform;
			
			// The door starts half open when pools are already built, because
			// FinishInitialisingTrack maps pool work to the first half.
			introController.SetDoorMaterialProgress( isTrackInitialised ? 0.5f : 0f);
			
			// Each MainMenu entry before initialisation replaces trackInitialiser with a fresh
			// enumerator for the chosen theme.
			if( !isTrackInitialised )
			{
				trackInitialiser = CreateTrackObjectPools( theme.themeIndex );
			}
			break;
		// Clears pickups, switches the camera to the cutscene follow state, hides the offline
		// indicator, stops music, marks the run active and raises OnRunWillStart with the current
		// node's theme context, which MainMenu pushed.
		case State.Intro:
			
			SingletonMonoBehaviour<PickupManager>.Instance.ClearPickups();
			SingletonMonoBehaviour<CameraController>.Instance.BeginUse(/*state:*/"FollowCutscene", /*withTransition:*/true);
			
			OfflineIndicatorController.IsInsideDisplayableZone = false;
			
			SingletonMonoBehaviour<MusicBehaviour>.Instance.playing = MusicBehaviour.Music.None;
			
			m_IsRunActive = true;
			
			if( OnRunWillStart != null )
			{
				OnRunWillStart(endlessTrackController.currentNode.themeContext);
			}
			
			break;
		case State.Endless:
			// Switches physics-side work such as lane resets back to the endless track controller.
			this.ActiveTrackController = endlessTrackController;	// HAXORS make sure we switch to the right track controller
			
			// Logged-in players send the forced metric at most once per day of the year; a missing
			// setting counts as -1, so the first run always sends.
			if(FB.IsLoggedIn)
			{
				int lLastFacebookDay = 0;
				if( !User.Instance.GetSetting("LastFacebookDay", out lLastFacebookDay) )
					lLastFacebookDay = -1;
				
				int lNow = DateTime.Now.DayOfYear;
				if( lLastFacebookDay == -1 || lNow != lLastFacebookDay )
				{
					//Allow the event to be sent
					MetricsManager.LogEvent("PlayedWithFacebook", /*skipLogLocal*/ false, /*forceSend*/ true);
					User.Instance.SetSettingCloud("LastFacebookDay",lNow);
				}
			}
			SingletonMonoBehaviour<SwipeInterpreter>.Instance.InputController.Reset();
			break;
		case State.Death:
		case State.Result:
			SingletonMonoBehaviour<PickupManager>.Instance.ClearPickups();
			break;
		// Hides the endless track, counts the boss play, starts Hugo's and Scylla's boss modes and
		// makes the boss track the active controller. The outro handler is removed before being
		// added so that repeated boss entries leave a single subscription.
		case State.Boss:
			endlessTrackController.gameObject.SetActive(false);
			
			BossPlayCounterThisRun++;

			SingletonMonoBehaviour<HugoController>.Instance.StartBoss();
			SingletonMonoBehaviour<Scylla>.Instance.StartBossBattle();
			this.ActiveTrackController = Scylla.Instance.TrackController;	// HAXORS make sure we switch to the right track controller
			
			SingletonMonoBehaviour<EffectsManager>.Instance.DoEffect("Boss",null,true);
			
			Scylla.Instance.OnOutroTrackPlaced -= BeginBossExitTransition;
			Scylla.Instance.OnOutroTrackPlaced += BeginBossExitTransition;
			break;
		}
		
		Screen.sleepTimeout = GetSleepSettingsForState(pState);
		if(OnDidBeginState != null)
			OnDidBeginState(oldState, pState);
	}
	
	/// <summary>
	/// Undoes per-state work: fades and hides the loading or sync screen, starts Hugo running when
	/// leaving Intro, and saves stats after Endless. Leaving Boss also exits the battle and
	/// re-shows the endless track.
	/// </summary>
	protected void EndState(State endingState, State nextState)
	{
		if(OnWillExitState != null)
			OnWillExitState(endingState, nextState);
		
		switch (endingState)
		{
		case State.Loading:
			SingletonMonoBehaviour<ScreenFade>.Instance.FadeScreen(/*fadeIn:*/false, Color.black, /*callback:*/null, .25f, .5f);
			UISingletonScreen<LoadingScreen>.Instance.HideMenu();
			break;
		case State.CloudSyncing:
			SingletonMonoBehaviour<ScreenFade>.Instance.FadeScreen(/*fadeIn:*/false, Color.black, /*callback:*/null, .25f, .5f);
			UISingletonScreen<CloudSyncScreens.CloudSynchronisingScreen>.Instance.HideMenu();
			break;
		case State.MainMenu:
			break;
		case State.Intro:
			SingletonMonoBehaviour<HugoController>.Instance.StartRunning(false);
			break;
		case State.Endless:
			stats.SaveStats();
			break;
		case State.Boss:
			SingletonMonoBehaviour<Scylla>.Instance.ExitBossBattle();
			endlessTrackController.gameObject.SetActive(true);			
			stats.SaveStats();
			
			// The HUD stays up when the boss ends back into Endless and is hidden for any other
			// next state.
			if(nextState != State.Endless)
			{
				UISingletonScreen<HUDEndlessPage>.Instance.HideMenu();
			}
			break;
		}
		
		if(OnDidExitState != null)
			OnDidExitState(endingState, nextState);
	}
	
	/// <summary>
	/// Called when Scylla places the outro track. It pushes the boss-exit track state at that
	/// position with the current endless theme and re-activates the endless track. Once the boss
	/// track goes offscreen, EndBossExitTransition returns to Endless; the handler is removed
	/// before being added to keep a single subscription.
	/// </summary>
	private void BeginBossExitTransition(Vector3 trackPosition)
	{
		SingletonMonoBehaviour<GameController>.Instance.endlessTrackController.bossExitState.PushState(trackPosition , endlessTrackController.endlessState.currentTheme);
		SingletonMonoBehaviour<GameController>.Instance.endlessTrackController.gameObject.SetActive(true);
		
		SingletonMonoBehaviour<GameController>.Instance.endlessTrackController.bossExitState.OnBossTrackOffscreen -= EndBossExitTransition;
		SingletonMonoBehaviour<GameController>.Instance.endlessTrackController.bossExitState.OnBossTrackOffscreen += EndBossExitTransition;
	}
	
	private void EndBossExitTransition()
	{
		SetState(State.Endless);
	}

	public void MainMenu(bool pForceReapply)
	{
		SetState(State.MainMenu, pForceReapply);
	}
	
	public void GameIntro()
	{
		SetState(State.Intro);
	}

	/// <summary>
	/// Death during a boss fight only logs an error and still enters Death.
	/// </summary>
	public void Death()
	{
		if(m_GameState == State.Boss)
		{
			Debug.LogError("TODO Handle death in the boss");
		}
		
		SetState(State.Death);
	}

	public void Result()
	{
		SetState(State.Result);
	}
	
	public void SaveMeResume()
	{
		SetState(State.Endless);
	}

	/// <summary>
	/// The sync screen is given its job before the state change, because BeginState for
	/// CloudSyncing shows it right away.
	/// </summary>
	public void StartCloudSync(CloudSyncScreens.ISyncJob lSyncJob)
	{
		MoonBug.Log("[GameController] StartCloudSync");
		UISingletonScreen<CloudSyncScreens.CloudSynchronisingScreen>.Instance.InitialiseWithState(lSyncJob);
		SetState(State.CloudSyncing);
	}
	/// <summary>
	/// Enters MainMenu first, which fades and hides the sync screen in EndState, then tells the UI
	/// syncing ended.
	/// </summary>
	public void EndCloudSync()
	{
		MoonBug.Log("[GameController] StartCloudSync");
		SetState(State.MainMenu);
		SingletonMonoBehaviour<UI>.Instance.CloudSyncingEndCallback();
	}
	
	public void StartEndless()
	{
		MoonBug.Log("[GameController] StartEndless");
		SetState(State.Endless);
	}
	
	public void StartBoss()
	{
		MoonBug.Log("[GameController] StartBoss");
		SetState(State.Boss);
	}

	private void AddMoonBugFuncs()
	{
		ToggleDebugStart( true );
	}

	private void ToggleDebugStart()
	{
		ToggleDebugStart(false);
	}

	/// <summary>
	/// With setup false it cycles the debug start: off becomes on at the current mode, and on moves
	/// to the next mode. Past the last mode it wraps to 0 and turns off. For example, with three
	/// modes, mode 2 wraps to mode 0 with debug off. It then removes the MoonBug function
	/// registered under the stored id.
	/// </summary>
	private void ToggleDebugStart(bool setup)
	{
		if ( setup == false )
		{
			if (debugStartModeEnabled == false)
			{
				debugStartModeEnabled = true;
			}
			else
			{
				int nextDebugStart = (int)debugStartMode + 1;

				if ( nextDebugStart >= System.Enum.GetValues ( typeof(EndlessState.DebugStartMode) ).Length  )
				{
					nextDebugStart = 0;
					debugStartModeEnabled = false;
				}
				debugStartMode = (EndlessState.DebugStartMode)nextDebugStart;
			}
			MoonBug.RemoveFunction ( moonbugToggleDebugStartFuncId );
		}
	}

	/// <summary>
	/// Reports "Default" whenever debug start is off, whatever mode is stored.
	/// </summary>
	public string DebugStartToString()
	{
		if ( debugStartModeEnabled == true )
		{
			return debugStartMode.ToString();
		}
		else
		{
			return "Default";
		}
	}

	//Facebook related ================================================
	private List<FacebookLoginOperation> m_RunningFacebookOperations = new List<FacebookLoginOperation>();

	bool? _hasFBLoggedInEver = null;
	/// <summary>
	/// Loaded lazily from User settings, with false when nothing is stored; the setter writes the
	/// cloud setting only when the value changes.
	/// </summary>
	public bool hasFBLoggedInEver{
		get{
			if(!_hasFBLoggedInEver.HasValue)
			{
				bool result = false;

				if( User.Instance.GetSetting("FacebookLoggedIn", out result) )
				{
					_hasFBLoggedInEver = result;
				}else{
					_hasFBLoggedInEver = false;
				}
			}
			
			return _hasFBLoggedInEver.Value;
		}
		
		set{
			if(value != _hasFBLoggedInEver.Value)
			{
				_hasFBLoggedInEver = value;
				SingletonMonoBehaviour<User>.Instance.SetSettingCloud("FacebookLoggedIn", value);
			}
		}
	}

	public void BeginFacebookLogin(FacebookLoginOperation lFacebookLoginOp)
	{
		m_RunningFacebookOperations.Add(lFacebookLoginOp);
	}

	/// <summary>
	/// Update returning true means the operation is still running, so it blocks the rest of the
	/// queue. Finished ones are removed and the next is updated in the same frame; with [A
	/// finished, B running], A is removed and B is updated, then the loop stops.
	/// </summary>
	void UpdateFacebookOperations()
	{
		while(m_RunningFacebookOperations.Count > 0)
		{
			if(m_RunningFacebookOperations[0].Update())
			{
				break;
			}else{
				m_RunningFacebookOperations.RemoveAt(0);
			}
		}
	}

	/// <summary>
	/// Returns true only on the first connection ever recorded, after persisting that flag; later
	/// calls return false.
	/// </summary>
	public bool FacebookConnected()
	{
		MoonBug.Log("[Facebook] Connected");

		if (!hasFBLoggedInEver)
		{
			hasFBLoggedInEver = true;
			return true;
		}

		return false;
	}
	public void RunValidation() {}

	/// <summary>
	/// Reloads the flag after a cloud download straight into the field, without the setter, so it
	/// is not written back to the cloud.
	/// </summary>
	void OnCloudDataDownloaded()
	{
		if (!SingletonMonoBehaviour<User>.Instance.GetSetting("TutorialComplete", out _tutorialComplete))
			_tutorialComplete = false;
	}

	/// <summary>
	/// Clears the field only, without writing settings, unlike the tutorialComplete setter.
	/// </summary>
	public void OnResetCloudData()
	{
		_tutorialComplete = false;
	}
	
	//	! PublicEnumerate the different kinds of daily bonus rewards users can get
	[System.Serializable]
	public class DailyBonusRewards 
	{

		//	! Enumerate the reward types if more are added please update the IF statement in the button code in the scene tree
		public enum ERewardType
		{
			kRewardCoins,
			kRewardSuperMysteryBox,
		}
		
		public int quantity;

		public ERewardType rewardType;
	}

	/// <summary>
	/// Counts down from signalCount; OnZero fires only when a Signal lands exactly on 0. With 2,
	/// the second Signal fires it, and further Signals go negative without firing again.
	/// </summary>
	public class CountdownEvent
	{
		public event Action OnZero;

		public CountdownEvent(int signalCount)
		{
			InitialCount = CurrentCount = signalCount;
		}

		public int CurrentCount { get; protected set; }
		public int InitialCount { get; protected set; }

		public void Signal()
		{
			--CurrentCount;
			if (CurrentCount == 0 && OnZero != null)
			{
				OnZero();
			}
		}
	}
	
	/// <summary>
	/// Holds the two persisted run distances; loaded counts LoadStats calls so SaveStats can warn
	/// before overwriting stored values with the in-memory ones.
	/// </summary>
	[Serializable]
	public class Stats
	{
		int loaded = 0;
		public float endlessDistanceSinceTutorial = 0;
		public float distanceInTheme = 0;
		
		public Stats()
		{
		}
		
		/// <summary>
		/// Reads both distances from User settings into the public fields and records that a load
		/// was tried.
		/// </summary>
		public void LoadStats()
		{
			++loaded;
			{
				SingletonMonoBehaviour<User>.Instance.GetSetting("EndlessDistanceSinceTutorial", out endlessDistanceSinceTutorial);
				SingletonMonoBehaviour<User>.Instance.GetSetting("DistanceInTheme", out distanceInTheme);
			}
		}
		
		/// <summary>
		/// Writes both distances back to User settings whether or not they changed.
		/// </summary>
		public void SaveStats()
		{
			if(loaded == 0)
				Debug.LogError("Trying to save stats without having attempted to load them first. This will wipe saved values!");
			
			{
				SingletonMonoBehaviour<User>.Instance.SetSetting("EndlessDistanceSinceTutorial", endlessDistanceSinceTutorial);
				SingletonMonoBehaviour<User>.Instance.SetSetting("DistanceInTheme", distanceInTheme);
			}
		}
	}
	#region GameLayers

	/// <summary>
	/// Values are Unity layer indices (0 to 31) matching the project's layer setup; GameLayersFlags
	/// builds masks from them.
	/// </summary>
	public enum GameLayers
	{
		Default = 0,
		GUI = 5, //https://docs.unity3d.com/ScriptReference/RectTransform.html 
		ObstacleTrigger = 8,
		Tap = 9,
		Track = 10,
		Obstacle = 11,
		Collectable = 12,
		Scylla = 13,
		Triggers = 14,
		LaneChaser = 15,
		RespawnZones = 17,
		TextureCompositing = 18,
		Cutscene = 19,
		Hugo = 20,
		HugoCollect = 21,
		ShadowCast = 23,
		ShadowReceive = 24,
		Seasonal = 25,
		UIFore = 26,
		Avatar = 30
	}

	/// <summary>
	/// Each entry is the bit mask 1 &lt;&lt; layer for use as a layer mask. Composites OR layers
	/// together: Obstacles is 2048 | 256 = 2304, and Rideable is 1024 | 2048 = 3072. NearMiss and
	/// AllCharacter are aliases of single layers, and RenderTransition shares the Triggers bit that
	/// is also part of GameTriggers and HugoCollision.
	/// </summary>
	[FlagsAttribute]
	public enum GameLayersFlags
	{
		Default = 1 << (int)GameLayers.Default,
		GUI = 1 << (int)GameLayers.GUI,
		ObstacleTrigger = 1 << (int)GameLayers.ObstacleTrigger,
		Tap = 1 << (int)GameLayers.Tap,
		Track = 1 << (int)GameLayers.Track,
		Obstacle = 1 << (int)GameLayers.Obstacle,
		Obstacles = Obstacle|ObstacleTrigger,
		Collectable = 1 << (int)GameLayers.Collectable,
		Scylla = 1 << (int)GameLayers.Scylla,
		NearMiss = Obstacle,
		Rideable = Track | Obstacle,
		GameTriggers = 1 << (int)GameLayers.Triggers | 1 << (int)GameLayers.RespawnZones,
		LaneChaser = 1 << (int)GameLayers.LaneChaser,
		RenderTransition = 1 << (int)GameLayers.Triggers,
		RespawnZones = 1 << (int)GameLayers.RespawnZones,
		TextureCompositing = 1 << (int)GameLayers.TextureCompositing,
		Cutscene = 1 << (int)GameLayers.Cutscene,
		Hugo = 1 << (int)GameLayers.Hugo,
		HugoCollect = 1 << (int)GameLayers.HugoCollect,
		HugoCollision = 1 << (int)GameLayers.ObstacleTrigger | 1 << (int)GameLayers.Obstacle | 1 << (int)GameLayers.Triggers | 1 << (int)GameLayers.RespawnZones,
		ShadowCast = 1 << (int)GameLayers.ShadowCast,
		ShadowReceive = 1 << (int)GameLayers.ShadowReceive,
		Seasonal = 1 << (int)GameLayers.Seasonal,
		UIFore = 1 << (int)GameLayers.UIFore,
		AllCharacter = Hugo,
		Avatar = 1 << (int)GameLayers.Avatar
	}
	
	#endregion
}
