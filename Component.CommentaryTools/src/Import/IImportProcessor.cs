namespace Component.CommentaryTools.Import
{
    public delegate void ImportFinishedEventHandler(object sender, ImportFinishedEventArgs e);

    public delegate void ImportStepEventHandler(object sender, ImportStepEventArgs e);

    /// <summary>
    /// A successful import sends a null Message with IsError false; a failed one "Import failed, "
    /// and the exception text.
    /// </summary>
    public class ImportFinishedEventArgs
    {
        public string Message { get; private set; }
        public bool IsError { get; private set; }

        public ImportFinishedEventArgs(string message, bool isError)
        {
            Message = message;
            IsError = isError;
        }
    }

    /// <summary>
    /// Progress on a 0 to 100 scale; Message may be null.
    /// </summary>
    public class ImportStepEventArgs
    {
        public string Message { get; private set; }
        public double ProgressPercentage { get; private set; }
        public bool IsError { get; private set; }

        public ImportStepEventArgs(string message, double progressPercentage, bool isError)
        {
            Message = message;
            ProgressPercentage = progressPercentage;
            IsError = isError;
        }
    }

    public interface IImportProcessor
    {
        event ImportFinishedEventHandler ImportFinished;
        event ImportStepEventHandler ImportStep;

        /// <summary>
        /// Imports one legacy commentary file; progress and result come only through the two
        /// events.
        /// </summary>
        void ProcessFile(string filePath, bool grouppedNumbering);
    }
}
