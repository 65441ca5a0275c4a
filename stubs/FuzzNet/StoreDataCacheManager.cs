// Stand-in for the FuzzNet client SDK: the store fronts, read from the "StoreFronts" static data.
using System;
using System.Collections.Generic;
using FuzzNetClient.StaticDataAPI.Core;
using FuzzNetClient.StaticDataAPI.FuzzNetStaticDataCache;
using FuzzNetClient.Store.Core;
using UnityEngine;

namespace FuzzNetClient.Store
{
    public static class StoreDataCacheManager
    {
        const string STATIC_DATA_DOCUMENT = "StoreFronts";

        /// <summary>
        /// Without a netter the cached (or bundled) store fronts are handed over at once; with one, the
        /// latest from the server once they arrive. On a server error onReady is not called.
        /// </summary>
        public static void GetCachedStoreData(AuthenticatedFuzzNetter fuzzNetter, Action<GetStoreFrontsResponse> onReady)
        {
            FuzzNetStaticDataCache lCache = new FuzzNetStaticDataCache(fuzzNetter, STATIC_DATA_DOCUMENT);
            GetStaticDataResponse lCached = lCache.GetCachedStaticData();
            if (fuzzNetter == null)
            {
                Debug.Log("[StoreDataCacheManager] Store fronts of " + lCached.TimeStamp + " from the " + (PlayerPrefs.HasKey("StaticDataCache_" + STATIC_DATA_DOCUMENT) ? "cache" : "bundled pre-cache"));
                onReady(ToStoreFronts(lCached));
                return;
            }
            lCache.GetLatestStaticData((FuzzNetError lError, GetStaticDataResponse lStaticData) =>
            {
                if (lError != null)
                {
                    Debug.LogWarning("[StoreDataCacheManager] Could not get the store fronts: " + lError.message);
                    return;
                }
                if (lStaticData.TimeStamp != lCached.TimeStamp)
                {
                    Debug.Log("[StoreDataCacheManager] Downloaded the store fronts of " + lStaticData.TimeStamp);
                }
                onReady(ToStoreFronts(lStaticData));
            });
        }

        static GetStoreFrontsResponse ToStoreFronts(GetStaticDataResponse lStaticData)
        {
            object lStoreFronts = null;
            if (lStaticData.Content != null)
            {
                lStaticData.Content.TryGetValue(STATIC_DATA_DOCUMENT, out lStoreFronts);
            }
            GetStoreFrontsResponse lResponse = new GetStoreFrontsResponse();
            lResponse.StoreFronts = (StoreFront[])FuzzNetFullSerialiserBridge.FromPlain(typeof(StoreFront[]), lStoreFronts);
            if (lResponse.StoreFronts == null)
            {
                lResponse.StoreFronts = new StoreFront[0];
            }
            return lResponse;
        }
    }
}
