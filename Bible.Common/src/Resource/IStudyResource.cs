#region

using System;

#endregion

namespace Bible.Common.Resource
{
    /// <summary>
    /// An installed resource file: a Bible, a book, a commentary or a dictionary.
    /// </summary>
    public interface IStudyResource
    {
        string Title { get; }

        string Code { get; }

        Version Version { get; }

        string Language { get; }

        /// <summary>
        /// Kind of resource, e.g. "Bible", "Commentary", "Dictionary".
        /// </summary>
        string Type { get; }

        string SourcePath { get; }
    }
}
