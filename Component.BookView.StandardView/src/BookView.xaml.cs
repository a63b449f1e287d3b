using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Component.BookView.StandardView.Properties;
using Component.BookView.Objects;
using Component.BookView.ViewPlugin;
using Source.BookData;
using Bible.Common;
using Bible.Controls.RTFtools;
using System.Text.RegularExpressions;
using Bible.Common.Actions;
using Bible.Controls;
using Bible.Module.Common;
using Bible.Module.Common.Plugin.Commands;
using Bible.Module.Common.Plugin;
using Bible.Module.Common.Plugin.CommonCommands;

namespace Component.BookView.StandardView
{
	/// <summary>
	/// Interaction logic for BookView.xaml
	/// </summary>
	public partial class BookView : BookViewBase, IPluginInfo, ISupportedCommonCommands
	{
		/// <summary>
		/// Page width in WPF device-independent units, set on the document only when `LineWrap` is
		/// off.
		/// </summary>
		private const int LINENOWRAPWIDTH = 2000;
		private const string STANDARD_VIEW_BUTTON_NAME = "btnStandardView";
		private CommandToolItem _viewPanelShowHide = null;
		/// <summary>
		/// Both events start signalled and work as gates. A deferred formatting pass waits at most
		/// 10 seconds on its gate, closes it while it works, and reopens it in its finally block.
		/// </summary>
		private ManualResetEvent _textFormattingSync = new ManualResetEvent(true);
		private ManualResetEvent _textQuoteFormattingSync = new ManualResetEvent(true);
		/// <summary>
		/// Holds the most recently rendered request. `OnRefreshView`, the context menu and the save
		/// and print callbacks read this field.
		/// </summary>
		private ViewDisplayArguments _viewDisplayArguments = null;
		/// <summary>
		/// Requests waiting to be rendered. `ShowBookText` fills it, and the dispatcher action in
		/// `ProcessTask` empties it.
		/// </summary>
		private SyncQueue<ViewDisplayArguments> _requestQueue = new SyncQueue<ViewDisplayArguments>();
		/// <summary>
		/// Matches an opening quote mark, one character, then non-quote text that may contain
		/// backslash escapes, a closing quote, and one more character. In `he said “go” now` the
		/// match is `“go” `, including the space after the closing mark.
		/// </summary>
		private static Regex _quoteMatchingRegEx = new Regex("[\"“„].[^\"“”„\\\\]*(?:\\\\.[^\"“”„\\\\]*)*[\"“”].", RegexOptions.Multiline | RegexOptions.Compiled);
		private Thread _newThread = null;
		private Collection<SupportedCommand> _commonCommands;
		/// <summary>
		/// Set to the same request as `_viewDisplayArguments` at the start of each render; the
		/// render and its finally block read this field.
		/// </summary>
		private ViewDisplayArguments _viewDisplayArgs;

		public string ModuleName
		{
			get
			{
				return Properties.Resources.ComponentViewName;
			}
		}

		public string ModuleVersion
		{
			get
			{
				return GetType().Assembly.GetName().Version.ToString();
			}
		}

		public string Author
		{
			get
			{
				return Properties.Resources.ModuleAuthor;
			}
		}

		public string Description
		{
			get
			{
				return Properties.Resources.ModuleDescription;
			}
		}

		public BitmapImage ModuleImage
		{
			get
			{
				return CommonFunctions.GetImage(Properties.Resources.BookView16);
			}
		}

		public BitmapImage ModuleImageBig
		{
			get
			{
				return CommonFunctions.GetImage(Properties.Resources.BookView32);
			}
		}

		/// <summary>
		/// Fixed value reported to the host through `IPluginInfo`.
		/// </summary>
		public int LoadSequence
		{
			get
			{
				return 110;
			}
		}

