using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using Bible.Common;

namespace Bible.UpdateManager
{
    /// <summary>
    /// Installs the packages of the folder given on the command line (by default the Upgrades
    /// folder beside the program) once the host has exited, shows what it did and closes.
    /// </summary>
    public partial class MainWindow : Window
    {
        #region Members

        /// <summary>
        /// Process name of the host, which holds the resource files open while it runs.
        /// </summary>
        private const string HOST_PROCESS_NAME = "BibleWPF";

        /// <summary>
        /// How long to wait for the host to exit.
        /// </summary>
        private const int HOST_EXIT_TIMEOUT = 60000;

        private const string DOWNLOAD_FOLDER = "Upgrades";

        #endregion Members

        public MainWindow()
        {
            InitializeComponent();
        }

        #region Event Handlers

        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            string[] arguments = Environment.GetCommandLineArgs();
            string folder = arguments.Length > 1 ? arguments[1] : Path.Combine(CommonFunctions.GetApplicationRootFolder(), DOWNLOAD_FOLDER);

            bool success = await Task.Run(() =>
            {
                foreach (Process host in Process.GetProcessesByName(HOST_PROCESS_NAME))
                {
                    host.WaitForExit(HOST_EXIT_TIMEOUT);
                }
                return new UpdateInstaller().InstallPackages(folder, message => Dispatcher.Invoke(() => _log.Items.Add(message)));
            });

            _progress.IsIndeterminate = false;
            _progress.Value = _progress.Maximum;
            MessageBox.Show(this, success ? "The resources have been updated." : "There was a problem with updating. Contact the application distributor.", Title);
            Close();
        }

        #endregion Event Handlers
    }
}
