using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Bible.Common.Resource;
using Bible.Common.XML;

namespace Component.ResourceUpdates.Data
{
  /// <summary>
  /// Reads the update catalogue (Update.xml) from the update location and downloads the packages
  /// it names.
  /// </summary>
  public static class ResourceUpdatesManager
  {
    #region Members
    private static readonly HttpClient _client = new HttpClient();
    #endregion Members

    #region Methods

    /// <summary>
    /// Downloads the catalogue into the folder and gives the resources it names that are not
    /// installed, or newer than the installed resource of the same code and kind.
    /// </summary>
    /// <param name="location">Address of the update location.</param>
    /// <param name="folder">Folder the catalogue is saved into.</param>
    /// <param name="installedResources">The installed resources.</param>
    public static async Task<Collection<ResourceUpdate>> FindUpdatesAsync(string location, string folder, IEnumerable<IStudyResource> installedResources)
    {
      await DownloadAsync(location, ModuleProxy.UPDATE_FILE, folder, null);

      Collection<ResourceUpdate> updates = new Collection<ResourceUpdate>();
      foreach (ResourceUpdate update in Serialization.XmlDeserialize<Collection<ResourceUpdate>>(Path.Combine(folder, ModuleProxy.UPDATE_FILE)))
      {
        IStudyResource installed = installedResources.FirstOrDefault(r => r.Code == update.Code && r.Type == update.Type);
        if (installed == null || installed.Version < new Version(update.Version))
        {
          update.CurrentVersion = installed == null ? null : installed.Version.ToString();
          updates.Add(update);
        }
      }
      return updates;
    }

    /// <summary>
    /// Downloads a file of the update location into the folder, replacing a file of that name.
    /// </summary>
    /// <param name="location">Address of the update location.</param>
    /// <param name="fileName">Name of the file at the location.</param>
    /// <param name="folder">Folder the file is saved into; made when missing.</param>
    /// <param name="progress">Told the percentage downloaded; may be null.</param>
    public static async Task DownloadAsync(string location, string fileName, string folder, IProgress<int> progress)
    {
      Directory.CreateDirectory(folder);
      using (HttpResponseMessage response = await _client.GetAsync(location.TrimEnd('/') + "/" + fileName, HttpCompletionOption.ResponseHeadersRead))
      {
        response.EnsureSuccessStatusCode();
        long? length = response.Content.Headers.ContentLength;
        using (Stream source = await response.Content.ReadAsStreamAsync())
        using (FileStream target = File.Create(Path.Combine(folder, Path.GetFileName(fileName))))
        {
          byte[] buffer = new byte[81920];
          long done = 0;
          int read;
          while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
          {
            await target.WriteAsync(buffer, 0, read);
            done += read;
            if (progress != null && length > 0)
            {
              progress.Report((int)(done * 100 / length.Value));
            }
          }
        }
      }
    }
    #endregion Methods
  }
}
