// Stand-in for the FuzzNet client SDK: the request, response, error and data classes of its services.
using System;
using System.Collections.Generic;
using FuzzNetClient.Core;
using FuzzNetClient.Leaderboards.Standard;
using FuzzNetClient.MiniJSON;
using UnityEngine;

namespace FuzzNetClient.Core
{
    public class UserInfo
    {
        public string Identifier;
        public string DisplayName;
        public string ImageUrl;
    }

    public class GetGlobalConfig : FuzzNetRequest
    {
    }

    public class GetGlobalConfigResponse : FuzzNetResponse
    {
        public Dictionary<string, object> KeyValues;
    }
}

namespace FuzzNetClient.CloudDocument.Core
{
    public class CloudDocument
    {
        public string Name;
        public long Timestamp;
        public Dictionary<string, object> Content;
    }

    public class GetTimestamp : FuzzNetRequest
    {
        public string Name;
        public int DataStructureVersion;
    }

    public class TimestampResponse : FuzzNetResponse
    {
        public long Timestamp;
    }

    public class GetDocument : FuzzNetRequest
    {
        public string Name;
        public int DataStructureVersion;
    }

    public class GetDocumentResponse : FuzzNetResponse
    {
        public CloudDocument Document;
    }

    /// <summary>
    /// Timestamp is the server timestamp the client last saw; an older one than the server's is a conflict.
    /// </summary>
    public class SetDocument : FuzzNetRequest
    {
        public string Name;
        public long Timestamp;
        public int DataStructureVersion;
        public CloudDocument Content;
    }

    public class NoSuchDocumentError : FuzzNetError
    {
        public NoSuchDocumentError(string lName) : base("No such document: " + lName)
        {
        }
    }

    public class DocumentConflictError : FuzzNetError
    {
        public CloudDocument Document;

        public DocumentConflictError(CloudDocument lDocument) : base("The server holds a newer copy of " + lDocument.Name)
        {
            Document = lDocument;
        }
    }

    public class IncompatibleClientError : FuzzNetError
    {
        public IncompatibleClientError(int lServerVersion) : base("The server data needs structure version " + lServerVersion)
        {
        }
    }
}

namespace FuzzNetClient.Facebook
{
    public class FacebookRequiresLogin : FuzzNetError
    {
        public FacebookRequiresLogin() : base("Facebook login required")
        {
        }
    }
}

namespace FuzzNetClient.Facebook.SignIn
{
    public class ConnectFacebook : FuzzNetRequest
    {
        public string UserId;
        public string AccessToken;

        public ConnectFacebook(string userId, string accessToken)
        {
            UserId = userId;
            AccessToken = accessToken;
        }

        public ConnectFacebook(string userId) : this(userId, null)
        {
        }
    }

    public class ConnectFacebookResponse : FuzzNetResponse
    {
        public string NewAccessToken;
        public string DisplayName;
        public string ExistingIdentifier;
    }

    public class DisconnectFacebook : FuzzNetRequest
    {
        public string UserId;
    }
}

namespace FuzzNetClient.Leaderboards.Standard
{
    public class LeaderboardEntry
    {
        public UserInfo User;
        public bool IsMe;
        public int Score;
        public Texture2D Image;
    }
}

namespace FuzzNetClient.HugoTrollRace2.Leaderboard
{
    public enum LeaderboardType
    {
        BestScore = 0,
        BestCoins = 1,
        BestDistance = 2
    }
}

namespace FuzzNetClient.HugoTrollRace2.LeaderboardOverride
{
    public class DecoratedLeaderboardEntry : LeaderboardEntry
    {
        public string MedalType;
    }

    public class SubmitScore : FuzzNetRequest
    {
        public string LeaderboardKey;
        public int Score;
    }

    public class GetFriendScores : FuzzNetRequest
    {
        public string LeaderboardKey;
        public bool IncludeMe;
    }

    public class GetFriendScoresResponse : FuzzNetResponse
    {
        public LeaderboardEntry[] Entries;
    }
}

namespace FuzzNetClient.HugoTrollRace2.FriendChase
{
    public class FriendChaseScore
    {
        public string DisplayName;
        public string ImageUrl;
        public int Score;
    }

    /// <summary>
    /// Asks for up to count friends whose best score is above currentScore.
    /// </summary>
    public class GetFriendChaseStream : FuzzNetRequest
    {
        public int CurrentScore;
        public int Count;

        public GetFriendChaseStream(int currentScore, int count)
        {
            CurrentScore = currentScore;
            Count = count;
        }
    }

    public class GetFriendChaseStreamResponse : FuzzNetResponse
    {
        public FriendChaseScore[] FriendChaseScores;
    }
}

