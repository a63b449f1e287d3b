/*
 * Shows a BibleInfo for editing by binding the window to it and fills the language list with every
 * neutral culture, sorted by English name. OK saves and returns true; Close returns false without
 * saving.
 */
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Source.BibleData;
namespace Component.BibleTools.Controls
{
    public partial class BibleEditor : Window
    {
        public BibleEditor(BibleInfo bible)
        {
            Title = Properties.Resources.BibleEditorTitle;
            InitializeComponent();
            this.DataContext = bible;
            CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.NeutralCultures);
            cbLanguages.ItemsSource = cultures.OrderBy((l) => l.EnglishName);
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
        /// <summary>
        /// Edits reach the BibleInfo through the DataContext bindings, so saving that same object
        /// stores them.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            BibleInfo bible = this.DataContext as BibleInfo;
            bible.SaveBibleInformation();
            DialogResult = true;
            Close();
        }
    }
}
