// Stand-in for the game's FuzzNet server: answers the client's requests in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FuzzNetClient.Bulletin.Core;
using FuzzNetClient.CloudDocument.Core;
using FuzzNetClient.Core;
using FuzzNetClient.Facebook;
using FuzzNetClient.Facebook.SignIn;
using FuzzNetClient.HugoTrollRace2.FriendChase;
using FuzzNetClient.HugoTrollRace2.FriendInteraction;
using FuzzNetClient.HugoTrollRace2.Leaderboard;
using FuzzNetClient.HugoTrollRace2.LeaderboardOverride;
using FuzzNetClient.Leaderboards.Standard;
using FuzzNetClient.Localisation.Core;
using FuzzNetClient.MiniJSON;
using FuzzNetClient.StaticDataAPI.Core;
using UnityEngine;

namespace FuzzNetClient
{
    /// <summary>
    /// The state is one JSON file in the folder named by FUZZNET_STANDIN_DATA (default: the persistent data
    /// path); the fixed data (friends, static data, strings, bulletins, config) is ServerSeed.txt beside the
    /// binaries. State: "Accounts" (per account: "Facebook", "DisplayName", "AccessToken", "Scores", "RunCounts",
    /// "Pokes", "Documents"), "FacebookLinks" (Facebook user id to account) and "DeviceAccount". The state is
    /// read for each batch of requests and written back when a request changed it, so several clients can share it.
    /// </summary>
    internal class FuzzNetServerStandIn
    {
        class Refusal : Exception
        {
            public FuzzNetError Error;

            public Refusal(FuzzNetError lError)
            {
                Error = lError;
            }
        }

        const string STATE_FILE = "FuzzNetServerState.json";
        const string SEED_FILE = "ServerSeed.txt";
        static readonly string[] MEDALS = new string[] { "Gold", "Silver", "Bronze" };

        static Dictionary<string, object> s_Seed;

        Dictionary<string, object> m_State;
        bool m_Changed;

        public static bool IsReachable
        {
            get { return Environment.GetEnvironmentVariable("FUZZNET_OFFLINE") != "1"; }
        }

        static string StatePath
        {
            get
            {
                string lFolder = Environment.GetEnvironmentVariable("FUZZNET_STANDIN_DATA");
                if (string.IsNullOrEmpty(lFolder))
                {
                    lFolder = Application.persistentDataPath;
                }
                return Path.Combine(lFolder, STATE_FILE);
            }
        }

