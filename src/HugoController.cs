/*
 * Moves Hugo each frame. While his state is neither None nor Damaged, Update eases the speed
 * towards TargetVelocity, advances z and Distance by this frame's step, slides x towards the
 * current lane's centre, and applies gravity until he lands at the track's height. Jump, Duck,
 * ChangeLane, Crash and Revive change the lane, vertical speed, duck timer and state, and each one
 * reports its action through CharacterActionCallback. GameController's state changes trigger the
 * revive and the damaged state. ResetVelocity sets the state to None, which freezes Update until
 * StartRunning or StartBoss sets a moving state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Moves Hugo along the track: velocity along z, lanes in x, a jump arc with gravity in y.
/// </summary>
public class HugoController : SingletonMonoBehaviour<HugoController>
{
    public enum eAction
    {
        Jumnp,
        DoubleJump,
        Land,
        Duck,
        Slam,
        LaneChange,
        Glance,
        Scream,
        Death,
        Revive
    }

    /// <summary>
    /// None and Damaged block all movement and every input except ChangeLane's clamping; see
    /// CanAct.
    /// </summary>
    public enum eState
    {
        None,
        Damaged,
        Running,
        Jumping,
        Ducking,
        Boss
    }

    /// <summary>
    /// Fired through RaiseAction, which skips the call when there are no subscribers.
    /// </summary>
    public event Action<eAction> CharacterActionCallback;

    [Header("~ Transforms ~")]
    public Transform m_HugoTransformRoot;
    public Transform m_HugoTransform;
    public Transform m_HugoAnimationTransform;
    public Transform m_FloorTransform;
    public Transform m_CharacterAnchor;

    [Header("~ Movement ~")]
    public float m_Acceleration = 6f;
    public float m_BossVelocity = 20f;
    /// <summary>
    /// Lane centres sit at -1, 0 and 1 times this width from the track origin's x.
    /// </summary>
    public float m_LaneWidth = 2.5f;
    public float m_LaneChangeSpeed = 15f;
    /// <summary>
    /// With speed 12 and gravity 40 a jump peaks about 144/80 = 1.8 units up and lasts about 0.6 s,
    /// give or take frame stepping.
    /// </summary>
    public float m_Gravity = 40f;
    public float m_JumpSpeed = 12f;
    public float m_DoubleJumpSpeed = 10f;
    public float m_SlamSpeed = 30f;
    public float m_DuckTime = 0.8f;
    public float m_CollisionLength = 1f;
    /// <summary>
    /// Read through DistanceScale; the HUD multiplies each frame's step by it to count the run's
    /// distance.
    /// </summary>
    public float m_DistanceScale = 1f;
    public float m_DefaultAnimationLength = 1f;

    public ParticleSystem TrailEmitter { get; set; }
    public float CurrentVelocity { get; private set; }
    /// <summary>
    /// The z distance moved in the last Update; zero on frames when Hugo cannot act.
    /// </summary>
    public float CurrentVelocityDelta { get; private set; }
    public float TargetVelocity { get; set; }
    public eState HugoState { get; private set; }
    /// <summary>
    /// Unscaled sum of z movement; ResetDistance sets it back to zero.
    /// </summary>
    public float Distance { get; private set; }
    public float ScoreMultiplier { get; private set; }

    /// <summary>
    /// Always -1, 0 or 1, because ChangeLane clamps it.
    /// </summary>
    int m_Lane;
    float m_VerticalVelocity;
    float m_DuckTimer;
    /// <summary>
    /// Allows one extra jump per stay in the air; cleared on landing and by ResetVelocity.
    /// </summary>
    bool m_DoubleJumped;
    Vector3 m_RespawnPoint;
    bool m_HasRespawnPoint;
    Transform m_Trolley;
    /// <summary>
    /// Filled by GetAnimationState, which creates the states itself rather than reading them from a
    /// component.
    /// </summary>
    readonly Dictionary<string, AnimationState> m_AnimationStates = new Dictionary<string, AnimationState>();

    public float DistanceScale
    {
        get
        {
            return m_DistanceScale;
        }
    }

    /// <summary>
    /// Lanes and floor are measured from the track (the origin until it is built), which the scene
    /// transposer may have shifted.
    /// </summary>
    public Vector3 TrackOrigin
    {
        get
        {
            EndlessTrackController lTrack = GameController.Instance.endlessTrackController;
            return lTrack != null ? lTrack.transform.position : Vector3.zero;
        }
    }

    public bool OnGround
    {
        get
        {
            // The small tolerance lets float error still count as being on the ground.
            return m_HugoTransformRoot.position.y <= TrackOrigin.y + 0.001f;
        }
    }

    public Vector3 FloorPosition
    {
        get
        {
            Vector3 lPosition = m_HugoTransformRoot.position;
            lPosition.y = TrackOrigin.y;
            return lPosition;
        }
    }

    public Transform TrolleyTransform
    {
        get
        {
            // Cached once found; while no Trolley child exists, the search runs on every access.
            if (m_Trolley == null)
            {
                Trolley lTrolley = GetComponentInChildren<Trolley>();
                if (lTrolley != null)
                    m_Trolley = lTrolley.transform;
            }
            return m_Trolley;
        }
    }

    public bool IsDucking
    {
        get
        {
            return m_DuckTimer > 0f;
        }
    }

    public override void Awake()
    {
        base.Awake();
        ScoreMultiplier = 1f;
    }

    void Start()
    {
        GameController.Instance.OnDidBeginState += OnGameStateBegan;
    }

    void OnGameStateBegan(GameController.State lOldState, GameController.State lNewState)
    {
        // Death to Endless is a continue, so Hugo revives. Entering Death marks him Damaged even
        // when Crash did not. Leaving Boss puts a Hugo still in the Boss state back to Running.
        if (lOldState == GameController.State.Death && lNewState == GameController.State.Endless)
            Revive();
        else if (lNewState == GameController.State.Death)
            HugoState = eState.Damaged;
        else if (lOldState == GameController.State.Boss && HugoState == eState.Boss)
            HugoState = eState.Running;
    }

    void Update()
    {
        if (!CanAct)
        {
            // Zeroing the step stops the HUD from adding distance while Hugo is frozen.
            CurrentVelocityDelta = 0f;
            return;
        }

        float lDeltaTime = Time.deltaTime;
        // At speed 10, target 20, acceleration 6 and a 0.02 s frame, the step is 0.12, so the
        // speed becomes 10.12.
        CurrentVelocity = Approach(CurrentVelocity, TargetVelocity, m_Acceleration * lDeltaTime);
        CurrentVelocityDelta = CurrentVelocity * lDeltaTime;
        Distance += CurrentVelocityDelta;

        Vector3 lPosition = m_HugoTransformRoot.position;
        lPosition.z += CurrentVelocityDelta;

        Vector3 lOrigin = TrackOrigin;
        // A constant-speed slide: one lane of 2.5 units at 15 per second takes about 0.17 s.
        lPosition.x = Approach(lPosition.x, lOrigin.x + m_Lane * m_LaneWidth, m_LaneChangeSpeed * lDeltaTime);

        // Also runs when Hugo is above the floor with no vertical speed, so he falls back down.
        if (m_VerticalVelocity != 0f || lPosition.y > lOrigin.y)
        {
            m_VerticalVelocity -= m_Gravity * lDeltaTime;
            lPosition.y += m_VerticalVelocity * lDeltaTime;
            if (lPosition.y <= lOrigin.y)
            {
                lPosition.y = lOrigin.y;
                m_VerticalVelocity = 0f;
                m_DoubleJumped = false;
                // After a slam, landing turns Jumping into Running while the duck timer keeps
                // running, so IsDucking stays true until the timer expires.
                SetRunningState();
                RaiseAction(eAction.Land);
            }
        }

        if (m_DuckTimer > 0f)
        {
            m_DuckTimer -= lDeltaTime;
            if (m_DuckTimer <= 0f)
                SetRunningState();
        }

        m_HugoTransformRoot.position = lPosition;
        // The floor marker follows Hugo's x and z at the track's height.
        m_FloorTransform.position = FloorPosition;
    }

    static float Approach(float lValue, float lTarget, float lStep)
    {
        // Snaps to the target once within one step, so it never overshoots: Approach(0, 5, 2)
        // gives 2, then 4, then 5.
        if (Mathf.Abs(lTarget - lValue) <= lStep)
            return lTarget;
        return lValue < lTarget ? lValue + lStep : lValue - lStep;
    }

    void SetRunningState()
    {
        // During a boss run, landing or ending a duck returns to Boss rather than Running.
        if (HugoState == eState.Jumping || HugoState == eState.Ducking)
            HugoState = GameController.Instance.state == GameController.State.Boss ? eState.Boss : eState.Running;
    }

    void RaiseAction(eAction lAction)
    {
        if (CharacterActionCallback != null)
            CharacterActionCallback(lAction);
    }

    bool CanAct
    {
        get
        {
            return HugoState != eState.None && HugoState != eState.Damaged;
        }
    }

    public void Jump()
    {
        if (!CanAct)
            return;

        if (OnGround)
        {
            // A jump from the ground cancels any duck in progress.
            m_DuckTimer = 0f;
            m_VerticalVelocity = m_JumpSpeed;
            HugoState = eState.Jumping;
            RaiseAction(eAction.Jumnp);
        }
        else if (!m_DoubleJumped)
        {
            // The double jump replaces the vertical speed rather than adding to it, so it always
            // sets the speed to m_DoubleJumpSpeed, even while falling.
            m_DoubleJumped = true;
            m_VerticalVelocity = m_DoubleJumpSpeed;
            RaiseAction(eAction.DoubleJump);
        }
    }

    public void Duck()
    {
        if (!CanAct)
            return;

        if (OnGround)
        {
            m_DuckTimer = m_DuckTime;
            HugoState = eState.Ducking;
            RaiseAction(eAction.Duck);
        }
        else
        {
            // In the air Duck becomes a slam: a downward speed replaces the current one, and the
            // duck timer also starts.
            m_VerticalVelocity = -m_SlamSpeed;
            m_DuckTimer = m_DuckTime;
            RaiseAction(eAction.Slam);
        }
    }

    public void ChangeLane(int lDirection)
    {
        // Out-of-range moves clamp to the edge lanes: from lane -1 a direction of 3 ends in lane
        // 1, and from lane 1 a direction of 1 changes nothing and raises no action.
        int lLane = Mathf.Clamp(m_Lane + lDirection, -1, 1);
        if (CanAct && lLane != m_Lane)
        {
            m_Lane = lLane;
            RaiseAction(eAction.LaneChange);
        }
    }

    public void Crash()
    {
        // A crash while the Invincibility pickup is active is ignored entirely.
        if (!CanAct || SingletonMonoBehaviour<PickupManager>.Instance.IsActive(ePickups.Invincibility))
            return;

        HugoState = eState.Damaged;
        // Only the z of this point is used on revive; x and y come from the lane and the track.
        m_RespawnPoint = m_HugoTransformRoot.position;
        m_HasRespawnPoint = true;
        CurrentVelocity = 0f;
        CurrentVelocityDelta = 0f;
        m_VerticalVelocity = 0f;
        if (TrailEmitter != null)
            TrailEmitter.Stop();
        RaiseAction(eAction.Death);
        Debug.Log("[HugoController] Crashed at distance " + Distance);
        GameController.Instance.Death();
    }

    void Revive()
    {
        // Without a saved point Hugo revives where he stands.
        if (m_HasRespawnPoint)
            m_HugoTransformRoot.position = new Vector3(TrackOrigin.x + m_Lane * m_LaneWidth, TrackOrigin.y, m_RespawnPoint.z);
        m_DuckTimer = 0f;
        HugoState = eState.Running;
        if (TrailEmitter != null)
            TrailEmitter.Play();
        GameController.Instance.ResetLaneItemsNextFixedUpdate();
        RaiseAction(eAction.Revive);
    }

    public Vector3 GetHugoCollisionFront()
    {
        // With m_CollisionLength 1 the front is 0.5 units ahead of the root along z.
        return m_HugoTransformRoot.position + new Vector3(0f, 0f, m_CollisionLength * 0.5f);
    }

    /// <summary>
    /// Animations play on the character's AnimationManager, under Hugo once a character is loaded.
    /// </summary>
    public void PlayAnimationInstant(string lAnimationName, bool lRestart)
    {
        // The rewind goes to the cached state from GetAnimationState, which is created if it does
        // not exist yet.
        if (lRestart)
            GetAnimationState(lAnimationName).time = 0f;
        AnimationManager lManager = GetComponentInChildren<AnimationManager>();
        if (lManager != null)
            lManager.PlayAnimation(lAnimationName, false);
    }

    public void PlayAnimationQueued(string lAnimationName)
    {
        AnimationManager lManager = GetComponentInChildren<AnimationManager>();
        if (lManager != null)
            lManager.PlayAnimationQueued(lAnimationName);
    }

    public float AnimationTime(string lAnimationName)
    {
        // Every name gets the same default length.
        return m_DefaultAnimationLength;
    }

    public AnimationState GetAnimationState(string lAnimationName)
    {
        AnimationState lState;
        if (!m_AnimationStates.TryGetValue(lAnimationName, out lState))
        {
            lState = new AnimationState();
            m_AnimationStates.Add(lAnimationName, lState);
        }
        return lState;
    }

    public void ResultMetrics()
    {
        Dictionary<string, string> lParameters = new Dictionary<string, string>();
        // The distance is truncated: 123.9 is sent as "123".
        lParameters.Add("Distance", Mathf.FloorToInt(Distance).ToString());
        MetricsManager.LogEventWithParameters("RunResult", lParameters);
    }

    /// <summary>
    /// Turns the model to face the cutscene camera, which the cutscene then films.
    /// </summary>
    public void DeathCutscene()
    {
        // A 180-degree turn about y points the model back along the track.
        SetInitialPositionAndRotation(Vector3.zero, Quaternion.Euler(0f, 180f, 0f));
        SingletonMonoBehaviour<CameraController>.Instance.BeginUse("Cutscene", false);
        PlayAnimationInstant("Death", true);
        CutsceneManager.Instance.PlayCutscene("Death", false, false);
    }

    public void SetInitialPositionAndRotation(Vector3 lPosition, Quaternion lRotation)
    {
        m_HugoAnimationTransform.localPosition = lPosition;
        m_HugoAnimationTransform.localRotation = lRotation;
    }

    public void SetPositionAndOrientation(Vector3 lPosition)
    {
        // Also recentres the lane and stops any vertical motion.
        m_Lane = 0;
        m_VerticalVelocity = 0f;
        m_HugoTransformRoot.position = lPosition;
        m_HugoTransformRoot.rotation = Quaternion.identity;
    }

    public void ResetCamera()
    {
        SingletonMonoBehaviour<CameraController>.Instance.BeginUse("Menu", false);
    }

    /// <summary>
    /// Back to the start of the track, where the next run begins.
    /// </summary>
    public void ResetDistance()
    {
        Distance = 0f;
        m_Lane = 0;
        // This is the world origin, not TrackOrigin.
        m_HugoTransformRoot.position = Vector3.zero;
    }

    public void ClearRespawnPoint()
    {
        m_HasRespawnPoint = false;
    }

    public void ResetVelocity()
    {
        // None stops Update and all input until a later call sets a moving state.
        HugoState = eState.None;
        CurrentVelocity = 0f;
        CurrentVelocityDelta = 0f;
        TargetVelocity = 0f;
        m_VerticalVelocity = 0f;
        m_DuckTimer = 0f;
        m_DoubleJumped = false;
    }

    public void ResetSessionScoreMultiplier()
    {
        ScoreMultiplier = 1f;
    }

    public void StartBoss()
    {
        HugoState = eState.Boss;
        // Update then eases towards the boss speed at m_Acceleration.
        TargetVelocity = m_BossVelocity;
        RaiseAction(eAction.Scream);
    }

    public void StartRunning(bool lPlayIntro)
    {
        // Only the state changes here; the speed still follows TargetVelocity, which ResetVelocity
        // leaves at zero.
        HugoState = eState.Running;
        if (TrailEmitter != null)
            TrailEmitter.Play();
        PlayAnimationInstant(lPlayIntro ? "RunIntro" : "Run", true);
    }
}
