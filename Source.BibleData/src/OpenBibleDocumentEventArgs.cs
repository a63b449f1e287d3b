/*
 * Event data for opening a Bible document. It extends the general open-document arguments with the
 * verse ranges to select once the document is shown, and it exposes the opened document as a verse
 * number when it is one.
 */
using System.Windows.Media.Imaging;
using Bible.Common.Actions;

namespace Source.BibleData
{
  public class OpenBibleDocumentEventArgs : OpenDocumentEventArgs
  {
    public VerseRangeCollection VersesToSelect { get; private set; }

    /// <summary>
    /// Yields null when Document is not a VerseNumber, because the as-cast does not throw.
    /// </summary>
    public VerseNumber CurrentCode
    {
      get { return Document as VerseNumber; }
    }

    public OpenBibleDocumentEventArgs()
    {
      VersesToSelect = new VerseRangeCollection();
    }

    /// <summary>
    /// Passes true for showInHistory to the base, so use the other overload to keep an opening out
    /// of history. Both overloads store versesToSelect as given, which may be null, unlike the
    /// parameterless constructor, which creates an empty collection.
    /// </summary>
    public OpenBibleDocumentEventArgs(object document,
      string callerName, DocumentType documentType, string name,
      BitmapImage itemImage, object tag, VerseRangeCollection versesToSelect, string regExToSelect = null) :
        base(document, callerName, documentType, name, itemImage, tag, true, regExToSelect)
    {
      VersesToSelect = versesToSelect;
    }

    public OpenBibleDocumentEventArgs(object document,
      string callerName, DocumentType documentType, string name,
      BitmapImage itemImage, object tag, bool showInHistory, VerseRangeCollection versesToSelect, string regExToSelect = null) :
        base(document, callerName, documentType, name, itemImage, tag, showInHistory, regExToSelect)
    {
      VersesToSelect = versesToSelect;
    }
  }
}