        static Dictionary<string, object> Seed
        {
            get
            {
                if (s_Seed == null)
                {
                    s_Seed = (Dictionary<string, object>)Json.Deserialize(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, SEED_FILE)));
                }
                return s_Seed;
            }
        }

        static long Now
        {
            get { return FuzzNetTime.DateTimeToEpoch(FuzzNetTime.UtcNow); }
        }

        public static FuzzNetServerStandIn Load()
        {
            FuzzNetServerStandIn lServer = new FuzzNetServerStandIn();
            if (File.Exists(StatePath))
            {
                lServer.m_State = Json.Deserialize(File.ReadAllText(StatePath)) as Dictionary<string, object>;
            }
            if (lServer.m_State == null)
            {
                lServer.m_State = new Dictionary<string, object>();
            }
            return lServer;
        }

        public void SaveIfChanged()
        {
            if (m_Changed)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(StatePath));
                File.WriteAllText(StatePath, Json.Serialize(m_State));
                m_Changed = false;
            }
        }

        public static string CreateAccount()
        {
            FuzzNetServerStandIn lServer = Load();
            string lIdentifier = lServer.NewAccount();
            lServer.SaveIfChanged();
            return lIdentifier;
        }

        /// <summary>
        /// The account a new device starts on: one per server folder, so devices sharing it share an account.
        /// </summary>
        public static string DeviceAccount()
        {
            FuzzNetServerStandIn lServer = Load();
            object lIdentifier;
            if (!lServer.m_State.TryGetValue("DeviceAccount", out lIdentifier))
            {
                lIdentifier = lServer.m_State["DeviceAccount"] = lServer.NewAccount();
            }
            lServer.SaveIfChanged();
            return (string)lIdentifier;
        }

        /// <summary>
        /// Sets the request's response, or its error.
        /// </summary>
        public void Handle(string lAccount, FuzzNetRequest lRequest)
        {
            try
            {
                lRequest.fuzznetResponse = Answer(lAccount, lRequest);
            }
            catch (Refusal lRefusal)
            {
                lRequest.fuzznetError = lRefusal.Error;
            }
        }

        FuzzNetResponse Answer(string lAccount, FuzzNetRequest lRequest)
        {
            if (lRequest is GetStaticDataTimeStampRequest)
            {
                Dictionary<string, object> lData = StaticData(((GetStaticDataTimeStampRequest)lRequest).DocumentName);
                return new GetStaticDataTimeStampResponse() { TimeStamp = Convert.ToInt64(lData["TimeStamp"]), VariationName = (string)lData["VariationName"] };
            }
            if (lRequest is GetStaticDataRequest)
            {
                GetStaticDataResponse lResponse = new GetStaticDataResponse();
                lResponse.Deserialise(Copy(StaticData(((GetStaticDataRequest)lRequest).DocumentName)));
                return lResponse;
            }
            if (lRequest is GetLocalisedStrings)
            {
                return LocalisedStrings((GetLocalisedStrings)lRequest);
            }
            if (lRequest is GetGlobalConfig)
            {
                return new GetGlobalConfigResponse() { KeyValues = Copy(Child(Seed, "Config")) };
            }
            if (lRequest is GetBulletins)
            {
                return Bulletins();
            }
            if (lAccount == null)
            {
                throw new Refusal(new FuzzNetError("Not signed in"));
            }
            if (lRequest is GetTimestamp)
            {
                GetTimestamp lGetTimestamp = (GetTimestamp)lRequest;
                return new TimestampResponse() { Timestamp = Convert.ToInt64(FindDocument(lAccount, lGetTimestamp.Name, lGetTimestamp.DataStructureVersion)["Timestamp"]) };
            }
            if (lRequest is GetDocument)
            {
                GetDocument lGetDocument = (GetDocument)lRequest;
                return new GetDocumentResponse() { Document = ToCloudDocument(lGetDocument.Name, FindDocument(lAccount, lGetDocument.Name, lGetDocument.DataStructureVersion)) };
            }
            if (lRequest is SetDocument)
            {
                return StoreDocument(lAccount, (SetDocument)lRequest);
            }
            if (lRequest is ConnectFacebook)
            {
                return LinkFacebook(lAccount, (ConnectFacebook)lRequest);
            }
            if (lRequest is DisconnectFacebook)
            {
                return UnlinkFacebook(lAccount, (DisconnectFacebook)lRequest);
            }
            if (lRequest is SubmitScore)
            {
                SubmitScore lSubmit = (SubmitScore)lRequest;
                Dictionary<string, object> lScores = Child(Account(lAccount), "Scores");
                if (!lScores.ContainsKey(lSubmit.LeaderboardKey) || Convert.ToInt64(lScores[lSubmit.LeaderboardKey]) < lSubmit.Score)
                {
                    lScores[lSubmit.LeaderboardKey] = (long)lSubmit.Score;
                    m_Changed = true;
                }
                return new FuzzNetResponse();
            }
            if (lRequest is GetFriendScores)
            {
                return FriendScores(lAccount, (GetFriendScores)lRequest);
            }
            if (lRequest is GetFriendChaseStream)
            {
                return FriendChaseStream((GetFriendChaseStream)lRequest);
            }
            if (lRequest is GetFriendRunCounters)
            {
                Dictionary<string, object> lCounts = Child(Account(lAccount), "RunCounts");
                List<FriendRunCounter> lCounters = new List<FriendRunCounter>();
                foreach (Dictionary<string, object> lFriend in Friends)
                {
                    object lCount;
                    if (!lCounts.TryGetValue((string)lFriend["Identifier"], out lCount))
                    {
                        lCount = lFriend["RunCount"];
                    }
                    lCounters.Add(new FriendRunCounter() { User = FriendInfo(lFriend), Count = Convert.ToInt32(lCount) });
                }
                return new GetFriendRunCountersResponse() { Counters = lCounters.ToArray() };
            }
            if (lRequest is CollectFriendRaceCount)
            {
                foreach (string lIdentifier in ((CollectFriendRaceCount)lRequest).Identifiers)
                {
                    FindFriend(lIdentifier);
                    Child(Account(lAccount), "RunCounts")[lIdentifier] = 0L;
                }
                m_Changed = true;
                return new FuzzNetResponse();
            }
            if (lRequest is PokeFriend)
            {
                string lIdentifier = ((PokeFriend)lRequest).Identifier;
                FindFriend(lIdentifier);
                Dictionary<string, object> lPoke = new Dictionary<string, object>();
                lPoke["Friend"] = lIdentifier;
                lPoke["Time"] = Now;
                List(Account(lAccount), "Pokes").Add(lPoke);
                m_Changed = true;
                return new FuzzNetResponse();
            }
            throw new Refusal(new FuzzNetError("Unknown request " + lRequest.GetType().Name));
        }

        #region Accounts and Facebook

        string NewAccount()
        {
            string lIdentifier = "account-" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Account(lIdentifier);
            m_Changed = true;
            return lIdentifier;
        }

        Dictionary<string, object> Account(string lIdentifier)
        {
            return Child(Child(m_State, "Accounts"), lIdentifier);
        }

        /// <summary>
        /// A Facebook user already linked answers with that account as ExistingIdentifier; otherwise the
        /// user is linked to the calling account (or, if that has another Facebook user, to a new account,
        /// which is then the ExistingIdentifier). Without an access token only the current link is renewed.
        /// </summary>
        FuzzNetResponse LinkFacebook(string lAccount, ConnectFacebook lRequest)
        {
            Dictionary<string, object> lLinks = Child(m_State, "FacebookLinks");
            object lLinked;
            lLinks.TryGetValue(lRequest.UserId, out lLinked);
            if (string.IsNullOrEmpty(lRequest.AccessToken) && (string)lLinked != lAccount)
            {
                throw new Refusal(new FacebookRequiresLogin());
            }
            string lExisting = lLinked as string;
            if (lExisting == null)
            {
                string lTarget = lAccount;
                if (Account(lAccount).ContainsKey("Facebook"))
                {
                    lTarget = NewAccount();
                    lExisting = lTarget;
                }
                lLinks[lRequest.UserId] = lTarget;
                Account(lTarget)["Facebook"] = lRequest.UserId;
            }
            object lName;
            Child(Seed, "FacebookUsers").TryGetValue(lRequest.UserId, out lName);
            Dictionary<string, object> lOwner = Account(lExisting ?? lAccount);
            lOwner["DisplayName"] = lName;
            lOwner["AccessToken"] = Guid.NewGuid().ToString("N");
            m_Changed = true;
            return new ConnectFacebookResponse() { NewAccessToken = (string)lOwner["AccessToken"], DisplayName = (string)lName, ExistingIdentifier = lExisting };
        }

        FuzzNetResponse UnlinkFacebook(string lAccount, DisconnectFacebook lRequest)
        {
            Dictionary<string, object> lAccountData = Account(lAccount);
            object lUserId;
            if (!lAccountData.TryGetValue("Facebook", out lUserId) || (string)lUserId != lRequest.UserId)
            {
                throw new Refusal(new FacebookRequiresLogin());
            }
            Child(m_State, "FacebookLinks").Remove(lRequest.UserId);
            lAccountData.Remove("Facebook");
            lAccountData.Remove("AccessToken");
            m_Changed = true;
            return new FuzzNetResponse();
        }

        #endregion
        #region Cloud documents

        /// <summary>
        /// Stored data of a newer structure version than the client's is refused as IncompatibleClientError.
        /// </summary>
        Dictionary<string, object> FindDocument(string lAccount, string lName, int lClientVersion)
        {
            object lDocument;
            if (!Child(Account(lAccount), "Documents").TryGetValue(lName, out lDocument))
            {
                throw new Refusal(new NoSuchDocumentError(lName));
            }
            CheckVersion((Dictionary<string, object>)lDocument, lClientVersion);
            return (Dictionary<string, object>)lDocument;
        }

        static void CheckVersion(Dictionary<string, object> lDocument, int lClientVersion)
        {
            int lStoredVersion = Convert.ToInt32(lDocument["DataStructureVersion"]);
            if (lStoredVersion > lClientVersion)
            {
                throw new Refusal(new IncompatibleClientError(lStoredVersion));
            }
        }

        static CloudDocument.Core.CloudDocument ToCloudDocument(string lName, Dictionary<string, object> lDocument)
        {
            return new CloudDocument.Core.CloudDocument()
            {
                Name = lName,
                Timestamp = Convert.ToInt64(lDocument["Timestamp"]),
                Content = (Dictionary<string, object>)FuzzNetFullSerialiserBridge.FromPlain(typeof(Dictionary<string, object>), lDocument["Content"])
            };
        }

        /// <summary>
        /// A request made from an older server timestamp than the stored one is a conflict. The new
        /// timestamp is the current time, kept above the previous one.
        /// </summary>
        FuzzNetResponse StoreDocument(string lAccount, SetDocument lRequest)
        {
            Dictionary<string, object> lDocuments = Child(Account(lAccount), "Documents");
            long lTimestamp = Now;
            object lStored;
            if (lDocuments.TryGetValue(lRequest.Name, out lStored))
            {
                Dictionary<string, object> lStoredDocument = (Dictionary<string, object>)lStored;
                CheckVersion(lStoredDocument, lRequest.DataStructureVersion);
                long lStoredTimestamp = Convert.ToInt64(lStoredDocument["Timestamp"]);
                if (lRequest.Timestamp < lStoredTimestamp)
                {
                    throw new Refusal(new DocumentConflictError(ToCloudDocument(lRequest.Name, lStoredDocument)));
                }
                lTimestamp = Math.Max(lTimestamp, lStoredTimestamp + 1);
            }
            Dictionary<string, object> lDocument = new Dictionary<string, object>();
            lDocument["Timestamp"] = lTimestamp;
            lDocument["DataStructureVersion"] = (long)lRequest.DataStructureVersion;
            lDocument["Content"] = FuzzNetFullSerialiserBridge.ToPlain(typeof(Dictionary<string, object>), lRequest.Content.Content);
            lDocuments[lRequest.Name] = lDocument;
            m_Changed = true;
            return new TimestampResponse() { Timestamp = lTimestamp };
        }

        #endregion
        #region Friends

        static List<object> Friends
        {
            get { return List(Seed, "Friends"); }
        }

        static Dictionary<string, object> FindFriend(string lIdentifier)
        {
            foreach (Dictionary<string, object> lFriend in Friends)
            {
                if ((string)lFriend["Identifier"] == lIdentifier)
                {
                    return lFriend;
                }
            }
            throw new Refusal(new FuzzNetError("No such friend: " + lIdentifier));
        }

        static UserInfo FriendInfo(Dictionary<string, object> lFriend)
        {
            return new UserInfo() { Identifier = (string)lFriend["Identifier"], DisplayName = (string)lFriend["DisplayName"], ImageUrl = (string)lFriend["ImageUrl"] };
        }

        static int Score(Dictionary<string, object> lScores, string lKey)
        {
            object lScore;
            return lScores.TryGetValue(lKey, out lScore) ? Convert.ToInt32(lScore) : 0;
        }

        /// <summary>
        /// Highest first; the top three carry a medal.
        /// </summary>
        FuzzNetResponse FriendScores(string lAccount, GetFriendScores lRequest)
        {
            List<LeaderboardEntry> lEntries = new List<LeaderboardEntry>();
            foreach (Dictionary<string, object> lFriend in Friends)
            {
                lEntries.Add(new LeaderboardEntry() { User = FriendInfo(lFriend), Score = Score(Child(lFriend, "Scores"), lRequest.LeaderboardKey) });
            }
            if (lRequest.IncludeMe)
            {
                Dictionary<string, object> lAccountData = Account(lAccount);
                UserInfo lMe = new UserInfo() { Identifier = lAccount, DisplayName = lAccountData.ContainsKey("DisplayName") ? (string)lAccountData["DisplayName"] : null };
                lEntries.Add(new LeaderboardEntry() { User = lMe, IsMe = true, Score = Score(Child(lAccountData, "Scores"), lRequest.LeaderboardKey) });
            }
            lEntries = lEntries.OrderByDescending(e => e.Score).ToList();
            for (int i = 0; i < MEDALS.Length && i < lEntries.Count; i++)
            {
                lEntries[i] = new DecoratedLeaderboardEntry() { User = lEntries[i].User, IsMe = lEntries[i].IsMe, Score = lEntries[i].Score, MedalType = MEDALS[i] };
            }
            return new GetFriendScoresResponse() { Entries = lEntries.ToArray() };
        }

        /// <summary>
        /// The Count friends with the nearest best scores above CurrentScore, nearest first.
        /// </summary>
        FuzzNetResponse FriendChaseStream(GetFriendChaseStream lRequest)
        {
            string lKey = LeaderboardType.BestScore.ToString();
            List<FriendChaseScore> lAbove = new List<FriendChaseScore>();
            foreach (Dictionary<string, object> lFriend in Friends)
            {
                int lScore = Score(Child(lFriend, "Scores"), lKey);
                if (lScore > lRequest.CurrentScore)
                {
                    lAbove.Add(new FriendChaseScore() { DisplayName = (string)lFriend["DisplayName"], ImageUrl = (string)lFriend["ImageUrl"], Score = lScore });
                }
            }
            List<FriendChaseScore> lNearest = lAbove.OrderBy(f => f.Score).Take(lRequest.Count).ToList();
            return new GetFriendChaseStreamResponse() { FriendChaseScores = lNearest.ToArray() };
        }

        #endregion
        #region Fixed data

        static Dictionary<string, object> StaticData(string lDocumentName)
        {
            object lData;
            if (!Child(Seed, "StaticData").TryGetValue(lDocumentName, out lData))
            {
                throw new Refusal(new FuzzNetError("No static data document " + lDocumentName));
            }
            return (Dictionary<string, object>)lData;
        }

        /// <summary>
        /// Strings of the requested language, else English; names the server does not know are left out.
        /// </summary>
        static FuzzNetResponse LocalisedStrings(GetLocalisedStrings lRequest)
        {
            Dictionary<string, object> lLanguages = Child(Seed, "LocalisedStrings");
            Dictionary<string, object> lStrings = Child(lLanguages, "en");
            foreach (KeyValuePair<string, object> lLanguage in lLanguages)
            {
                if (string.Equals(lLanguage.Key, lRequest.LanguageCode, StringComparison.OrdinalIgnoreCase))
                {
                    lStrings = (Dictionary<string, object>)lLanguage.Value;
                }
            }
            List<string> lNames = new List<string>();
            List<string> lValues = new List<string>();
            foreach (string lName in lRequest.StringNames)
            {
                if (lStrings.ContainsKey(lName))
                {
                    lNames.Add(lName);
                    lValues.Add((string)lStrings[lName]);
                }
            }
            return new GetLocalisedStringsResponse() { StringNames = lNames.ToArray(), Values = lValues.ToArray() };
        }

        /// <summary>
        /// Bulletins whose StartTimestamp/EndTimestamp window (where given) holds now.
        /// </summary>
        static FuzzNetResponse Bulletins()
        {
            List<FuzzNetClient.Bulletin.Core.Bulletin> lBulletins = new List<FuzzNetClient.Bulletin.Core.Bulletin>();
            long lNow = Now;
            foreach (Dictionary<string, object> lBulletin in List(Seed, "Bulletins"))
            {
                if ((!lBulletin.ContainsKey("StartTimestamp") || Convert.ToInt64(lBulletin["StartTimestamp"]) <= lNow)
                    && (!lBulletin.ContainsKey("EndTimestamp") || Convert.ToInt64(lBulletin["EndTimestamp"]) > lNow))
                {
                    lBulletins.Add((FuzzNetClient.Bulletin.Core.Bulletin)FuzzNetClientTools.ConvertObject(lBulletin));
                }
            }
            return new GetBulletinsResponse() { Bulletins = lBulletins.ToArray() };
        }

        #endregion

        static Dictionary<string, object> Child(Dictionary<string, object> lParent, string lKey)
        {
            object lValue;
            if (!lParent.TryGetValue(lKey, out lValue) || !(lValue is Dictionary<string, object>))
            {
                lValue = new Dictionary<string, object>();
                lParent[lKey] = lValue;
            }
            return (Dictionary<string, object>)lValue;
        }

        static List<object> List(Dictionary<string, object> lParent, string lKey)
        {
            object lValue;
            if (!lParent.TryGetValue(lKey, out lValue) || !(lValue is List<object>))
            {
                lValue = new List<object>();
                lParent[lKey] = lValue;
            }
            return (List<object>)lValue;
        }

        static Dictionary<string, object> Copy(Dictionary<string, object> lData)
        {
            return (Dictionary<string, object>)Json.Deserialize(Json.Serialize(lData));
        }
    }
}
