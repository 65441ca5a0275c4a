using System;

namespace AudienceNetwork
{
    public delegate void FBAdViewBridgeCallback ();
    public delegate void FBAdViewBridgeErrorCallback (String error);

#if UNITY_ANDROID
    internal delegate void FBAdViewBridgeExternalCallback (int uniqueId);
    internal delegate void FBAdViewBridgeErrorExternalCallback (int uniqueId, String error);
#endif

    public enum AdSize
    {
        BANNER_HEIGHT_50 = 0,
        BANNER_HEIGHT_90 = 1,
        RECTANGLE_HEIGHT_250 = 2
    }
}
