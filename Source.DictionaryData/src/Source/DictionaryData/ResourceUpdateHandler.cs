using System;
using System.Collections.ObjectModel;
using System.IO;
using Bible.Common;
using Bible.Common.Resource;

namespace Source.DictionaryData
{
  /// <summary>
  /// This class provides methods to find , add and remove dictionary resources
  /// </summary>
  public class ResourceUpdateHandler : IResourceHandler
  {
    /// <summary>
    /// Finds all the availble resourcess.
    /// </summary>
    /// <returns>Resources found</returns>
    public Collection<IStudyResource> FindAvailableResources()
    {
      Collection<IStudyResource> result = new Collection<IStudyResource>();

      Collection<DictionaryInfo> dictionaries = DictionaryInfo.FindAvailableDictionaries();

      if (dictionaries != null)
      {
        foreach (var item in dictionaries)
        {
          result.Add(item);
        }
      }

      return result;
    }


    /// <summary>
    /// Removes the resource.
    /// </summary>
    /// <param name="fileName">Name of the dictionary file.</param>
    public void RemoveResource(string fileName)
    {
      DictionaryInfo.DeleteSourceFile(fileName);
    }

    /// <summary>
    /// Adds the resource.
    /// </summary>
    /// <param name="fromPath">The path to the source.</param>
    public void ApplyNewResource(string fromPath)
    {
      // Any path ending in "zip", case-insensitively, is extracted into the dictionary folder; all
      // other files are copied there under their own name.
      if (fromPath.EndsWith("zip",StringComparison.OrdinalIgnoreCase))
      {
        ZipCompression.ExtractZipFile(fromPath, null,
          Path.Combine(CommonFunctions.GetApplicationRootFolder(), DictionaryInfo.GLOBALDICTIONARYSFOLDER));
      }
      else
      {
        string fileName = Path.GetFileName(fromPath);
        string newPath = Path.Combine(CommonFunctions.GetApplicationRootFolder(), DictionaryInfo.GLOBALDICTIONARYSFOLDER, fileName);
        // An existing file of the same name is overwritten.
        File.Copy(fromPath, newPath, true);
      }

      // Clears the dictionary cache so the new files are found on the next lookup; no single
      // resource is named because an archive may hold several.
      DictionaryInfo.NotifyNumberOfAvailableResourcesChanged(ResourceChangeType.Added, null);
    }
  }
}
