/*
 * A modal font picker that fills four combo boxes in its constructor and keeps each choice's value
 * in the item's Tag. Each Selected… property writes through Select, which finds or adds the item
 * with an equal Tag. Each property reads back through GetSelected, which returns the selected
 * item's Tag. The size is plain text, parsed on read, with the size set last as the fallback.
 * Callers set the properties, show the dialog, and read them back after OK.
 */
#region

using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

#endregion

namespace Bible.Controls.FontDialog
{
    /// <summary>
    /// A modal font picker: family, size, weight, style and colour. The values set before it is
    /// shown are selected; after OK the selected ones are read back.
    /// </summary>
    public partial class FontChooser : Window
    {
        /// <summary>
        /// The size set last, kept while the typed text is no size.
        /// </summary>
        private double _fontSizeSet;

        public FontChooser()
        {
            InitializeComponent();

            // Families are listed by name, and the Tag holds the name string. SelectedFontFamily
            // matches on that string and turns it back into a FontFamily on read.
            foreach (FontFamily family in Fonts.SystemFontFamilies.OrderBy(f => f.Source))
            {
                _fontFamily.Items.Add(new ComboBoxItem { Content = family.Source, Tag = family.Source, FontFamily = family });
            }
            foreach (FontWeight weight in new[] { FontWeights.Light, FontWeights.Normal, FontWeights.SemiBold, FontWeights.Bold })
            {
                _fontWeight.Items.Add(new ComboBoxItem { Content = weight.ToString(), Tag = weight });
            }
            foreach (FontStyle style in new[] { FontStyles.Normal, FontStyles.Italic, FontStyles.Oblique })
            {
                _fontStyle.Items.Add(new ComboBoxItem { Content = style.ToString(), Tag = style });
            }
            // Each public static property of Colors gives one item, showing the colour's name with
            // its Color value in the Tag. Color compares by value, so setting SelectedColor finds
            // the listed item.
            foreach (PropertyInfo colour in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                _colour.Items.Add(new ComboBoxItem { Content = colour.Name, Tag = colour.GetValue(null) });
            }

            // The defaults must come after the lists are filled. Select searches the items, so
            // setting them earlier would add a separate item beside the list entry added later.
            SelectedFontFamily = SystemFonts.MessageFontFamily;
            SelectedFontSize = SystemFonts.MessageFontSize;
            SelectedFontWeight = FontWeights.Normal;
            SelectedFontStyle = FontStyles.Normal;
            SelectedColor = Colors.Black;
        }

        public FontFamily SelectedFontFamily
        {
            get { return new FontFamily((string)GetSelected(_fontFamily)); }
            set { Select(_fontFamily, value.Source, value.Source); }
        }

        /// <summary>
        /// The typed size; a text that is no positive number keeps the size set last.
        /// </summary>
        public double SelectedFontSize
        {
            get
            {
                double size;
                // A value that does not parse, or is zero or less, falls back to the size set
                // last. For example, "abc" or "0" gives _fontSizeSet, while "12,5" in a culture
                // with a decimal comma gives 12.5.
                return double.TryParse(_fontSize.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out size) && size > 0 ? size : _fontSizeSet;
            }
            set
            {
                _fontSizeSet = value;
                _fontSize.Text = value.ToString(CultureInfo.CurrentCulture);
            }
        }

        public FontWeight SelectedFontWeight
        {
            get { return (FontWeight)GetSelected(_fontWeight); }
            set { Select(_fontWeight, value, value.ToString()); }
        }

        public FontStyle SelectedFontStyle
        {
            get { return (FontStyle)GetSelected(_fontStyle); }
            set { Select(_fontStyle, value, value.ToString()); }
        }

        public Color SelectedColor
        {
            get { return (Color)GetSelected(_colour); }
            set { Select(_colour, value, value.ToString()); }
        }

        #region Private methods

        private static object GetSelected(ComboBox box)
        {
            return ((ComboBoxItem)box.SelectedItem).Tag;
        }

        /// <summary>
        /// Selects the item of the value, adding one when the list lacks it.
        /// </summary>
        private static void Select(ComboBox box, object value, string text)
        {
            // A value missing from the list gets its own item. For example, setting
            // FontWeights.Medium, which is not among the four weights, adds and selects an item
            // "Medium".
            ComboBoxItem item = box.Items.Cast<ComboBoxItem>().FirstOrDefault(i => i.Tag.Equals(value));
            if (item == null)
            {
                item = new ComboBoxItem { Content = text, Tag = value };
                box.Items.Add(item);
            }
            box.SelectedItem = item;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // When the window was opened with ShowDialog, setting DialogResult closes it and makes
            // ShowDialog return true.
            DialogResult = true;
        }

        #endregion
    }
}
