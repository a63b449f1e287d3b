#region

using System;

#endregion

namespace Bible.Data.Common
{
    /// <summary>
    /// A resource file (Bible, book, commentary, dictionary, bookmarks, notes) could not be read,
    /// created or searched; the inner exception tells why.
    /// </summary>
    public class SourceReadingException : Exception
    {
        public SourceReadingException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
