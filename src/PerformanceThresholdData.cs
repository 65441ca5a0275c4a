/*
 * The comparison follows the enum's order, UNKNOWN < LOW < MEDIUM < HIGH. With the default HIGH,
 * every other level, UNKNOWN included, is below the threshold.
 */
using System;

[Serializable]
public class PerformanceThresholdData
{
    public PerformanceDetector.PerformanceLevel minimumLevel = PerformanceDetector.PerformanceLevel.HIGH;

    public bool IsBelowThreshold()
    {
        return SingletonMonoBehaviour<PerformanceDetector>.Instance.performanceLevel < minimumLevel;
    }
}