		/// <summary>
		/// Built on first access and cached, so every later call returns the same item. Its small
		/// and large images come from the 16 and 32 resources.
		/// </summary>
		public override CommandToolItem ActivatingButton
		{
			get
			{
				if (_viewPanelShowHide == null)
				{
					_viewPanelShowHide = new CommandToolItem();
					_viewPanelShowHide.DynamicButtonDescription = new ToolButtonDefinition();
					_viewPanelShowHide.DynamicButtonDescription.Width = 50;
					_viewPanelShowHide.DynamicButtonDescription.ImagePosition = ButtonImagePosition.Right;
					_viewPanelShowHide.DynamicButtonDescription.PartVisibility = ButtonPartVisibility.ImageOnly;
					_viewPanelShowHide.DynamicButtonDescription.IsToggleable = true;
					_viewPanelShowHide.DynamicButtonDescription.Header = Properties.Resources.ButtonViewName;
					_viewPanelShowHide.ToolTipText = Properties.Resources.ButtonViewTooltip;
					_viewPanelShowHide.DynamicButtonDescription.UniqueName = STANDARD_VIEW_BUTTON_NAME;
					_viewPanelShowHide.DynamicButtonDescription.Image = new Image();
					_viewPanelShowHide.DynamicButtonDescription.Image.BeginInit();
					_viewPanelShowHide.DynamicButtonDescription.Image.Source = CommonFunctions.GetImage(Properties.Resources.BookView16);
					_viewPanelShowHide.DynamicButtonDescription.Image.EndInit();
					_viewPanelShowHide.DynamicButtonDescription.LargeImage = new Image();
					_viewPanelShowHide.DynamicButtonDescription.LargeImage.BeginInit();
					_viewPanelShowHide.DynamicButtonDescription.LargeImage.Source = CommonFunctions.GetImage(Properties.Resources.BookView32);
					_viewPanelShowHide.DynamicButtonDescription.LargeImage.EndInit();
				}
				return _viewPanelShowHide;
			}
		}

		public BookView()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Re-renders the last shown request. Before any request has been shown the field is null,
		/// and `ShowBookText` ignores it.
		/// </summary>
		public override void OnRefreshView()
		{
			ShowBookText(_viewDisplayArguments);
		}

		/// <summary>
		/// Resets the scroll to the top, then looks at the direct `Run` children of each top-level
		/// `Paragraph` for a run tagged with a `ChapterText` whose `ResourceLocation` equals the
		/// target under `==`. The first match is centred in the viewport. If nothing matches, the
		/// view stays at the top.
		/// </summary>
		private void ScrollToLocation(Source.BookData.BookLocation locationInBook)
		{
			_rtfBookView.ScrollToVerticalOffset(0); //reset scroll to 0

			foreach (Block block in _rtfBookView.Document.Blocks)
			{
				Paragraph currentParagraph = block as Paragraph;
				if (currentParagraph != null)
				{
					foreach (Inline inline in currentParagraph.Inlines)
					{
						Run currentRun = inline as Run;
						if (currentRun != null)
						{
							if (currentRun.Tag != null && currentRun.Tag is Source.BookData.ChapterText)
							{
								Source.BookData.ChapterText textItem = currentRun.Tag as Source.BookData.ChapterText;
								if (locationInBook == textItem.ResourceLocation)
								{
									var rect = currentRun.ElementStart.GetCharacterRect(LogicalDirection.Forward);
									// The character rect is relative to the viewport, so the
									// current offset is added. For example, Top 1200 at offset 0
									// with ActualHeight 400 scrolls to 1200 - 200 = 1000.
									var relativeVerticalOffset = rect.Top + _rtfBookView.VerticalOffset;

									_rtfBookView.ScrollToVerticalOffset(relativeVerticalOffset - _rtfBookView.ActualHeight / 2);
									return;
								}
							}
						}
					}
				}
			}
		}

