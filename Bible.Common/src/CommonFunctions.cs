#region

using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Bible.Common.Data;

#endregion

namespace Bible.Common
{
    /// <summary>
    /// Helpers that every part shares: well-known folders, resource images, shared settings and
    /// small UI services.
    /// </summary>
    public static class CommonFunctions
    {
        /// <summary>
        /// Name of the per-user folder that holds configurations and user data.
        /// </summary>
        private const string USER_FOLDER_NAME = "BibleWPF";

        /// <summary>
        /// Turns a resource bitmap into a frozen WPF image; null gives null.
        /// </summary>
        public static BitmapImage GetImage(this System.Drawing.Bitmap bitmap)
        {
            if (bitmap == null)
            {
                return null;
            }

            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
                stream.Position = 0;

                BitmapImage image = new BitmapImage();
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                image.Freeze();
                return image;
            }
        }

        /// <summary>
        /// Folder of the running program, without a trailing separator. Plug-ins and resources
        /// (Bibles, commentaries, dictionaries, images, upgrades) are found there.
        /// </summary>
        public static string GetApplicationRootFolder()
        {
            return AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }

        /// <summary>
        /// The user's own writable folder for configurations and data; created when missing.
        /// </summary>
        public static string GetUserLocalSettingsFolder()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), USER_FOLDER_NAME);
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Lets the dispatcher process pending work, so that progress shows during long tasks.
        /// </summary>
        public static void DoEvents()
        {
            Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Background, new Action(delegate { }));
        }

        /// <summary>
        /// The window that holds the element, else the main window.
        /// </summary>
        public static Window FindWindow(DependencyObject element)
        {
            Window window = element == null ? null : Window.GetWindow(element);
            if (window == null && Application.Current != null)
            {
                window = Application.Current.MainWindow;
            }

            return window;
        }

        /// <summary>
        /// Reads a shared setting; a missing key gives the type's default.
        /// </summary>
        public static T GetObjectFromSettingsBucket<T>(string key)
        {
            if (!SettingsBucket.DataBucket.ContainsKey(key))
            {
                return default(T);
            }

            return (T)SettingsBucket.DataBucket[key];
        }
    }
}
