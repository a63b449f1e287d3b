#region

using System.Windows.Media.Imaging;

#endregion

namespace Bible.Common.Actions
{
    public delegate void OpenDocumentEventHandler(object sender, OpenDocumentEventArgs e);

    /// <summary>
    /// Request to open a document, sent to every part that can open one.
    /// </summary>
    public class OpenDocumentEventArgs
    {
        public OpenDocumentEventArgs()
        {
            ShowInHistory = true;
        }

        public OpenDocumentEventArgs(object document, string callerName, DocumentType documentType, string name,
            BitmapImage itemImage, object tag = null, bool showInHistory = true, string regExToSelect = null)
        {
            Document = document;
            CallerName = callerName;
            Type = documentType;
            Name = name;
            ItemImage = itemImage;
            Tag = tag;
            ShowInHistory = showInHistory;
            RegExTextSelection = regExToSelect;
        }

        public object Document { get; private set; }

        public string CallerName { get; private set; }

        public DocumentType Type { get; private set; }

        public string Name { get; private set; }

        public BitmapImage ItemImage { get; private set; }

        public object Tag { get; private set; }

        public bool ShowInHistory { get; private set; }

        /// <summary>
        /// Regular expression of the text to select once the document is shown; may be null.
        /// </summary>
        public string RegExTextSelection { get; private set; }
    }

    /// <summary>
    /// Hands open requests synchronously to every receiver.
    /// </summary>
    public static class MessengerOpenDocument
    {
        public static event OpenDocumentEventHandler OpenDocument;

        public static bool MessageReceiverExist
        {
            get { return OpenDocument != null; }
        }

        public static void Open(object sender, OpenDocumentEventArgs e)
        {
            OpenDocumentEventHandler handler = OpenDocument;
            if (handler != null)
            {
                handler(sender, e);
            }
        }
    }
}
