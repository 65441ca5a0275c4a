/*
 * Each frame after updates, the camera sits at the focus transform plus the current use's offset,
 * with that use's fixed rotation. A newly begun use starts from wherever the camera is and eases
 * linearly toward the moving target. Entering Endless or Boss switches to "Follow", eased only
 * when coming from Intro.
 */
using UnityEngine;
using System;

/// <summary>
/// Places the main camera relative to focusTransform, by named use ("Menu", "FollowCutscene",
/// "Follow", "Cutscene"), easing over m_TransitionTime when asked to.
/// </summary>
public class CameraController : SingletonMonoBehaviour<CameraController>
{
    /// <summary>
    /// Bends the world along the run: the bend follows a slow wave over the distance travelled,
    /// looked up at the far end of the draw distance.
    /// </summary>
    [Serializable]
    public class TrackCurveAnimator
    {
        public float bendAmplitude = 2f;
        public float bendWavelength = 800f;

        float m_Distance;

        public void AddDistance(float lDistance, float lMaxDrawDistance)
        {
            m_Distance += lDistance;
            // For example, with amplitude 2, wavelength 800, nothing travelled yet and a draw
            // distance of 200, the bend is 2·sin(π/2) = 2.
            Shader.SetGlobalFloat("_TrackCurveBend", bendAmplitude * (float)Math.Sin(2.0 * Math.PI * (m_Distance + lMaxDrawDistance) / bendWavelength));
        }
    }

    [Serializable]
    public class CameraUse
    {
        public string name;
        public Vector3 offset;
        public Vector3 rotation;
    }

    public Transform focusTransform;
    public Camera mainCamera;
    public TrackCurveAnimator trackCurveAnimator;
    public float m_TransitionTime = 1f;
    public CameraUse[] m_Uses =
    {
        new CameraUse { name = "Menu", offset = new Vector3(2f, 2f, 6f), rotation = new Vector3(10f, 200f, 0f) },
        new CameraUse { name = "FollowCutscene", offset = new Vector3(3f, 3f, -6f), rotation = new Vector3(15f, -20f, 0f) },
        new CameraUse { name = "Follow", offset = new Vector3(0f, 4f, -8f), rotation = new Vector3(15f, 0f, 0f) },
        new CameraUse { name = "Cutscene", offset = new Vector3(-3f, 2f, 5f), rotation = new Vector3(10f, 150f, 0f) }
    };

    CameraUse m_Use;
    Vector3 m_FromPosition;
    float m_TransitionLeft;

    void Start()
    {
        GameController.Instance.OnDidBeginState += OnGameStateBegan;
    }

    void OnGameStateBegan(GameController.State lOldState, GameController.State lNewState)
    {
        if (lNewState == GameController.State.Endless || lNewState == GameController.State.Boss)
            BeginUse("Follow", lOldState == GameController.State.Intro);
    }

    public void BeginUse(string lState, bool lWithTransition)
    {
        // An unknown name leaves m_Use null, so LateUpdate stops moving the camera until a known
        // use begins.
        m_Use = Array.Find(m_Uses, u => u.name == lState);
        if (m_Use == null)
            Debug.LogError("[CameraController] Unknown camera use " + lState);
        m_FromPosition = mainCamera.transform.position;
        // Zero skips easing: LateUpdate puts the camera straight on its target.
        m_TransitionLeft = lWithTransition ? m_TransitionTime : 0f;
    }

    void LateUpdate()
    {
        if (m_Use == null || focusTransform == null)
            return;

        Vector3 lPosition = focusTransform.position + m_Use.offset;
        if (m_TransitionLeft > 0f)
        {
            m_TransitionLeft -= Time.deltaTime;
            // lT rises from 0 to 1 as time runs out; with 1 s transition and 0.25 s left, the
            // camera is three quarters of the way there.
            float lT = 1f - Mathf.Clamp01(m_TransitionLeft / m_TransitionTime);
            lPosition = m_FromPosition + (lPosition - m_FromPosition) * lT;
        }
        mainCamera.transform.position = lPosition;
        // Only position eases; rotation switches at once.
        mainCamera.transform.rotation = Quaternion.Euler(m_Use.rotation);
    }
}
