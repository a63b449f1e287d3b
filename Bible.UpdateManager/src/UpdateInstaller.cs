using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Bible.Common.Resource;

namespace Bible.UpdateManager
{
    /// <summary>
    /// Installs downloaded packages, zip archives of resource files, through the data parts'
    /// resource handlers, each chosen by the extension of the files in the package.
    /// </summary>
    public class UpdateInstaller
    {
        #region Members

        private readonly Dictionary<string, IResourceHandler> _resourceHandlers = new Dictionary<string, IResourceHandler>(StringComparer.OrdinalIgnoreCase)
        {
            { ".btx", new Source.BibleData.ResourceUpdateHandler() },
            { ".dict", new Source.DictionaryData.ResourceUpdateHandler() }
        };

        #endregion Members

        #region Methods

        /// <summary>
        /// Installs each package of the folder into its resource folder and deletes it; a package
        /// that fails is reported and left, and the others are still installed.
        /// </summary>
        /// <param name="folder">Folder that holds the packages (*.zip).</param>
        /// <param name="report">Told what was done with each package.</param>
        /// <returns>true when no package failed.</returns>
        public bool InstallPackages(string folder, Action<string> report)
        {
            if (!Directory.Exists(folder))
            {
                report(string.Format("No packages in {0}.", folder));
                return true;
            }

            bool success = true;
            foreach (string package in Directory.GetFiles(folder, "*.zip"))
            {
                try
                {
                    IResourceHandler handler;
                    using (ZipArchive archive = ZipFile.OpenRead(package))
                    {
                        handler = archive.Entries.Select(entry => Path.GetExtension(entry.Name))
                            .Where(_resourceHandlers.ContainsKey).Select(extension => _resourceHandlers[extension]).FirstOrDefault();
                    }
                    if (handler == null)
                    {
                        throw new InvalidDataException("The package holds no known resource file.");
                    }

                    handler.ApplyNewResource(package);
                    File.Delete(package);
                    report(string.Format("Installed {0}.", Path.GetFileName(package)));
                }
                catch (Exception ex)
                {
                    success = false;
                    report(string.Format("{0} was not installed: {1}", Path.GetFileName(package), ex.Message));
                }
            }
            return success;
        }

        #endregion Methods
    }
}
