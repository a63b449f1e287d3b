/*
 * Modal dialog that edits one text value. LabelName reads and writes the text box directly, and OK
 * sets DialogResult true so ShowDialog returns true; callers then read LabelName.
 */
using System.Windows;


namespace Component.BibleManager.Forms
{
    public partial class NameEditor : Window
    {
        public string LabelName
        {
            get { return _txtLabelName.Text; }
            set { _txtLabelName.Text = value; }
        }


        public NameEditor()
        {
            InitializeComponent();
            this.Title = Component.BibleManager.Properties.Resources.NameEditorWindowTitle;
        }


        private void _btnOK_Click( object sender, RoutedEventArgs e )
        {
            DialogResult = true;
            Close();
        }
    }
}
