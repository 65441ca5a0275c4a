using UnityEngine;

/// <summary>
/// The time budget of a loading job between two yields: the job yields once maxProcessTime seconds
/// have passed since it was last resumed.
/// </summary>
public class YieldTimer
{
    public float maxProcessTime;

    float m_ResumedAt;

    public YieldTimer(float lMaxProcessTime)
    {
        maxProcessTime = lMaxProcessTime;
        m_ResumedAt = Time.realtimeSinceStartup;
    }

    public void ResumedFromYield()
    {
        m_ResumedAt = Time.realtimeSinceStartup;
    }
}
