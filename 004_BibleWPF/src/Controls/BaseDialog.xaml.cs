using System;
using System.Windows;
using System.Windows.Controls;

namespace BibleWPF.Controls {
    /// <summary>
    /// Interaction logic for BaseDialog.xaml
    /// </summary>
    public partial class BaseDialog : Window {
        public BaseDialog(String title, UserControl content) {
            InitializeComponent();

            // The supplied control fills the upper grid, above the button row.
            WindowContent.Children.Add(content);
            Title = title;
        }

        private void button2_Click(object sender, RoutedEventArgs e) {
            // Setting DialogResult is only valid when the window was opened with ShowDialog.
            DialogResult = true;
            Close();
        }
    }
}
