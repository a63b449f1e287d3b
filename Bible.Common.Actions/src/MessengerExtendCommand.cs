#region

using System.Collections.ObjectModel;

#endregion

namespace Bible.Common.Actions
{
    /// <summary>
    /// Where the commands that other parts add are shown.
    /// </summary>
    public enum CommandToExtendType
    {
        ContextMenu,
        FocusedDocument,
        Inline,
        ToolBarAndContextMenu,
        ViewEntry,
    }

    public delegate void ExtendCommandEventHandler(string senderName, ExtendCommandEventArgs e);

    /// <summary>
    /// A part's request for commands (menu items) that other parts offer for its document.
    /// </summary>
    public class ExtendCommandEventArgs
    {
        public ExtendCommandEventArgs(object document, string documentTitle, string text, DocumentType documentType,
            string documentLanguage, object documentSource, CommandToExtendType commandTypeToExtend = CommandToExtendType.ContextMenu)
        {
            Document = document;
            DocumentTitle = documentTitle;
            Text = text;
            DocumentType = documentType;
            DocumentLanguage = documentLanguage;
            DocumentSource = documentSource;
            CommandTypeToExtend = commandTypeToExtend;
        }

        public object Document { get; private set; }

        public string DocumentTitle { get; private set; }

        /// <summary>
        /// The selected text.
        /// </summary>
        public string Text { get; private set; }

        public DocumentType DocumentType { get; private set; }

        public string DocumentLanguage { get; private set; }

        public object DocumentSource { get; private set; }

        public CommandToExtendType CommandTypeToExtend { get; private set; }

        /// <summary>
        /// One group of commands per answering part; null until the first group is added.
        /// </summary>
        public Collection<Collection<object>> ExtensionCommands { get; private set; }

        public void AddCommands(Collection<object> commands)
        {
            if (ExtensionCommands == null)
            {
                ExtensionCommands = new Collection<Collection<object>>();
            }

            ExtensionCommands.Add(commands);
        }
    }

    /// <summary>
    /// Asks every receiver at once for its commands; the sender reads them right after the call.
    /// </summary>
    public static class MessengerExtendCommand
    {
        public static event ExtendCommandEventHandler Results;

        public static void SendExtendCommand(string senderName, ExtendCommandEventArgs e)
        {
            ExtendCommandEventHandler handler = Results;
            if (handler != null)
            {
                handler(senderName, e);
            }
        }
    }
}
