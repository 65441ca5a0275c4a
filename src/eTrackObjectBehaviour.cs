/*
 * Hide or Show for a track object; Hide, at 0, is the default.
 */
using UnityEngine;

#pragma warning disable 1591

public enum eTrackObjectBehaviour
{
    Hide,
    Show
}
