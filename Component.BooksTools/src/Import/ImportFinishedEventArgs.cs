/*
 * Reports how an import ended: a formatted message, and IsError, which is true when the processor
 * caught an exception.
 */
namespace Component.BooksTools.Import
{
    public class ImportFinishedEventArgs
    {
        public string Message { get; private set; }
        public bool IsError { get; private set; }
        /// <summary>
        /// Leaves Message null and IsError false.
        /// </summary>
        public ImportFinishedEventArgs()
        {
        }
        public ImportFinishedEventArgs(string message, bool isError)
        {
            Message = message;
            IsError = isError;
        }
    }
}
