// Stand-in for the FuzzNet client SDK: requests, responses, errors, sessions and server time.
using System;
using System.Collections.Generic;

namespace FuzzNetClient
{
    /// <summary>
    /// After a Send, a later frame sets fuzznetResponse or fuzznetError and then calls
    /// fuzznetRequestCompleteCallback.
    /// </summary>
    public abstract class FuzzNetRequest
    {
        public FuzzNetError fuzznetError;
        public FuzzNetResponse fuzznetResponse;
        public Action<FuzzNetRequest> fuzznetRequestCompleteCallback;
    }

    public class FuzzNetResponse
    {
    }

    public class FuzzNetError
    {
        public string message;

        public FuzzNetError(string lMessage)
        {
            message = lMessage;
        }
    }

    public class FuzznetNetworkAccessError : FuzzNetError
    {
        public FuzznetNetworkAccessError() : base("The FuzzNet server could not be reached")
        {
        }
    }

    public class FuzzNetSession
    {
        public string SessionId;
        internal string AccountIdentifier;

        internal FuzzNetSession(string lAccountIdentifier)
        {
            AccountIdentifier = lAccountIdentifier;
            SessionId = Guid.NewGuid().ToString("N");
        }
    }

    public static class FuzzNetTime
    {
        static readonly DateTime s_Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static DateTime UtcNow
        {
            get { return DateTime.UtcNow; }
        }

        /// <summary>
        /// Milliseconds since 1970 UTC. With toUniversal set, a local time is converted to UTC first.
        /// </summary>
        public static long DateTimeToEpoch(DateTime dateTime, bool toUniversal = false)
        {
            if (toUniversal)
            {
                dateTime = dateTime.ToUniversalTime();
            }
            return (long)(dateTime - s_Epoch).TotalMilliseconds;
        }

        public static DateTime EpochToDateTime(long epoch, bool toLocal)
        {
            DateTime lDateTime = s_Epoch.AddMilliseconds(epoch);
            return toLocal ? lDateTime.ToLocalTime() : lDateTime;
        }
    }

    public static class FuzzNetClientTools
    {
        /// <summary>
        /// Builds the object that the dictionary's "$type" names, with its public fields filled in.
        /// </summary>
        public static object ConvertObject(Dictionary<string, object> dict)
        {
            return FuzzNetFullSerialiserBridge.FromPlain(typeof(object), dict);
        }
    }
}
