/*
 * Fetches a named static data document from the server and keeps the last copy in PlayerPrefs.
 * When nothing is cached, it falls back to a text asset under Resources. GetLatestStaticData reads
 * the cache first and asks only for the server's timestamp. It downloads and stores the full
 * document only when that timestamp is newer than the cached one. A network access error at either
 * request falls back to the cached copy with no error; other errors reach the callback with null
 * data.
 */
using System;
using System.Collections.Generic;
using FuzzNetClient.MiniJSON;
using FuzzNetClient.StaticDataAPI.Core;
using UnityEngine;

namespace FuzzNetClient.StaticDataAPI.FuzzNetStaticDataCache
{
    public class FuzzNetStaticDataCache
    {
        /// <summary>
        /// Gets either an error with null data, or a null error with data.
        /// </summary>
        public delegate void IncomingStaticDataDelegate(FuzzNetError error, GetStaticDataResponse staticData);

        private delegate void IncomingTimeStampDelegate(FuzzNetError error, long timeStamp);

        private BasicFuzzNetter m_FuzzNetter;

        private string m_StaticDataDocumentName;
        private string m_PlayerPrefsCacheKey;

        /// <summary>
        /// Compared against each response; a different variation only logs a warning, and the data
        /// is still used. It also selects the bundled pre-cache file.
        /// </summary>
        private string m_KnownVariationName;

        public FuzzNetStaticDataCache(BasicFuzzNetter fuzzNetter, string staticDataDocumentName, string knownVariationName = "Default")
        {
            m_FuzzNetter = fuzzNetter;
            m_StaticDataDocumentName = staticDataDocumentName;
            m_PlayerPrefsCacheKey = "StaticDataCache_" + m_StaticDataDocumentName;
            m_KnownVariationName = knownVariationName;
        }

        /// <summary>
        /// A Resources-relative path without a file extension, as Resources.Load expects; the
        /// variation part lets each shipped variation bundle its own file.
        /// </summary>
        public static string GetPreCacheFileName(string staticDataDocumentName, string variationName)
        {
            return "PreCache/StaticDataPreCache_" + staticDataDocumentName + "_" + variationName;
        }

        public void GetLatestStaticData(IncomingStaticDataDelegate callback)
        {
            // Read before any request, so the fallback does not depend on a response.
            var cachedData = GetCachedStaticData();

            RequestLatestTimeStamp((FuzzNetError timeStampError, long timeStamp) => {
                if (timeStampError != null) {
                    if (timeStampError is FuzznetNetworkAccessError) {
                        Debug.Log("[StaticDataCache] Could not contact Fuzznet, using locally cached " + m_StaticDataDocumentName);
                        // The callback given to GetLatestStaticData may be null, so every call to
                        // it is guarded.
                        if (callback != null) {
                            callback(null, cachedData);
                        }
                    }
                    else {
                        if (callback != null) {
                            callback(timeStampError, null);
                        }
                    }
                    return;
                }

                // Example: a cached timestamp of 100 and a server timestamp of 120 downloads and
                // caches the new data; a server timestamp of 100 or lower returns the cached copy
                // without a second request.
                if (timeStamp > cachedData.TimeStamp) {
                    //We only make the potentially expensive read request if the time stamp
                    //(which is a much smaller request and read), has found a difference...
                    RequestLatestStaticData((FuzzNetError staticDataError, GetStaticDataResponse staticData) => {
                        if (staticDataError != null) {
                            if (staticDataError is FuzznetNetworkAccessError) {
                                Debug.Log("[StaticDataCache] Could not contact Fuzznet, using locally cached " + m_StaticDataDocumentName);
                                if (callback != null) {
                                    callback(null, cachedData);
                                }
                            }
                            else {
                                if (callback != null) {
                                    callback(staticDataError, null);
                                }
                            }
                            return;
                        }

                        // Cached before the callback runs, so the next GetCachedStaticData already
                        // returns the new data.
                        UpdateCache(staticData);

                        if (callback != null) {
                            callback(null, staticData);
                        }
                    });
                }
                else {
                    if (callback != null) {
                        callback(null, cachedData);
                    }
                }
            });
        }

