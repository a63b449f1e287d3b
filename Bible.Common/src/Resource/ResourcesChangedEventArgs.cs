namespace Bible.Common.Resource
{
    /// <summary>
    /// What happened to the installed resources.
    /// </summary>
    public enum ResourceChangeType
    {
        Added,
        Updated,
        Deleted,
        New,
        Modified,
    }

    public class ResourcesChangedEventArgs
    {
        public ResourcesChangedEventArgs(ResourceChangeType changeType, IStudyResource affectedResource)
        {
            ChangeType = changeType;
            AffectedResource = affectedResource;
        }

        public ResourceChangeType ChangeType { get; private set; }

        /// <summary>
        /// The resource concerned; null when several may be (e.g. an installed archive).
        /// </summary>
        public IStudyResource AffectedResource { get; private set; }
    }

    public delegate void AvailableResourcesChangedEventHandler(ResourcesChangedEventArgs e);
}
