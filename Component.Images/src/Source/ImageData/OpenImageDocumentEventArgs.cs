using Bible.Common.Actions;
using System.Windows.Media.Imaging;

namespace Source.ImageData
{
  /// <summary>
  /// This class provides the information needed to open an image (a map, a picture or a drawing)
  /// </summary>
  public class OpenImageDocumentEventArgs : OpenDocumentEventArgs
  {
    /// <summary>
    /// Gets the description of the image.
    /// </summary>
    public string Description { get; private set; }

    /// <summary>
    /// Inits the OpenImageDocumentEventArgs; the opened image is shown in history.
    /// </summary>
    /// <param name="imageLocation">The image file, relative to the application folder.</param>
    /// <param name="callerName">Name of the caller.</param>
    /// <param name="documentType">Type of the document.</param>
    /// <param name="name">The name.</param>
    /// <param name="itemImage">The item image.</param>
    /// <param name="description">The description.</param>
    /// <param name="tag">The tag.</param>
    public OpenImageDocumentEventArgs(string imageLocation, string callerName, DocumentType documentType, string name, BitmapImage itemImage, string description, object tag)
      : base(imageLocation, callerName, documentType, name, itemImage, tag)
    {
      Description = description;
    }
  }
}
