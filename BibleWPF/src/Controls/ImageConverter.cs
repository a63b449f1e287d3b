/*
 * Returns an Image control's Source as a BitmapImage, or null for null input; converting back is
 * not supported.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

namespace BibleWPF.Controls
{
    public class ImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null)
            {
                // Throws when the value is not an Image or its source is another ImageSource type.
                return (BitmapImage)((Image)value).Source;
            }
            else
                return null;


        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
}
