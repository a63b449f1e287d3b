/*
 * Carries one progress report from an import: an optional message, a percentage and an error flag.
 */
namespace Component.BibleTools.Import
{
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
