/*
 * Awake loads the level saved on the last launch. calculatePerformanceLevel then samples frame
 * times in a coroutine, sets the new level, saves it to PlayerPrefs and raises
 * onDetectionComplete.
 */
using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Rates the device by its average frame time over a few frames.
/// </summary>
public class PerformanceDetector : SingletonMonoBehaviour<PerformanceDetector>
{
    public enum PerformanceLevel
    {
        UNKNOWN,
        LOW,
        MEDIUM,
        HIGH
    }

    public int m_SampleFrames = 10;
    /// <summary>
    /// At most 1/25 s (40 ms) a frame counts as HIGH, and at most 1/15 s (about 66.7 ms) as MEDIUM.
    /// </summary>
    public float m_HighFrameTime = 1f / 25f;
    public float m_MediumFrameTime = 1f / 15f;

    public event Action onDetectionComplete;

    public PerformanceLevel performanceLevel { get; private set; }
    public bool isComplete { get; private set; }

    /// <summary>
    /// Until this launch's detection completes, the level found on the last launch is used.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        string lSaved = PlayerPrefs.GetString("PerformanceLevel", PerformanceLevel.UNKNOWN.ToString());
        // Enum.Parse throws if the stored string is not a member name.
        performanceLevel = (PerformanceLevel)Enum.Parse(typeof(PerformanceLevel), lSaved);
    }

    public void calculatePerformanceLevel()
    {
        isComplete = false;
        StartCoroutine(Detect());
    }

    IEnumerator Detect()
    {
        float lTotal = 0f;
        for (int i = 0; i < m_SampleFrames; ++i)
        {
            // The coroutine yields before adding, so each sample is a whole frame that follows the
            // start.
            yield return null;
            lTotal += Time.unscaledDeltaTime;
        }

        float lAverage = lTotal / m_SampleFrames;
        // An average of 0.05 s is over 0.04 but under 0.0667, so it rates MEDIUM. With zero sample
        // frames the average is NaN, which fails both tests and rates LOW.
        performanceLevel = lAverage <= m_HighFrameTime ? PerformanceLevel.HIGH : (lAverage <= m_MediumFrameTime ? PerformanceLevel.MEDIUM : PerformanceLevel.LOW);
        isComplete = true;
        PlayerPrefs.SetString("PerformanceLevel", performanceLevel.ToString());
        Debug.Log("[PerformanceDetector] " + performanceLevel + " at " + lAverage + " s a frame");
        if (onDetectionComplete != null)
            onDetectionComplete();
    }
}
