using System.Collections.Generic;
using UnityEngine;

namespace MessageScreens
{
    /// <summary>
    /// Queues messages by name and shows them one at a time, once the tutorial is complete and only
    /// over the main menu. A message's screen is the IMessage screen under the UI whose GameObject name,
    /// screen name or class name is the message name. Each screen gets MessageSetup for the first of
    /// its queued messages; the first prepared message whose screen is ready is shown.
    /// </summary>
    public class MessageManager : SingletonMonoBehaviour<MessageManager>
    {
        public class MessageData
        {
            public object messageData;
            internal UIScreen screen;
            internal bool prepared;
        }

        List<MessageData> m_Queue = new List<MessageData>();
        MessageData m_Showing;
        bool m_TutorialComplete;

        public void CreateMessage(string lMessageName)
        {
            CreateMessage(lMessageName, null);
        }

        public void CreateMessage(string lMessageName, object lMessageData)
        {
            MessageData lMessage = new MessageData();
            lMessage.messageData = lMessageData;
            lMessage.screen = _FindScreen(lMessageName);
            if (lMessage.screen == null)
            {
                Debug.LogWarning("[MessageManager] No screen for message " + lMessageName);
                return;
            }
            m_Queue.Add(lMessage);
        }

        public void SetTutorialComplete(bool lComplete)
        {
            m_TutorialComplete = lComplete;
        }

        void Update()
        {
            if (!m_TutorialComplete)
            {
                return;
            }
            if (m_Showing != null)
            {
                if (((IMessage)m_Showing.screen).IsScreenActive)
                {
                    return;
                }
                m_Showing = null;
            }

            for (int i = 0; i < m_Queue.Count; ++i)
            {
                if (!m_Queue[i].prepared && !_IsPrepared(m_Queue[i].screen))
                {
                    m_Queue[i].prepared = true;
                    ((IMessage)m_Queue[i].screen).MessageSetup(m_Queue[i]);
                }
            }

            UIScreen lTop = UIScreen.TopScreen;
            if (!(lTop is MainMenuScreen))
            {
                return;
            }
            for (int i = 0; i < m_Queue.Count; ++i)
            {
                IMessage lScreen = (IMessage)m_Queue[i].screen;
                if (m_Queue[i].prepared && lScreen.ReadyToDisplayMessage())
                {
                    m_Showing = m_Queue[i];
                    m_Queue.RemoveAt(i);
                    lScreen.OnMessageManagerWillShow();
                    // Live before ShowMenu, which may start its coroutines first (PromoPopup's timer).
                    m_Showing.screen.gameObject.SetActive(true);
                    m_Showing.screen.ShowMenu();
                    return;
                }
            }
        }

        bool _IsPrepared(UIScreen lScreen)
        {
            for (int i = 0; i < m_Queue.Count; ++i)
            {
                if (m_Queue[i].prepared && m_Queue[i].screen == lScreen)
                {
                    return true;
                }
            }
            return false;
        }

        UIScreen _FindScreen(string lMessageName)
        {
            UIScreen[] lScreens = SingletonMonoBehaviour<UI>.Instance.GetComponentsInChildren<UIScreen>(true);
            for (int i = 0; i < lScreens.Length; ++i)
            {
                UIScreen lScreen = lScreens[i];
                if (lScreen is IMessage && (lScreen.gameObject.name == lMessageName || lScreen.ScreenName == lMessageName || lScreen.GetType().Name == lMessageName))
                {
                    return lScreen;
                }
            }
            return null;
        }
    }
}
