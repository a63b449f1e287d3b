#region

using System;

#endregion

namespace Bible.Common.Actions
{
    public delegate void InfoMessageEventHandler(object sender, InfoMessageEventArgs e);

    /// <summary>
    /// Carries information, warning and error messages from every part to the host. Sending with
    /// no subscriber does nothing.
    /// </summary>
    public static class MessengerInfoMessage
    {
        public static event InfoMessageEventHandler InfoMessage;

        /// <summary>
        /// True when at least one receiver listens.
        /// </summary>
        public static bool CanHandleMessages
        {
            get { return InfoMessage != null; }
        }

        public static void SendMessage(object sender, string message, MessageType type)
        {
            SendMessage(sender, new InfoMessageEventArgs(message, type));
        }

        public static void SendMessage(object sender, InfoMessageEventArgs e)
        {
            InfoMessageEventHandler handler = InfoMessage;
            if (handler != null)
            {
                handler(sender, e);
            }
        }

        public static void SendExceptionMessage(object sender, Exception ex)
        {
            SendExceptionMessage(sender, null, ex);
        }

        /// <summary>
        /// Sends an error message; the exception text follows the message when both are given.
        /// </summary>
        public static void SendExceptionMessage(object sender, string message, Exception ex)
        {
            string text = message;
            if (ex != null)
            {
                text = string.IsNullOrEmpty(message) ? ex.Message : message + ": " + ex.Message;
            }

            SendMessage(sender, new InfoMessageEventArgs(text, MessageType.Error));
        }
    }
}
