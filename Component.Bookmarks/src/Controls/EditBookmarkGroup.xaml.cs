/*
 * Dialog window for naming a bookmark group and choosing its image. The caller may assign
 * BookmarkGroup before showing it; on load the name and a clone of the current image fill the
 * controls. Picking a file stores its path in a text box and previews it. Saving copies the name,
 * and the image only when a file was picked, into the given group or a new one, then sets
 * DialogResult to true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Component.Bookmarks.Data;
using Component.Bookmarks.Properties;
using Microsoft.Win32;
using System.Windows.Media.Imaging;

namespace Component.Bookmarks.Controls
{
    /// <summary>
    /// Interaction logic for EditBookmarkGroup.xaml
    /// </summary>
    public partial class EditBookmarkGroup : Window
    {
        #region properties

        public BookmarkGroup BookmarkGroup
        {
            get;
            set;
        }

        #endregion
        #region constructor


        public EditBookmarkGroup()
        {
            InitializeComponent();
            Title = Properties.Resources.TitleBookmarkGroup;
            Loaded +=
                new RoutedEventHandler(EditBookmarkGroup_Loaded);
        }

        private void EditBookmarkGroup_Loaded(object sender, RoutedEventArgs e)
        {
            if (BookmarkGroup != null)
            {
                _txtName.Text = BookmarkGroup.Name;

                if (BookmarkGroup.Image != null)
                {
                    _imagePreview.Source = BookmarkGroup.Image.Clone();
                }
            }
        }


        #endregion
        #region events


        private void _btnCreateBookmark_Click(object sender, RoutedEventArgs e)
        {
            if (BookmarkGroup == null)
            {
                BookmarkGroup = new BookmarkGroup();
               
            }

            BookmarkGroup.Name = _txtName.Text;

            // The path box stays empty until a file is picked, so an existing group image is kept
            // unless the user chose a new one.
            if (!String.IsNullOrEmpty(_txtImagePath.Text))
            {
                BookmarkGroup.CreateBookmarkImage(_txtImagePath.Text, true);
            }
            DialogResult = true;
            Close();
        }

        private void _btnSelectImage_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = Properties.Resources.SelectImageForBookmarkFilter;
            // The file dialog opens in the user's Documents folder.
            openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

            if (openFileDialog.ShowDialog() == true)
            {
                _txtImagePath.Text = openFileDialog.FileName;
                _imagePreview.Source = new BitmapImage(new Uri(openFileDialog.FileName));
            }

            
        }
      
        #endregion
    }
}
