using System;

namespace AudienceNetwork
{
    public delegate void FBInterstitialAdBridgeCallback ();
    public delegate void FBInterstitialAdBridgeErrorCallback (String error);

#if UNITY_ANDROID
    internal delegate void FBInterstitialAdBridgeExternalCallback (int uniqueId);
    internal delegate void FBInterstitialAdBridgeErrorExternalCallback (int uniqueId, String error);
#endif
}