		public override void ShowBookText(ViewDisplayArguments viewDisplayArgs)
		{
			// A null request is dropped before it reaches the queue, so the worker never dequeues
			// null.
			if (viewDisplayArgs == null)
				return;

			// The request is queued before the thread check. A worker whose loop has not ended will
			// therefore pick it up, and a new worker starts once the loop has ended.
			_requestQueue.Enqueue(viewDisplayArgs);
			if (_newThread == null || !_newThread.IsAlive)
			{
				_newThread = new Thread(new ThreadStart(ProcessTask));
				_newThread.Start();
			}
		}

		/// <summary>
		/// Runs on the worker thread, but all work happens inside a blocking `Dispatcher.Invoke` on
		/// the UI thread. The worker therefore waits until every queued request, including ones
		/// added during the drain, has been rendered.
		/// </summary>
		public void ProcessTask()
		{
			Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
			{
				while (_requestQueue.Count > 0)
				{
					var viewDisplayArgsTemp = _requestQueue.Dequeue();

					try
					{
						_viewDisplayArguments = viewDisplayArgsTemp;
						_viewDisplayArgs = viewDisplayArgsTemp;

						// Paired with `EndInit` in the finally block, so a failed build still ends
						// initialisation.
						_rtfBookView.BeginInit();

						_rtfBookView.Margin = new System.Windows.Thickness(2);
						_rtfBookView.ScrollToVerticalOffset(0);

						// A fresh document for each request, so no runs or formatting from the
						// previous chapter carry over.
						_rtfBookView.Document = new Bible.Controls.RTFtools.EnabledFlowDocument();
						_rtfBookView.Document.Blocks.Clear();
						// With wrapping off, the fixed page width keeps lines long.
						if (!LineWrap) _rtfBookView.Document.PageWidth = LINENOWRAPWIDTH;

						// The book header is added only for a valid location, and it is tagged as
						// ChapterHeader so quote formatting skips it.
						if (_viewDisplayArgs.TheBookLocation != null && _viewDisplayArgs.TheBookLocation.IsValid())
						{
							Paragraph headerParagraph = new Paragraph();
							headerParagraph.Name = "headerParagraph";
							headerParagraph.Margin = new System.Windows.Thickness(0, 2, 0, 10);

							Source.BookData.ChapterText chapterTextData = new Source.BookData.ChapterText();
							chapterTextData.Text = String.Format("{0} - {1}", _viewDisplayArgs.TheBookLocation.GetBookInfo().Authors, _viewDisplayArgs.TheBookLocation.GetBookInfo().Title);
							chapterTextData.Type = BookTextType.ChapterHeader;
							Run headerRun = PrepareRun(chapterTextData.Text, DisplayConfiguration.ChapterHeaderFont);
							headerRun.Tag = chapterTextData;
							headerParagraph.Inlines.Add(headerRun);

							_rtfBookView.Document.Blocks.Add(headerParagraph);
						}

						// The title paragraph is added without a location check. With a null
						// `TheBookLocation` this line throws, the catch reports it, and the loop
						// goes on to the next request.
						Paragraph titleParagraph = new Paragraph();
						titleParagraph.Name = "titleParagraph";
						titleParagraph.Margin = new System.Windows.Thickness(0, 2, 0, 15);
						ChapterText chapterText = new ChapterText();
						chapterText.Text = _viewDisplayArgs.TheBookLocation.GetBookChapter().Title;
						chapterText.Type = BookTextType.ChapterTitle;
						Run run = PrepareRun(chapterText.Text, DisplayConfiguration.ChapterTitleFont);
						run.Tag = chapterText;
						titleParagraph.Inlines.Add(run);
						_rtfBookView.Document.Blocks.Add(titleParagraph);

						int paragraphNumber = 0;
						// Every text item gets its own paragraph, even if its text is empty.
						// Title-type items get extra padding.
						foreach (Source.BookData.ChapterText textItem in _viewDisplayArgs.TheBookLocation.GetBookChapter().TextItems)
						{
							Paragraph paragraphText = new Paragraph();
							paragraphText.Name = "textParagraph";
							paragraphText.Margin = new System.Windows.Thickness(0, 2, 0, 2);
							paragraphText.Padding = new System.Windows.Thickness(0, 3, 0, 3);

							Run textRun = null;

							// Every case sets `textRun`. Unknown types fall through to `default`
							// and are treated as paragraph text.
							switch (textItem.Type)
							{
								case BookTextType.ChapterFooter:
									textRun = PrepareRun(textItem.Text, DisplayConfiguration.ChapterFooterFont);
									break;
								case BookTextType.ChapterHeader:
									textRun = PrepareRun(textItem.Text, DisplayConfiguration.ChapterHeaderFont);
									break;
								case BookTextType.ChapterTitle:
									textRun = PrepareRun(textItem.Text, DisplayConfiguration.ChapterTitleFont);
									paragraphText.Padding = new System.Windows.Thickness(0, 10, 0, 10);
									break;
								case BookTextType.InfoText:
									textRun = PrepareRun(textItem.Text, DisplayConfiguration.ChapterInfoTextFont);
									break;
								case Source.BookData.BookTextType.ParagraphTitleLevel1:
									textRun = PrepareRun(textItem.Text, DisplayConfiguration.ParagraphTitleLevel1Font);
									paragraphText.Padding = new System.Windows.Thickness(0, 10, 0, 5);
									break;
								case Source.BookData.BookTextType.ParagraphTitleLevel2:
									textRun = PrepareRun(textItem.Text, DisplayConfiguration.ParagraphTitleLevel2Font);
									paragraphText.Padding = new System.Windows.Thickness(0, 7, 0, 5);
									break;
								case Source.BookData.BookTextType.ParagraphText:
								default:
									// Only the item whose location equals the requested location
									// gets the selected-text font. Paragraph text has a space
									// appended so adjacent items don't run together.
									if(_viewDisplayArgs.TheBookLocation == textItem.ResourceLocation )
									{
										textRun = PrepareRun(textItem.Text + " ", DisplayConfiguration.SelectedTextFont);
									}else{
										textRun = PrepareRun(textItem.Text + " ", DisplayConfiguration.StandardTextFont);
									}
									paragraphNumber++;
									break;

							}

							if (textRun != null)
							{
								// The tag carries the item's type and location. Quote formatting,
								// scrolling and the context menu all read it back.
								textRun.Tag = textItem;
								paragraphText.Inlines.Add(textRun);
							}
							_rtfBookView.Document.Blocks.Add(paragraphText);
						}

						// The work is only posted here, at Normal priority, so it runs after the
						// whole drain. It then formats whatever document the control holds, footer
						// included; the footer's `ChapterFooter` tag keeps it unformatted.
						ApplyQuoteTextFormatting();

						if (_viewDisplayArgs.TheBookLocation.IsValid())
						{
							Paragraph footerParagraph = new Paragraph();
							footerParagraph.Margin = new System.Windows.Thickness(0, 10, 0, 10);

							Source.BookData.ChapterText chapterTextData = new Source.BookData.ChapterText();
							chapterTextData.Text = _viewDisplayArgs.TheBookLocation.GetBookInfo().Copyright;
							chapterTextData.Type = Source.BookData.BookTextType.ChapterFooter;
							Run footerRun = PrepareRun(chapterTextData.Text, DisplayConfiguration.ChapterFooterFont);
							footerRun.Tag = chapterTextData;
							footerParagraph.Inlines.Add(footerRun);

							_rtfBookView.Document.Blocks.Add(footerParagraph);
						}

						// Posted at Background priority, which is lower than Normal. Pending quote
						// formatting therefore runs before the highlighting.
						ApplyTextSelection(_viewDisplayArgs.RegExTextSelection, _viewDisplayArgs.RegExSelectionCaseSensitive);
						_rtfBookView.ApplyBibleReferenceLinks();
					}
					catch (Exception ex)
					{
						// A failed build is reported and the loop continues with the next queued
						// request, leaving whatever part of the document was built.
						MessengerInfoMessage.SendExceptionMessage(this, ex);
					}
					finally
					{
						// Scrolling is requested only when the location names a paragraph number.
						if (_viewDisplayArgs.TheBookLocation != null && _viewDisplayArgs.TheBookLocation.ParagraphNumber.HasValue)
						{
							// Scrolled once the new document is laid out: before that its
							// characters have no place to scroll to.
							Source.BookData.BookLocation scrollLocation = _viewDisplayArgs.TheBookLocation;
							// The action uses the local copy, so it keeps this request's location
							// even if a later request overwrites `_viewDisplayArgs` before it
							// runs.
							Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() => ScrollToLocation(scrollLocation)));
						}
						// Runs after both success and failure, so `BeginInit` is always closed.
						_rtfBookView.EndInit();

					}

				}
				// The queue is empty: the next request starts a new worker, even while this
				// thread is still ending.
				_newThread = null;
			}));
		}

		/// <summary>
		/// Applies text selection according to regular expression
		/// </summary>
		/// <param name="regExString">regular expresion</param>
		/// <param name="selCaseSensitive">is case sensitive selection?</param>
		private void ApplyTextSelection(string regExString, bool selCaseSensitive)
		{
			// A null or empty pattern means no highlighting, and nothing is posted.
			if (!string.IsNullOrEmpty(regExString))
			{
				Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
				{
					try
					{
						// Waits at most 10 seconds and ignores whether the gate actually opened;
						// the pass goes ahead either way.
						_textFormattingSync.WaitOne(10000);
						_textFormattingSync.Reset();

						RegexOptions opt = RegexOptions.Compiled;
						if (!selCaseSensitive)
						{
							opt = opt | RegexOptions.IgnoreCase;
						}

						// An invalid pattern throws here. The finally block still reopens the
						// gate.
						Regex regEx = new System.Text.RegularExpressions.Regex(regExString, opt);
						RtfFindAndReplaceManager finder = new RtfFindAndReplaceManager(this._rtfBookView.Document);
						// Each `FindNext` call returns the next match, and null ends the loop.
						// Every match gets the configured selection colour as its background.
						TextRange textRange = finder.FindNext(regEx);
						while (textRange != null)
						{
							if (DisplayConfiguration != null)
							{
								if (DisplayConfiguration.SelectionColour != null) textRange.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(DisplayConfiguration.SelectionColour));
							}
							textRange = finder.FindNext(regEx);
						}
					}
					finally
					{
						_textFormattingSync.Set();
					}
				}));
			}

		}

		/// <summary>
		/// Finds quote text and appllies quote formatting
		/// </summary>
		private void ApplyQuoteTextFormatting()
		{
			Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(() =>
			{
				try
				{
					// Same gate rule as the highlighting: wait at most 10 seconds, then close the
					// gate until the finally block.
					_textQuoteFormattingSync.WaitOne(10000);
					_textQuoteFormattingSync.Reset();

					RtfFindAndReplaceManager finder = new RtfFindAndReplaceManager(this._rtfBookView.Document);
					TextRange textRange = null;
					do
					{
						// The loop actually ends through this break; the `while` condition is
						// never what stops it.
						textRange = finder.FindNext(_quoteMatchingRegEx);
						if (textRange == null)
						{
							break;
						}

						// Only the run where the match starts decides the formatting, even if the
						// match crosses into other runs.
						Run runElem = textRange.Start.Parent as Run;
						if(runElem != null)
						{
							ChapterText chapterTextData = runElem.Tag as ChapterText;
							if (chapterTextData != null)
							{
								// Titles get only the quote background; info text gets background
								// and weight; header and footer stay as they are. Any other tagged
								// text gets the full quote font.
								switch (chapterTextData.Type)
								{
									case BookTextType.ChapterTitle:
									case Source.BookData.BookTextType.ParagraphTitleLevel1:
									case Source.BookData.BookTextType.ParagraphTitleLevel2:
										if (DisplayConfiguration.QuoteFont?.BacgroundColour != null) textRange.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(DisplayConfiguration.QuoteFont.BacgroundColour.Value));
										break;
									case BookTextType.InfoText:
										if (DisplayConfiguration.QuoteFont?.BacgroundColour != null) textRange.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(DisplayConfiguration.QuoteFont.BacgroundColour.Value));
										if (DisplayConfiguration.QuoteFont?.FontWeightValue != null) textRange.ApplyPropertyValue(TextElement.FontWeightProperty, DisplayConfiguration.QuoteFont.FontWeightValue);
										break;
									case BookTextType.ChapterHeader:
									case BookTextType.ChapterFooter:
										break;
									default:
										ApplyQuoteFullConfiguration(textRange);
										break;
								}
							}
							else
							{
								//not paragraph selected text
								ApplyQuoteFullConfiguration(textRange);
							}
						}
						else{
							//not paragraph selected text
							ApplyQuoteFullConfiguration(textRange);
						}



					} while (textRange != null);
				}
				finally
				{
					_textQuoteFormattingSync.Set();
				}
			}));
		}

		/// <summary>
		/// Applies full configured font
		/// </summary>
		/// <param name="textRange">TextRange</param>
		private void ApplyQuoteFullConfiguration(TextRange textRange)
		{
			// Applies each quote font property that is defined. With no quote font configured, the
			// range is left unchanged.
			if (DisplayConfiguration.QuoteFont != null)
			{
				if (DisplayConfiguration.QuoteFont.FontName != null) textRange.ApplyPropertyValue(TextElement.FontFamilyProperty, DisplayConfiguration.QuoteFont.FontName);
				if (DisplayConfiguration.QuoteFont.FontWeightValue != null)
				{
					FontWeight weight = DisplayConfiguration.QuoteFont.FontWeightValue.Value;
					// A range with mixed weights returns `UnsetValue`, and then the configured
					// weight is used. Otherwise the heavier weight wins: existing Bold (700)
					// against configured SemiBold (600) stays Bold, while Normal (400) becomes
					// SemiBold.
					object weightValue = textRange.GetPropertyValue(TextElement.FontWeightProperty);
					if (!weightValue.Equals(DependencyProperty.UnsetValue))
					{
						weight = (System.Windows.FontWeight)weightValue;
					}
					textRange.ApplyPropertyValue(TextElement.FontWeightProperty, weight > DisplayConfiguration.QuoteFont.FontWeightValue.Value ? weight : DisplayConfiguration.QuoteFont.FontWeightValue.Value);
				}
				if (DisplayConfiguration.QuoteFont.FontStyle != null) textRange.ApplyPropertyValue(TextElement.FontStyleProperty, DisplayConfiguration.QuoteFont.FontStyle);
				if (DisplayConfiguration.QuoteFont.FontSize != null) textRange.ApplyPropertyValue(TextElement.FontSizeProperty, DisplayConfiguration.QuoteFont.FontSize);
				if (DisplayConfiguration.QuoteFont.BacgroundColour != null) textRange.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(DisplayConfiguration.QuoteFont.BacgroundColour.Value));
				if (DisplayConfiguration.QuoteFont.FontColour != null) textRange.ApplyPropertyValue(TextElement.ForegroundProperty, new SolidColorBrush(DisplayConfiguration.QuoteFont.FontColour.Value));
			}
		}



		/// <summary>
		/// Counts newline characters at positions strictly before `end`. For "a\nb\nc" with end 3:
		/// the newline at 1 counts, the one at 3 does not, so the result is 1.
		/// </summary>
		private int FindNumberOfNewLinesBefore(string text, int end)
		{
			int count = 0;
			int scanPos = text.IndexOf('\n');
			while (scanPos != -1 && scanPos < end)
			{
				scanPos = text.IndexOf('\n', scanPos + 1);
				count++;
			}
			return count;
		}

		/// <summary>
		/// Creates formatted Run element
		/// </summary>
		/// <param name="text">text content</param>
		/// <param name="fontDef">font definition</param>
		/// <returns>Run Element</returns>
		private Run PrepareRun(string text, ExFont fontDef)
		{
			Run run = new Run(text);
			run.Name = "run";

			if (fontDef != null && !string.IsNullOrEmpty(fontDef.FontName)){
				run.FontFamily = new FontFamily(fontDef.FontName);
			}

			if(fontDef!= null && fontDef.BacgroundColour != null)
			{
				run.Background = new SolidColorBrush(fontDef.BacgroundColour.Value);
			}

			if (fontDef != null && fontDef.FontColour != null )
			{
				run.Foreground = new SolidColorBrush(fontDef.FontColour.Value);
			}

			if (fontDef != null && fontDef.FontSize != null)
			{
				run.FontSize = fontDef.FontSize.Value;
			}

			if (fontDef != null && fontDef.FontWeightValue != null )
			{
				run.FontWeight = fontDef.FontWeightValue.Value;
			}

			if (fontDef != null && fontDef.FontStyle != null )
			{
				run.FontStyle = fontDef.FontStyle.Value;
			}

			return run;
		}

		/// <summary>
		/// Opens a Search document from the selected text when it is under 100 characters. An empty
		/// selection also passes this check.
		/// </summary>
		private void _rtfBookView_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if(_rtfBookView.Selection.Text.Length < 100)
			{
				MessengerOpenDocument.Open(this, new OpenDocumentEventArgs(_rtfBookView.Selection.Text, ModuleName, DocumentType.Search, _rtfBookView.Selection.Text, ModuleImage));
			}
		}

		/// <summary>
		/// Keeps the first three menu items and removes entries added when the menu was last
		/// opened. It then asks extensions for commands about the text under the caret or the
		/// current location.
		/// </summary>
		private void _rtfBookView_ContextMenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
		{
			// Removes from the end until three items remain, so the extension groups appended
			// below never pile up across openings.
			while (_rtfBookView.ContextMenu.Items.Count > 3)
			{
				_rtfBookView.ContextMenu.Items.RemoveAt(_rtfBookView.ContextMenu.Items.Count - 1);
			}

			string textLocation = null;
			string language = string.Empty;
			BookInfo moduleInfo = null;
			object document = null;
			string searchText = null;
			DocumentType documentType = DocumentType.Book;

			TextSelection selection = _rtfBookView.Selection;
			if (_rtfBookView.CaretPosition.Parent != null)
			{
				Run currentRun = _rtfBookView.CaretPosition.Parent as Run;
				if (currentRun != null)
				{
					// A caret inside a tagged run whose chapter has a parent book gives that
					// paragraph's place as the document. The selection text becomes the search
					// text, even if it is empty.
					Source.BookData.ChapterText currentTextItem = currentRun.Tag as Source.BookData.ChapterText;
					if (currentTextItem != null)
					{
						if (currentTextItem.ParentChapter != null && currentTextItem.ParentChapter.ParentBook != null)
						{
							language = currentTextItem.ParentChapter.ParentBook.Language;
							moduleInfo = currentTextItem.ParentChapter.ParentBook;
							document = currentTextItem.ResourceLocation;
							searchText = selection.Text;
						}
					}
				}
			}


			// Falls back to the current location, but only when some text is selected. Otherwise no extension commands are requested.
			if (document == null)
			{
				if (!string.IsNullOrEmpty(selection.Text))
				{
					moduleInfo = _viewDisplayArguments.TheBookLocation.GetBookInfo();
					language = moduleInfo.Language;
					document = _viewDisplayArguments.TheBookLocation;
					searchText = selection.Text;
				}
			}

			if (document != null)
			{
				// `textLocation` is still null here, so it is always filled from the last rendered
				// request when one exists.
				if(string.IsNullOrEmpty(textLocation) && _viewDisplayArguments != null)
				{
					textLocation = _viewDisplayArguments.TheBookLocation.GetReadableLocation(false);
				}

				ExtendCommandEventArgs extendCommandArgs = new ExtendCommandEventArgs(document, textLocation, searchText, documentType, language, moduleInfo);
				MessengerExtendCommand.SendExtendCommand("StandardView", extendCommandArgs);
				// The collection is read right after the send returns. Each group it holds is
				// appended after its own separator.
				if (extendCommandArgs.ExtensionCommands != null)
				{
					foreach (Collection<object> extensionCommands in extendCommandArgs.ExtensionCommands)
					{
						Separator separator = new Separator();
						_rtfBookView.ContextMenu.Items.Add(separator);
						foreach (object item in extensionCommands)
						{
							_rtfBookView.ContextMenu.Items.Add(item);
						}
					}
				}
			}
		}

		/// <summary>
		/// Built once on first access. All three commands share one enable query, and Save and
		/// SaveAs share one callback.
		/// </summary>
		public Collection<SupportedCommand> CommonCommands
		{
			get{
				if (_commonCommands == null)
				{
					_commonCommands = new Collection<SupportedCommand>();
            
					SupportedCommand saveCommand = new SupportedCommand();
					saveCommand.SupportedCommandType = CommandType.Save;
					saveCommand.QueryEnableCommmand = QueryEnableCommmand;
					saveCommand.ExecuteCommand = SaveCallbackFunction;
					_commonCommands.Add(saveCommand);

					SupportedCommand saveAsCommand = new SupportedCommand();
					saveAsCommand.SupportedCommandType = CommandType.SaveAs;
					saveAsCommand.QueryEnableCommmand = QueryEnableCommmand;
					saveAsCommand.ExecuteCommand = SaveCallbackFunction;
					_commonCommands.Add(saveAsCommand);

					SupportedCommand printCommand = new SupportedCommand();
					printCommand.SupportedCommandType = CommandType.Print;
					printCommand.QueryEnableCommmand = QueryEnableCommmand;
					printCommand.ExecuteCommand = PrintCallbackFunction;
					_commonCommands.Add(printCommand);
				}
				return _commonCommands;
			}
		}

		private ExecuteCommandResponse SaveCallbackFunction()
		{
			// Hands the host the rich text control as RTF content, with the readable location plus
			// ".rtf" as the suggested name.
			return new ExecuteCommandResponse(true, this._rtfBookView, ContentType.RtfControl, this._viewDisplayArguments.TheBookLocation.GetReadableLocation(false)+".rtf");
		}

		private ExecuteCommandResponse PrintCallbackFunction()
		{
			// Uses the control's `FileName` when it has one; otherwise it uses the readable
			// location, without an extension.
			return new ExecuteCommandResponse(true, this._rtfBookView, ContentType.RtfControl, string.IsNullOrEmpty(this._rtfBookView.FileName) ? this._viewDisplayArguments.TheBookLocation.GetReadableLocation(false) : this._rtfBookView.FileName);
		}

		/// <summary>
		/// Save, SaveAs and Print are enabled exactly when the control is enabled. Any other
		/// command type, or a missing control, gives false.
		/// </summary>
		private bool QueryEnableCommmand(CommandType type)
		{
			if (this._rtfBookView != null)
			{
				switch (type)
				{
					case CommandType.Save:
						return this._rtfBookView.IsEnabled;
					case CommandType.SaveAs:
						return this._rtfBookView.IsEnabled;
					case CommandType.Print:
						return this._rtfBookView.IsEnabled;
				}
			}
			return false;
		}
	}
}
