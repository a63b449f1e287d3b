using System.Windows.Media.Imaging;
using Bible.Common.Actions;

namespace Source.BookData
{
    /// <summary>
    /// Open-document event for book locations, carrying what to select once the text is shown.
    /// </summary>
    public class OpenBookDocumentEventArgs : OpenDocumentEventArgs
    {
        /// <summary>
        /// What to select in the shown text (e.g. a paragraph number); may be null.
        /// </summary>
        public object SomethingToSelect { get; private set; }

        /// <summary>
        /// Always asks for the opened location to be recorded in history.
        /// </summary>
        public OpenBookDocumentEventArgs(object document, string callerName, DocumentType documentType, string name,
            BitmapImage itemImage, object tag, string regExToSelect, object somethingToSelect) :
            base(document, callerName, documentType, name, itemImage, tag, true, regExToSelect)
        {
            SomethingToSelect = somethingToSelect;
        }
    }
}
