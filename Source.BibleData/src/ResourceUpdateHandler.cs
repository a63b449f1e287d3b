/*
 * Lets the common resource layer list, remove and install Bible files. Listing wraps BibleInfo's
 * scan for available Bibles, and removal is handed to BibleInfo. Installing places a file in the
 * Bibles folder under the application root and then raises BibleInfo's resource-count change
 * notice, so listeners can refresh.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using Bible.Common;
using Bible.Common.Resource;

namespace Source.BibleData
{
  public class ResourceUpdateHandler : IResourceHandler
  {
    public Collection<IStudyResource> FindAvailableResources()
    {
      // Returns an empty collection rather than null when the scan finds nothing or returns null.
      Collection<IStudyResource> result = new Collection<IStudyResource>();
      //try to load Bibles
      Collection<BibleInfo> bibles = BibleInfo.FindAvailableBibles();
      //run through all Bibles
      if (bibles != null) {
        foreach (BibleInfo bible in bibles) {
          result.Add(bible);
        }
      }
      return result;
    }

    public void RemoveResource(string fileName)
    {
      BibleInfo.DeleteSourceFile(fileName);
    }

    public void ApplyNewResource(string fromPath)
    {
      // Zip archives, matched by a case-insensitive name ending, are unpacked into the Bibles
      // folder. Any other file is copied there under its own name, overwriting an existing file
      // with that name.
      if (fromPath.EndsWith("zip", StringComparison.OrdinalIgnoreCase)) {
        ZipCompression.ExtractZipFile(fromPath, null, Path.Combine(CommonFunctions.GetApplicationRootFolder(), BibleInfo.BIBLESFOLDER));
      } else {
        string fileName = Path.GetFileName(fromPath);
        string toPath = Path.Combine(CommonFunctions.GetApplicationRootFolder(), BibleInfo.BIBLESFOLDER, fileName);
        File.Copy(fromPath, toPath, true);
      }
      //inform that new Bible is available
      BibleInfo.NotifyNumberOfAvailableResourcesChanged(ResourceChangeType.Added, null);
    }
  }
}
