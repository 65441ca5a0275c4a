/// <summary>
/// Shared static flag for hiding track gizmos, false by default.
/// </summary>
public static class TrackSystemHelper
{
    public static bool hideTrackGizmos = false;
}
