#region

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

#endregion

namespace Bible.Controls
{
    /// <summary>
    /// An image, for menu items and buttons, that shows itself in grey while it is disabled (as it
    /// is inside a disabled item).
    /// </summary>
    public class AutoGreyableImage : Image
    {
        /// <summary>
        /// The coloured source while the grey one is shown.
        /// </summary>
        private ImageSource _colouredSource;

        public AutoGreyableImage()
        {
            IsEnabledChanged += AutoGreyableImage_IsEnabledChanged;
        }

        private void AutoGreyableImage_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsEnabled)
            {
                if (_colouredSource != null)
                {
                    Source = _colouredSource;
                    _colouredSource = null;
                }
                OpacityMask = null;
                return;
            }

            BitmapSource bitmap = Source as BitmapSource;
            if (bitmap != null)
            {
                _colouredSource = bitmap;
                Source = new FormatConvertedBitmap(bitmap, PixelFormats.Gray32Float, null, 0);
                // The grey format has no transparency; the coloured image's keeps the shape.
                OpacityMask = new ImageBrush(bitmap);
            }
        }
    }
}
