using System;

namespace AudienceNetwork
{
    public delegate void FBNativeAdBridgeCallback ();
    public delegate void FBNativeAdBridgeErrorCallback (String error);

#if UNITY_ANDROID
    internal delegate void FBNativeAdBridgeExternalCallback (int uniqueId);
    internal delegate void FBNativeAdBridgeErrorExternalCallback (int uniqueId, String error);
#endif
}
