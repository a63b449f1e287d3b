using Bible.Common.Actions;
using System.Windows.Media.Imaging;

namespace Source.DictionaryData
{
  /// <summary>
  /// This class provides all the neccessarily information needed to open a dictionary document
  /// </summary>
  public class OpenDictionaryDocumentEventArgs : OpenDocumentEventArgs
  {
    /// <summary>
    /// Gets the dictionary document.
    /// </summary>
    /// <value>The document.</value>
    public DictionaryDocument Document
    {
      get
      {
        // The as-cast yields null when the base document is of another type, so callers must check
        // for null.
        if (base.Document == null)
          return null;
        else
          return base.Document as DictionaryDocument;
      }
    }

    /// <summary>
    /// Inits the OpenDictionaryDocumentEventArgs
    /// </summary>
    /// <param name="document">Dictionary document</param>
    /// <param name="callerName">Name of the caller.</param>
    /// <param name="name">The name.</param>
    /// <param name="itemImage">The item image.</param>
    /// <param name="tag">The tag.</param>
    /// <param name="showInHistory">if set to <c>true</c> [show in history].</param>
    public OpenDictionaryDocumentEventArgs(DictionaryDocument document, string callerName, string name, BitmapImage itemImage, object tag = null, bool showInHistory = true)
      : base(document,
        callerName,
        DocumentType.Dictionary,
         name,
          itemImage,
          tag, showInHistory)
    {
    }

    /// <summary>
    /// Inits the OpenDictionaryDocumentEventArgs
    /// </summary>
    /// <param name="dictionaryName">Name of the dictionary.</param>
    /// <param name="entryName">Name of the entry.</param>
    /// <param name="callerName">Name of the caller.</param>
    /// <param name="name">The name.</param>
    /// <param name="itemImage">The item image.</param>
    /// <param name="tag">The tag.</param>
    /// <param name="showInHistory">if set to <c>true</c> [show in history].</param>
    public OpenDictionaryDocumentEventArgs(string dictionaryName, string entryName, string callerName, string name, BitmapImage itemImage, object tag = null, bool showInHistory = true)
      : base(new DictionaryDocument(entryName, dictionaryName),
        callerName,
        DocumentType.Dictionary,
         name,
          itemImage,
          tag, showInHistory)
    {
    }
  }
}
