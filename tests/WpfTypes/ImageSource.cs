namespace System.Windows.Media
{
    /// <summary>
    /// Only the name of WPF's image base type, so that types with a field of it load in the tests.
    /// </summary>
    public class ImageSource
    {
    }
}
