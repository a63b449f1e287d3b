/*
 * Defines the contract between the dialog and an import processor. ProcessFile takes the chosen
 * books, a title and a language code, and reports through ImportStep while working and through
 * ImportFinished at the end. The argument types can only be set through their constructors. The
 * parameterless constructors leave Message null, numbers at zero and IsError false.
 */
using System.Collections.ObjectModel;
using Source.BookData;

namespace Component.BookCommentary.Creator.DockPanel
{
    public delegate void ImportFinishedEventHandler(object sender, ImportFinishedEventArgs e);

    public delegate void ImportStepEventHandler(object sender, ImportStepEventArgs e);

    public class ImportFinishedEventArgs
    {
        public string Message { get; private set; }
        public bool IsError { get; private set; }

        public ImportFinishedEventArgs() { }

        public ImportFinishedEventArgs(string message, bool isError)
        {
            Message = message;
            IsError = isError;
        }
    }

    public class ImportStepEventArgs
    {
        public string Message { get; private set; }
        /// <summary>
        /// A percentage; the dialog ignores values above 100.
        /// </summary>
        public double ProgressPercentage { get; private set; }
        public bool IsError { get; private set; }

        public ImportStepEventArgs() { }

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

        void ProcessFile(Collection<BookInfo> selectedBooks, string comentaryTitle, string language);
    }
}
