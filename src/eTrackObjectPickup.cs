/*
 * Track object pickups, numbered implicitly from Magnet at 0 to TrickGrind at 7.
 */
using UnityEngine;

#pragma warning disable 1591

public enum eTrackObjectPickup
{
    Magnet,
    DoubleJump,
    CoinJump,
    ScoreMultiplier,
    CoinMultiplier,
    BoostStart,
    Rocket,
    TrickGrind
}
