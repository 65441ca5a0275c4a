// Stand-in for the FuzzNet client SDK: connection monitoring and the device's anonymous account.
using System;
using UnityEngine;

namespace FuzzNetClient
{
    /// <summary>
    /// Checks the server every frame, starting on the frame after creation, and raises OnConnectionUp or
    /// OnConnectionDown whenever the state changes (the first check always raises one).
    /// </summary>
    public class ConnectivityMonitor
    {
        /// <summary>
        /// Raises OnDisplayStatusChange(true) while the connection is down and the game is in a zone where
        /// the offline indicator may show, and (false) when that stops.
        /// </summary>
        public class IndicatorController
        {
            ConnectivityMonitor m_Monitor;
            bool m_IsInsideDisplayableZone;
            bool m_IsDisplayed;

            public event Action<bool> OnDisplayStatusChange;

            public IndicatorController(ConnectivityMonitor monitor)
            {
                m_Monitor = monitor;
                m_Monitor.OnConnectionUp += OnConnectionChanged;
                m_Monitor.OnConnectionDown += OnConnectionChanged;
            }

            public bool IsInsideDisplayableZone
            {
                get { return m_IsInsideDisplayableZone; }
                set
                {
                    m_IsInsideDisplayableZone = value;
                    Refresh();
                }
            }

            void OnConnectionChanged(AuthenticatedFuzzNetter lFuzzNetter)
            {
                Refresh();
            }

            void Refresh()
            {
                bool lDisplay = m_IsInsideDisplayableZone && m_Monitor.m_IsKnown && !m_Monitor.m_IsUp;
                if (lDisplay != m_IsDisplayed)
                {
                    m_IsDisplayed = lDisplay;
                    if (OnDisplayStatusChange != null)
                    {
                        OnDisplayStatusChange(lDisplay);
                    }
                }
            }
        }

        FuzzNetterManager m_Manager;
        int m_CreationFrame;
        bool m_IsKnown;
        bool m_IsUp;

        public event Action<AuthenticatedFuzzNetter> OnConnectionUp;
        public event Action<AuthenticatedFuzzNetter> OnConnectionDown;

        internal ConnectivityMonitor(FuzzNetterManager lManager)
        {
            m_Manager = lManager;
            m_CreationFrame = Time.frameCount;
        }

        public static ConnectivityMonitor Primary
        {
            get { return FuzzNetPump.Instance.Monitor; }
        }

        public AuthenticatedFuzzNetter FuzzNetter
        {
            get { return m_Manager.GetFuzzNetter(); }
        }

        internal void Poll()
        {
            bool lIsUp = FuzzNetServerStandIn.IsReachable;
            if (Time.frameCount <= m_CreationFrame || (m_IsKnown && lIsUp == m_IsUp))
            {
                return;
            }
            m_IsKnown = true;
            m_IsUp = lIsUp;
            AuthenticatedFuzzNetter lFuzzNetter = FuzzNetter;
            if (lIsUp)
            {
                lFuzzNetter.EnsureSession();
                if (OnConnectionUp != null)
                {
                    OnConnectionUp(lFuzzNetter);
                }
            }
            else if (OnConnectionDown != null)
            {
                OnConnectionDown(lFuzzNetter);
            }
        }
    }

    /// <summary>
    /// Keeps the device's account identifier in PlayerPrefs. The first use joins the server's device account;
    /// a social network login can move the device onto the account linked to it, a log-out onto a new one.
    /// </summary>
    public static class AnonymousIdentifierManager
    {
        const string IDENTIFIER_KEY = "FuzzNetAccountIdentifier";

        internal static string GetIdentifier()
        {
            string lIdentifier = PlayerPrefs.GetString(IDENTIFIER_KEY, string.Empty);
            if (lIdentifier.Length == 0)
            {
                lIdentifier = FuzzNetServerStandIn.DeviceAccount();
                StoreIdentifier(lIdentifier);
            }
            return lIdentifier;
        }

        /// <summary>
        /// An existing identifier other than the current account switches the client onto it, with a
        /// new session.
        /// </summary>
        public static void OnSocialNetworkLogin(string existingIdentifier, Action onComplete)
        {
            AuthenticatedFuzzNetter lFuzzNetter = FuzzNetterManager.Instance.GetFuzzNetter();
            if (!string.IsNullOrEmpty(existingIdentifier) && lFuzzNetter.AccountIdentifier != existingIdentifier)
            {
                lFuzzNetter.StartSession(existingIdentifier);
            }
            if (lFuzzNetter.Session != null)
            {
                StoreIdentifier(lFuzzNetter.Session.AccountIdentifier);
            }
            FuzzNetPump.Instance.Later(onComplete);
        }

        /// <summary>
        /// Moves the client onto a fresh anonymous account (when the server is reachable).
        /// </summary>
        public static void OnSocialNetworkLogout(Action onComplete)
        {
            if (FuzzNetServerStandIn.IsReachable)
            {
                StoreIdentifier(FuzzNetServerStandIn.CreateAccount());
            }
            AuthenticatedFuzzNetter lFuzzNetter = FuzzNetterManager.Instance.GetFuzzNetter();
            lFuzzNetter.StartSession(null);
            lFuzzNetter.EnsureSession();
            FuzzNetPump.Instance.Later(onComplete);
        }

        static void StoreIdentifier(string lIdentifier)
        {
            PlayerPrefs.SetString(IDENTIFIER_KEY, lIdentifier);
            PlayerPrefs.Save();
        }
    }
}
