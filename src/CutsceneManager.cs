/*
 * Plays a named cutscene by looking it up in m_Cutscenes, starting a countdown from its duration
 * and turning the cutscene camera on unless the caller asks to keep it off. Update counts the
 * timer down each frame for cutscenes that do not loop and calls StopCutscene at zero.
 * StopCutscene clears the state and turns the camera off, so looping cutscenes run until something
 * else calls it.
 */
using UnityEngine;
using System;

/// <summary>
/// Plays named cutscenes on the cutscene camera for their set length (looping ones until
/// stopped).
/// </summary>
public class CutsceneManager : SingletonMonoBehaviour<CutsceneManager>
{
    [Serializable]
    public class Cutscene
    {
        public string name;
        public float duration;
    }

    public Camera m_CutsceneCamera;
    public Cutscene[] m_Cutscenes =
    {
        new Cutscene { name = "Death", duration = 2f },
        new Cutscene { name = "Frontend", duration = 4f }
    };

    public bool IsPlaying { get; private set; }
    public string currentCutscene { get; private set; }

    bool m_Loop;
    float m_TimeLeft;

    public Camera CutsceneCamera
    {
        get
        {
            return m_CutsceneCamera;
        }
    }

    /// <summary>
    /// The name says bool, but this sets and reads whether the cutscene camera's GameObject is
    /// active.
    /// </summary>
    public bool CutsceneCameraGameObject
    {
        get
        {
            return m_CutsceneCamera.gameObject.activeSelf;
        }
        set
        {
            m_CutsceneCamera.gameObject.SetActive(value);
        }
    }

    public void PlayCutscene(string lName, bool lLoop, bool lKeepCameraOff)
    {
        // Array.Find returns the first entry with that exact name, so a duplicate name resolves to
        // the earliest one. An unknown name logs an error and leaves any running cutscene as it
        // is.
        Cutscene lCutscene = Array.Find(m_Cutscenes, c => c.name == lName);
        if (lCutscene == null)
        {
            Debug.LogError("[CutsceneManager] Unknown cutscene " + lName);
            return;
        }
        currentCutscene = lName;
        m_Loop = lLoop;
        m_TimeLeft = lCutscene.duration;
        IsPlaying = true;
        CutsceneCameraGameObject = !lKeepCameraOff;
        Debug.Log("[CutsceneManager] Playing " + lName);
    }

    public void StopCutscene()
    {
        if (IsPlaying)
            Debug.Log("[CutsceneManager] Stopped " + currentCutscene);
        IsPlaying = false;
        currentCutscene = null;
        CutsceneCameraGameObject = false;
    }

    void Update()
    {
        if (IsPlaying && !m_Loop)
        {
            m_TimeLeft -= Time.deltaTime;
            if (m_TimeLeft <= 0f)
                StopCutscene();
        }
    }
}