namespace FuzzNetClient.HugoTrollRace2.FriendChallenge
{
    public class FriendChallenge
    {
        public UserInfo Challenger;
        public int Result;
        public string LeaderboardType;
    }
}

namespace FuzzNetClient.HugoTrollRace2.FriendInteraction
{
    public class FriendRunCounter
    {
        public UserInfo User;
        public int Count;
    }

    public class GetFriendRunCounters : FuzzNetRequest
    {
    }

    public class GetFriendRunCountersResponse : FuzzNetResponse
    {
        public FriendRunCounter[] Counters;
    }

    public class CollectFriendRaceCount : FuzzNetRequest
    {
        public string[] Identifiers;
    }

    public class PokeFriend : FuzzNetRequest
    {
        public string Identifier;

        public PokeFriend(string identifier)
        {
            Identifier = identifier;
        }
    }
}

namespace FuzzNetClient.Bulletin.Core
{
    public class Bulletin
    {
        public string Identifier;
    }

    public class GetBulletins : FuzzNetRequest
    {
    }

    public class GetBulletinsResponse : FuzzNetResponse
    {
        public Bulletin[] Bulletins;
    }
}

namespace FuzzNetClient.HugoTrollRace2.GameBulletins
{
    /// <summary>
    /// Times are epoch milliseconds; TimeWindow is the sale's length in milliseconds.
    /// </summary>
    public class SalesBulletin : FuzzNetClient.Bulletin.Core.Bulletin
    {
        public long StartTimestamp;
        public long EndTimestamp;
        public int TimeWindow;

        public void Deserialise(Dictionary<string, object> data)
        {
            FuzzNetFullSerialiserBridge.Populate(this, data);
        }

        public string Serialise()
        {
            return FuzzNetFullSerialiserBridge.Serialise(typeof(SalesBulletin), this);
        }
    }

    /// <summary>
    /// Announces the newest client version in the stores.
    /// </summary>
    public class UpdateAvailableBulletin : FuzzNetClient.Bulletin.Core.Bulletin
    {
        public int ClientVersion;
    }
}

namespace FuzzNetClient.Localisation.Core
{
    public class GetLocalisedStrings : FuzzNetRequest
    {
        public string[] StringNames;
        public string LanguageCode;
    }

    public class GetLocalisedStringsResponse : FuzzNetResponse
    {
        public string[] StringNames;
        public string[] Values;
    }
}

namespace FuzzNetClient.StaticDataAPI.Core
{
    public class GetStaticDataTimeStampRequest : FuzzNetRequest
    {
        public string DocumentName;
    }

    public class GetStaticDataTimeStampResponse : FuzzNetResponse
    {
        public long TimeStamp;
        public string VariationName;
    }

    public class GetStaticDataRequest : FuzzNetRequest
    {
        public string DocumentName;
    }

    public class GetStaticDataResponse : FuzzNetResponse
    {
        public long TimeStamp;
        public string VariationName;
        public Dictionary<string, object> Content;

        public void Deserialise(Dictionary<string, object> message)
        {
            TimeStamp = Convert.ToInt64(message["TimeStamp"]);
            VariationName = message["VariationName"] as string;
            Content = message["Content"] as Dictionary<string, object>;
        }

        public string Serialise()
        {
            Dictionary<string, object> lMessage = new Dictionary<string, object>();
            lMessage["TimeStamp"] = TimeStamp;
            lMessage["VariationName"] = VariationName;
            lMessage["Content"] = Content;
            return Json.Serialize(lMessage);
        }
    }
}

namespace FuzzNetClient.Store.Core
{
    public class ItemCost
    {
    }

    /// <summary>
    /// ProductId names the app store product; Price is the store's price text.
    /// </summary>
    public class InAppPurchaseCost : ItemCost
    {
        public string ProductId;
        public string Price;
    }

    public class StoreItem
    {
        public int ItemId;
        public string Name;
        public ItemCost[] Costs;
    }

    public class StoreFront
    {
        public string Name;
        public StoreItem[] Items;
    }

    public class GetStoreFrontsResponse : FuzzNetResponse
    {
        public StoreFront[] StoreFronts;
    }
}

namespace FuzzNetClient.HugoTrollRace2.StoreItems
{
    public class CoinPackage : FuzzNetClient.Store.Core.ItemCost
    {
        public int Coins;
    }

    public class GemPackage : FuzzNetClient.Store.Core.ItemCost
    {
        public int Gems;
    }

    public class TokenPackage : FuzzNetClient.Store.Core.ItemCost
    {
        public int Tokens;
    }
}
