/*
 * Defines the contract for a book import processor. ProcessFile takes a path, title and author,
 * and reports progress through ImportStep and the end of the import through ImportFinished.
 */
using System;

namespace Component.BooksTools.Import
{
	public delegate void ImportFinishedEventHandler(Object sender, ImportFinishedEventArgs e);

	public delegate void ImportStepEventHandler(Object sender, ImportStepEventArgs e);

	public interface IImportProcessor
	{
		event ImportFinishedEventHandler ImportFinished;
		event ImportStepEventHandler ImportStep;

		void ProcessFile(String filePath, String bookTitle, String author);
	}
}
