namespace Component.BibleTools.Import
{
    public delegate void ImportFinishedEventHandler(object sender, ImportFinishedEventArgs e);

    public delegate void ImportStepEventHandler(object sender, ImportStepEventArgs e);

    /// <summary>
    /// A Bible importer. Both events are raised without a null check, so a caller subscribes to
    /// both before ProcessFile.
    /// </summary>
    public interface IImportProcessor
    {
        event ImportFinishedEventHandler ImportFinished;
        event ImportStepEventHandler ImportStep;

        /// <summary>
        /// Imports the Bible of the file into the program's Bibles folder. Progress comes through
        /// ImportStep and the result, failure included, through ImportFinished.
        /// </summary>
        void ProcessFile(string filePath);
    }
}
