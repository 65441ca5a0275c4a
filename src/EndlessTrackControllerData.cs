/*
 * Tuning for the endless track: speed growth and cap, theme length, boss spacing, pool size, and
 * distances for recycling and clearing.
 */
using System;

[Serializable]
public class EndlessTrackControllerData
{
    public float velocityGainPerKm = 5f;
    public float maxVelocity = 35f;
    public int sectionsPerTheme = 12;
    public float bossInterval = 1500f;
    public int poolSizePerModel = 3;
    public float recycleDistance = 30f;
    public float resetClearDistance = 40f;
}
