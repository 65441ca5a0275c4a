/*
 * Sky placement modes for track objects; Floor, at 0, is the default value.
 */
using UnityEngine;

#pragma warning disable 1591

public enum eTrackObjectSkyMode
{
    Floor,
    SkyComplete,
    SkyPartial
}
