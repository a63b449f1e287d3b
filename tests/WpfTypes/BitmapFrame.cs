using System.IO;

namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// Only the name of WPF's image frame type and the factory that the code calls, so that the
    /// methods that call it load in the tests.
    /// </summary>
    public abstract class BitmapFrame : ImageSource
    {
        public static BitmapFrame Create(Stream bitmapStream)
        {
            return null;
        }
    }
}
