namespace MessageScreens
{
    /// <summary>
    /// A screen that MessageManager can put up for a queued message.
    /// </summary>
    public interface IMessage
    {
        void MessageSetup(MessageManager.MessageData pMsg);
        bool ReadyToDisplayMessage();
        void OnTestMessage(out object pMessageData);
        bool IsScreenActive { get; }
        void OnMessageManagerWillShow();
    }
}
