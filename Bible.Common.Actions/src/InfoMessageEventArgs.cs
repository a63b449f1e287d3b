/*
 * Holds a message text and its MessageType, both fixed by the constructor and exposed read-only.
 */
namespace Bible.Common.Actions
{
    public class InfoMessageEventArgs
    {
        /// <summary>
        /// Leaves Message null and MessageType at its default, and with no setters they stay that
        /// way.
        /// </summary>
        public InfoMessageEventArgs()
        {
        }

        public InfoMessageEventArgs(string message, MessageType messageType)
        {
            _message = message;
            _messageType = messageType;
        }

        public string Message
        {
            get { return _message; }
        }

        public MessageType MessageType
        {
            get { return _messageType; }
        }

        private string _message;
        private MessageType _messageType;
    }
}
