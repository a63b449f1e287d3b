/*
 * Provides a window for choosing a book and editing its chapter text items. User edits are
 * recorded as pending objects in _changedObjects until they are saved or discarded. Every edit
 * handler goes through AddChangedObject. SaveCurrentChanges writes each pending BookChapter or
 * BookInfo and then clears the pending lists. AskToSaveChanges prompts only when something is
 * pending, and it runs when the window closes and when the selected book changes. The
 * _initialising flag stops programmatic population of the controls from being recorded as edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using Bible.Common;
using Source.BookData;
using Bible.Common.Actions;
using Component.BooksTools.Properties;

namespace Component.BooksTools.DockPanel
{
	/// <summary>
	/// Interaction logic for BooksEditor.xaml
	/// </summary>
	public partial class BooksEditor : Window
	{
		#region Private Variables
		/// <summary>
		/// While true, AddChangedObject returns at once, so setting combo sources from code does
		/// not count as a user edit.
		/// </summary>
		private Boolean _initialising;
		/// <summary>
		/// Objects edited since the last save or discard. Only BookChapter and BookInfo entries are
		/// saved, and entries of any other type are skipped.
		/// </summary>
		Collection<Object> _changedObjects;
		/// <summary>
		/// Counts toward deciding whether to prompt, and is cleared together with _changedObjects.
		/// </summary>
		Collection<Object> _removedObjects;
		#endregion

		// constructor
		public BooksEditor()
		{
			InitializeComponent();
			Title = Properties.Resources.TitleBooksEditor;
			Closing += BooksEditor_Closing;
			var cultures = System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.NeutralCultures);
			// Neutral cultures sorted by their native name.
			cmbLanguages.ItemsSource = cultures.OrderBy(l => l.NativeName);
			this.Loaded += BooksEditor_Loaded;
			_changedObjects = new Collection<object>();
			_removedObjects = new Collection<object>();
		}		

		#region Private Methods

		private void BooksEditor_Loaded(object sender, RoutedEventArgs e)
		{
			_initialising = true;
			// If this returns null, the book combo gets no items source.
			Collection<BookInfo> availableBooks = BookInfo.FindAvailableBooks();
			if (availableBooks != null)
			{
				cmbBooks.ItemsSource = availableBooks.OrderBy(b => b.Language).ThenBy(b => b.Title);
			}
			_initialising = false;
		}

		private void BooksEditor_Closing(object sender, CancelEventArgs e)
		{
			// The close is cancelled only when AskToSaveChanges returns true, which means the user
			// chose Cancel or dismissed the prompt.
			e.Cancel = AskToSaveChanges();
		}

		//Returns true if further action should be cancelled
		private Boolean AskToSaveChanges()
		{
			// When nothing is pending, no prompt is shown and the method returns false.
			if (_changedObjects.Count > 0 || _removedObjects.Count > 0)
			{
				switch (MessageBox.Show(this, Properties.Resources.AskToSaveCurrentChanges, Properties.Resources.SaveChangesText, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes))
				{
					case MessageBoxResult.Yes:
						// Choosing Yes with no book selected saves nothing and leaves both lists
						// filled, so the prompt appears again next time.
						if(cmbBooks.SelectedItem != null)
						{
							SaveCurrentChanges();
						}
						break;
					// Choosing No only drops the pending records. The edited objects in memory are
					// not reverted here.
					case MessageBoxResult.No:
						_changedObjects.Clear();
						_removedObjects.Clear();
						break;
					// Cancel, or closing the box, returns true so the caller can stop its action.
					case MessageBoxResult.Cancel:
					default:
						//If none of the above return true...so that the calling process can be handled
						return true;
				}
			}
			//return false if all of the above are satisfied
			return false;
		}

		private void cmbBooks_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			_initialising = true;
			ButtonAddChapterSection.IsEnabled = false;
			_initialising = false;
			// The result is ignored here, so choosing Cancel does not bring back the previously
			// selected book.
			AskToSaveChanges();
		}

		private void cmbChapters_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Adding a section needs a BookChapter to be selected.
			if (cmbChapters.SelectedItem is BookChapter)
			{
				ButtonAddChapterSection.IsEnabled = true;
			}
			else
			{
				ButtonAddChapterSection.IsEnabled = false;
			}
		}

		private void SaveCurrentChanges()
		{
				foreach (Object o in _changedObjects)
				{
					BookChapter changedChapter = o as BookChapter;
					if (changedChapter != null)
					{
						changedChapter.SaveChapterInformation();
					}
					BookInfo changedBookInfo = o as BookInfo;
					if (changedBookInfo != null)
					{
						changedBookInfo.UpdateBookInfo();
					}
				}
				// Both lists are cleared after the loop, even if no entry was a chapter or book.
				_changedObjects.Clear();
				_removedObjects.Clear();
		}

		private void BtnDeleteChapterText_Click(object sender, RoutedEventArgs e)
		{
			Button btn = sender as Button;
			if (btn != null && btn.Tag != null)
			{
				ChapterTextCollection chapterTexts = LbChapterTexts.ItemsSource as ChapterTextCollection;
				if(chapterTexts != null)
				{
					ChapterText selectedText = btn.Tag as ChapterText;
					chapterTexts.Remove(selectedText);
					// The parent chapter is recorded rather than the text item, because saving
					// happens per chapter.
					AddChangedObject(selectedText.ParentChapter);
				}
			}
		}
		
		private void BtnChapterTextMoveUp_Click(object sender, RoutedEventArgs e)
		{
			Button btn = sender as Button;
			if (btn != null && btn.Tag != null)
			{
				ChapterTextCollection chapterTexts = LbChapterTexts.ItemsSource as ChapterTextCollection;
				if(chapterTexts != null)
				{
					ChapterText selectedText = btn.Tag as ChapterText;
					Int32 locationIndex = chapterTexts.IndexOf(selectedText);
					// An item already at index 0, or one not found (-1), is left in place.
					// Example: the item at index 2 of 4 is removed and reinserted at index 1.
					if (locationIndex > 0 && chapterTexts.Count > 1)
					{
						chapterTexts.Remove(selectedText);
						chapterTexts.Insert(locationIndex - 1, selectedText);
						AddChangedObject(selectedText.ParentChapter);
					}
				}
			}
		}
		
		private void BtnChapterTextMoveDown_Click(object sender, RoutedEventArgs e)
		{
			Button btn = sender as Button;
			if (btn != null && btn.Tag != null)
			{
				ChapterTextCollection chapterTexts = LbChapterTexts.ItemsSource as ChapterTextCollection;
				if(chapterTexts != null)
				{
					ChapterText selectedText = btn.Tag as ChapterText;
					Int32 locationIndex = chapterTexts.IndexOf(selectedText);
					// Example: with 4 items, index 3 is last and is left in place, while index 1
					// is removed and reinserted at index 2.
					if (locationIndex < chapterTexts.Count -1 && chapterTexts.Count > 1)
					{
						chapterTexts.Remove(selectedText);
						chapterTexts.Insert(locationIndex + 1, selectedText);
						AddChangedObject(selectedText.ParentChapter);
					}
				}
			}
		}

		private void AddChangedObject(Object changedObject)
		{
			if (_initialising)
				return;
			
			BookChapter changedChapter = changedObject as BookChapter;
			if (changedChapter != null)
			{
				// When a chapter is recorded, its own ChapterText entries are taken out of
				// _changedObjects, so the chapter entry covers them.
				foreach (ChapterText chapterText in changedChapter.TextItems)
				{
					//remove any changes if existing
					while(_changedObjects.Contains(chapterText))
					{
						_changedObjects.Remove(chapterText);
					}
					while(_removedObjects.Contains(chapterText))
					{
						_removedObjects.Add(chapterText);
					}
				}
			}
			//register the item once
			if (!_changedObjects.Contains(changedObject))
			{
				_changedObjects.Add(changedObject);
			}
		}
		#endregion

		#region Event Handlers
		// this handler saves the changes and closes the window.
		private void _btnOK_Click(object sender, RoutedEventArgs e)
		{
			// Saves without prompting. When Close then raises Closing, both lists are empty, so no
			// prompt appears.
			SaveCurrentChanges();
			Close();
		}

		// this handler closes the window.
		private void btnClose_Click(object sender, RoutedEventArgs e)
		{
			// Closing runs BooksEditor_Closing, which prompts if edits are still pending.
			this.Close();
		}

		private void cmbLanguages_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// A language change marks the selected book as changed.
			AddChangedObject(this.cmbBooks.SelectedItem);
		}

		private void ChapterInfo_TextChanged(object sender, TextChangedEventArgs e)
		{
			AddChangedObject(this.cmbChapters.SelectedItem);
		}

		private void TextType_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			AddChangedObject(cmbChapters.SelectedItem);
		}

		private void ButtonAddChapterSection_Click(object sender, RoutedEventArgs e)
		{
			ChapterTextCollection chapterTexts = LbChapterTexts.ItemsSource as ChapterTextCollection;
			if(chapterTexts != null)
			{
				// A new section starts as ParagraphText; its chapter is recorded as changed.
				chapterTexts.Add(new ChapterText() {Type = BookTextType.ParagraphText});
				AddChangedObject(cmbChapters.SelectedItem);
			}
		}

		private void BookInfo_KeyUp(object sender, KeyEventArgs e)
		{
			// Every key release in the book info fields marks the book, including keys that change
			// no text.
			AddChangedObject(this.cmbBooks.SelectedItem);
		}
		#endregion
	}
}
