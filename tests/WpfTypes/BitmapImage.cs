namespace System.Windows.Media.Imaging
{
    /// <summary>
    /// Only the name of WPF's image type, so that signatures that carry it load in the tests.
    /// </summary>
    public class BitmapImage : ImageSource
    {
        public BitmapImage()
        {
        }

        public BitmapImage(Uri uriSource)
        {
        }
    }
}