        public GetStaticDataResponse GetCachedStaticData()
        {
            var returnValue = new GetStaticDataResponse();

            string serialisedData = PlayerPrefs.GetString(m_PlayerPrefsCacheKey, string.Empty);

            // PlayerPrefs wins over the bundled file, which is read only when the cache key is
            // missing or empty.
            if (serialisedData.Length == 0) {
                var preCachedData = Resources.Load(GetPreCacheFileName(m_StaticDataDocumentName, m_KnownVariationName)) as TextAsset;

                if (preCachedData != null) {
                    serialisedData = preCachedData.text;
                }
                else {
                    Debug.LogError("No precache text file exists for static data: " + GetPreCacheFileName(m_StaticDataDocumentName, m_KnownVariationName));
                }
            }

            // Any exception while parsing is caught, and the default-constructed response is
            // returned instead.
            try {
                var newMessage = Json.Deserialize(serialisedData) as Dictionary<string, object>;
                returnValue.Deserialise(newMessage);
            }
            catch (Exception) {
                Debug.LogError("[StaticDataCache] No valid cached data / no valid precached data.");
            }

            return returnValue;
        }

        private void UpdateCache(GetStaticDataResponse staticData)
        {
            string serialisedData = staticData.Serialise();
            // Stored under the key GetCachedStaticData reads, then flushed at once.
            PlayerPrefs.SetString(m_PlayerPrefsCacheKey, serialisedData);
            PlayerPrefs.Save();
        }

        private void RequestLatestTimeStamp(IncomingTimeStampDelegate callback)
        {
            var newRequest = new GetStaticDataTimeStampRequest() {DocumentName = m_StaticDataDocumentName};
            m_FuzzNetter.Send(newRequest, new BasicFuzzNetter.Options() { networkErrorAsFuzzNetError = true });

            newRequest.fuzznetRequestCompleteCallback = (FuzzNetRequest req) => {
                //Error
                if (req.fuzznetError != null) {
                    // GetLatestStaticData returns on any error before it reads this timestamp.
                    callback(req.fuzznetError, 0);
                    return;
                }

                var responseMessage = req.fuzznetResponse as GetStaticDataTimeStampResponse;

                // A variation mismatch only warns; the timestamp is still passed on.
                if (responseMessage.VariationName != m_KnownVariationName)
                {
                    Debug.LogWarning("[StaticDataCache] WARNING Incoming timestamp variation '" + responseMessage.VariationName + "' differs from client's shipped variation '" + m_KnownVariationName + "'.");
                }

                callback(null, responseMessage.TimeStamp);
            };
        }

        private void RequestLatestStaticData(IncomingStaticDataDelegate callback)
        {
            var newRequest = new GetStaticDataRequest() {DocumentName = m_StaticDataDocumentName};
            m_FuzzNetter.Send(newRequest, new BasicFuzzNetter.Options() { networkErrorAsFuzzNetError = true });

            newRequest.fuzznetRequestCompleteCallback = (FuzzNetRequest req) => {
                //Error
                if (req.fuzznetError != null) {
                    callback(req.fuzznetError, null);
                    return;
                }

                var responseMessage = req.fuzznetResponse as GetStaticDataResponse;

                // As with the timestamp, a mismatch only warns and the data is still handed to the
                // caller and cached.
                if (responseMessage.VariationName != m_KnownVariationName) {
                    Debug.LogWarning("[StaticDataCache] WARNING Incoming staticdata variation '" + responseMessage.VariationName + "' differs from client's shipped variation '" + m_KnownVariationName + "'.");
                }

                callback(null, responseMessage);
            };
        }
    }
}
