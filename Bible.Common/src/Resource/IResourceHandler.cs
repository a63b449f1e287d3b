#region

using System.Collections.ObjectModel;

#endregion

namespace Bible.Common.Resource
{
    /// <summary>
    /// Lists, removes and installs the resource files of one kind (used by the resource updates).
    /// </summary>
    public interface IResourceHandler
    {
        Collection<IStudyResource> FindAvailableResources();

        /// <summary>
        /// Removes a resource given by its file path or its file name.
        /// </summary>
        void RemoveResource(string fileName);

        /// <summary>
        /// Installs a downloaded file (a zip archive is unpacked) into the resource folder.
        /// </summary>
        void ApplyNewResource(string fromPath);
    }
}
