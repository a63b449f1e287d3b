namespace Bible.Common.Actions
{
    /// <summary>
    /// Kind of an information message; the host picks how to show a message by it.
    /// </summary>
    public enum MessageType
    {
        Information,
        Info,
        Status,
        Current1,
        DGStatus,
        Positive,
        Warning,
        Error,
        Failure,
        Debug,
        TImeMeasuring,
    }
}
