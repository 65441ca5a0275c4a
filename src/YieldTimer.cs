using Stopwatch = System.Diagnostics.Stopwatch;

/// <summary>
/// The time budget of a loading job between two yields: the job yields once maxProcessTime seconds
/// have passed since it was last resumed.
/// </summary>
public class YieldTimer
{
    public float maxProcessTime;

    Stopwatch m_SinceResumed = Stopwatch.StartNew();

    public YieldTimer(float lMaxProcessTime)
    {
        maxProcessTime = lMaxProcessTime;
    }

    public bool OverBudget
    {
        get { return m_SinceResumed.Elapsed.TotalSeconds >= maxProcessTime; }
    }

    public void ResumedFromYield()
    {
        m_SinceResumed.Reset();
        m_SinceResumed.Start();
    }
}
