// Stand-in for the FuzzNet client SDK: the netters, which hand requests to the in-process server stand-in.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FuzzNetClient
{
    public abstract class FuzzNetter
    {
        public enum ErrorMode
        {
            REPORT_ERROR = 0
        }

        public class Options
        {
            public bool networkErrorAsFuzzNetError;
            public ErrorMode errorMode;
        }
    }

    /// <summary>
    /// Requests are answered on a later frame, in the order they were sent.
    /// </summary>
    public class BasicFuzzNetter : FuzzNetter
    {
        public void Send(FuzzNetRequest request)
        {
            Send(new FuzzNetRequest[] { request }, null);
        }

        public void Send(FuzzNetRequest request, Options options)
        {
            Send(new FuzzNetRequest[] { request }, options);
        }

        public void Send(FuzzNetRequest[] requests, Options options)
        {
            FuzzNetPump.Instance.Enqueue(this, requests);
        }

        internal virtual string AccountIdentifier
        {
            get { return null; }
        }
    }

    /// <summary>
    /// Signed in to an account (see AnonymousIdentifierManager); Session is null while no account could be
    /// reached.
    /// </summary>
    public class AuthenticatedFuzzNetter : BasicFuzzNetter
    {
        FuzzNetSession m_Session;

        public FuzzNetSession Session
        {
            get { return m_Session; }
        }

        internal override string AccountIdentifier
        {
            get
            {
                EnsureSession();
                return m_Session == null ? null : m_Session.AccountIdentifier;
            }
        }

        internal void EnsureSession()
        {
            if (m_Session == null && FuzzNetServerStandIn.IsReachable)
            {
                StartSession(AnonymousIdentifierManager.GetIdentifier());
            }
        }

        internal void StartSession(string lAccountIdentifier)
        {
            m_Session = string.IsNullOrEmpty(lAccountIdentifier) ? null : new FuzzNetSession(lAccountIdentifier);
        }
    }

    public class FuzzNetterManager
    {
        Dictionary<string, AuthenticatedFuzzNetter> m_FuzzNetters = new Dictionary<string, AuthenticatedFuzzNetter>();

        /// <summary>
        /// Lives as long as the scene object that pumps the requests.
        /// </summary>
        public static FuzzNetterManager Instance
        {
            get { return FuzzNetPump.Instance.Manager; }
        }

        public AuthenticatedFuzzNetter this[string name]
        {
            get
            {
                AuthenticatedFuzzNetter lFuzzNetter;
                if (!m_FuzzNetters.TryGetValue(name, out lFuzzNetter))
                {
                    lFuzzNetter = new AuthenticatedFuzzNetter();
                    lFuzzNetter.EnsureSession();
                    m_FuzzNetters[name] = lFuzzNetter;
                }
                return lFuzzNetter;
            }
        }

        public AuthenticatedFuzzNetter GetFuzzNetter()
        {
            return this["Default"];
        }
    }

    /// <summary>
    /// The hidden scene object whose Update answers the requests sent on earlier frames, runs deferred
    /// callbacks and polls the connection.
    /// </summary>
    internal class FuzzNetPump : MonoBehaviour
    {
        class Pending
        {
            public BasicFuzzNetter fuzzNetter;
            public FuzzNetRequest request;
            public int frame;
        }

        static FuzzNetPump s_Instance;

        List<Pending> m_Pending = new List<Pending>();
        List<KeyValuePair<int, Action>> m_Deferred = new List<KeyValuePair<int, Action>>();

        public FuzzNetterManager Manager;
        public ConnectivityMonitor Monitor;

        public static FuzzNetPump Instance
        {
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new GameObject("FuzzNetPump").AddComponent<FuzzNetPump>();
                    s_Instance.Manager = new FuzzNetterManager();
                    s_Instance.Monitor = new ConnectivityMonitor(s_Instance.Manager);
                }
                return s_Instance;
            }
        }

        public void Enqueue(BasicFuzzNetter lFuzzNetter, FuzzNetRequest[] lRequests)
        {
            foreach (FuzzNetRequest lRequest in lRequests)
            {
                lRequest.fuzznetError = null;
                lRequest.fuzznetResponse = null;
                m_Pending.Add(new Pending() { fuzzNetter = lFuzzNetter, request = lRequest, frame = Time.frameCount });
            }
        }

        public void Later(Action lAction)
        {
            m_Deferred.Add(new KeyValuePair<int, Action>(Time.frameCount, lAction));
        }

        void Update()
        {
            Monitor.Poll();

            List<Pending> lBatch = m_Pending.FindAll(p => p.frame < Time.frameCount);
            m_Pending.RemoveAll(p => p.frame < Time.frameCount);
            if (lBatch.Count > 0)
            {
                // Accounts are resolved first: creating one writes the server state itself.
                string[] lAccounts = new string[lBatch.Count];
                for (int i = 0; i < lBatch.Count; i++)
                {
                    lAccounts[i] = lBatch[i].fuzzNetter.AccountIdentifier;
                }
                FuzzNetServerStandIn lServer = FuzzNetServerStandIn.IsReachable ? FuzzNetServerStandIn.Load() : null;
                for (int i = 0; i < lBatch.Count; i++)
                {
                    if (lServer == null)
                    {
                        lBatch[i].request.fuzznetError = new FuzznetNetworkAccessError();
                    }
                    else
                    {
                        lServer.Handle(lAccounts[i], lBatch[i].request);
                    }
                }
                if (lServer != null)
                {
                    lServer.SaveIfChanged();
                }
                foreach (Pending lPending in lBatch)
                {
                    if (lPending.request.fuzznetRequestCompleteCallback != null)
                    {
                        lPending.request.fuzznetRequestCompleteCallback(lPending.request);
                    }
                }
            }

            List<KeyValuePair<int, Action>> lDue = m_Deferred.FindAll(d => d.Key < Time.frameCount);
            m_Deferred.RemoveAll(d => d.Key < Time.frameCount);
            foreach (KeyValuePair<int, Action> lAction in lDue)
            {
                if (lAction.Value != null)
                {
                    lAction.Value();
                }
            }
        }
    }
}
