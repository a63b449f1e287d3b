namespace Component.BooksTools.Import
{
    /// <summary>
    /// Carries progress on a 0–100 scale. Message is the title of the chapter just saved.
    /// </summary>
    public class ImportStepEventArgs
    {
        public string Message { get; private set; }
        public double ProgressPercentage { get; private set; }
        public bool IsError { get; private set; }
        public ImportStepEventArgs()
        {
        }
        public ImportStepEventArgs(string message, double progressPercentage, bool isError)
        {
            Message = message;
            ProgressPercentage = progressPercentage;
            IsError = isError;
        }
    }
}
