/*
 * Plugs a bookmarks dock panel into the host by supplying module metadata and a single toggle
 * button, and opens chosen bookmarks as documents. The button's click and RequestShowPanels both
 * go through CreateOrShowHideView. That method builds the panel once, subscribes to its
 * OpenBookmark event and raises DockPanelShowHide so the host docks or hides it. The host reports
 * visibility back through PanelsVisibilityChange, which keeps the button's checked state in step.
 * When a bookmark is opened, its stored location string is parsed as Bible verse ranges or as a
 * book location and handed to the document messenger.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

using Bible.Common;
using Bible.Common.Actions;
using Bible.Module.Common.Plugin;
using Bible.Module.Common.Plugin.Commands;
using Component.Bookmarks.DockPanels;
using Component.Bookmarks.Properties;
using Component.Bookmarks.Events;
using System.Windows;

namespace Component.Bookmarks
{
	public class ModuleProxy : BaseDockPanelProxy, IPluginModule, IPluginInfo
	{
		#region Constants

		/// <summary>
		/// Unique name attached to the panel when it is raised, and matched again in
		/// PanelsVisibilityChange to recognise visibility reports for this panel.
		/// </summary>
		private const string BOOKMARKS_PANEL_NAME = "bookmarksPanelName";
		private const string BOOKMARKS_BUTTON_NAME = "bookmarksButtonName";

		private const string BOOKMARKS_FOLDER = "Bookmarks";

		#endregion

		#region DockingPanelProxy Implementation

		/// <summary>
		/// Raised by CreateOrShowHideView; if nothing has subscribed, the panel is still built but
		/// never handed to the host.
		/// </summary>
		public override event EventHandler<PanelCreationEventArgs> DockPanelShowHide = null;

		#endregion

		#region IPluginModule Implementation

		public string ModuleName
		{
			get { return Resources.ModuleName; }
		}

		public string ModuleVersion
		{
			// Taken from the assembly metadata rather than from a resource string.
			get { return GetType().Assembly.GetName().Version.ToString(); }
		}

		public string Author
		{
			get { return Resources.ModuleAuthor; }
		}

		public string Description
		{
			get { return Resources.ModuleDescription; }
		}

		public BitmapImage ModuleImage
		{
			get { return CommonFunctions.GetImage(Resources.Bookmarks16); }
		}

		public BitmapImage ModuleImageBig
		{
			get { return CommonFunctions.GetImage(Resources.Bookmarks32); }
		}

		public int LoadSequence
		{
			get { return 1100; }
		}

		/// <summary>
		/// Built lazily on the first read of PanelShowingButtons and reused afterwards, so the same
		/// button instance is returned each time.
		/// </summary>
		private Collection<CommandToolItem> _panelsShowingButtons = null;
		public override Collection<CommandToolItem> PanelShowingButtons
		{
			get
			{
				// Only the first read builds the single toggle button; later reads return the
				// cached collection.
				if (_panelsShowingButtons == null)
				{
					_panelsShowingButtons = new Collection<CommandToolItem>();

					CommandToolItem tmpCommandToolItem = new CommandToolItem();

					tmpCommandToolItem.DynamicButtonDescription = new ToolButtonDefinition();
					tmpCommandToolItem.DynamicButtonDescription.Width = 60;
					tmpCommandToolItem.DynamicButtonDescription.ImagePosition = ButtonImagePosition.Top;
					tmpCommandToolItem.DynamicButtonDescription.PartVisibility = ButtonPartVisibility.ImageAndText;
					// Toggleable so its checked state can mirror whether the panel is visible,
					// which PanelsVisibilityChange keeps up to date.
					tmpCommandToolItem.DynamicButtonDescription.IsToggleable = true;
					tmpCommandToolItem.DynamicButtonDescription.Header = Resources.ButtonHeader;
					tmpCommandToolItem.ToolTipText = Resources.ButtonToolTip;
					tmpCommandToolItem.DynamicButtonDescription.UniqueName = BOOKMARKS_BUTTON_NAME;
					tmpCommandToolItem.DynamicButtonDescription.Image = new Image();
					tmpCommandToolItem.DynamicButtonDescription.Image.BeginInit();
					tmpCommandToolItem.DynamicButtonDescription.Image.Source = CommonFunctions.GetImage(Resources.Bookmarks16);
					tmpCommandToolItem.DynamicButtonDescription.Image.EndInit();
					tmpCommandToolItem.DynamicButtonDescription.LargeImage = new Image();
					tmpCommandToolItem.DynamicButtonDescription.LargeImage.BeginInit();
					tmpCommandToolItem.DynamicButtonDescription.LargeImage.Source = CommonFunctions.GetImage(Resources.Bookmarks32);
					tmpCommandToolItem.DynamicButtonDescription.LargeImage.EndInit();
					// Clicks route to ButtonShowHideViewPanel_Click, which decides between show
					// and hide from this button's checked state.
					tmpCommandToolItem.DynamicButtonDescription.Click = new RoutedEventHandler(ButtonShowHideViewPanel_Click);

					_panelsShowingButtons.Add(tmpCommandToolItem);
				}

				return _panelsShowingButtons;
			}
		}

		public void Initialize(PluginInitData initData)
		{

		}

		public void Initialized()
		{

		}

		public void Closing()
		{

		}

		#endregion

		#region Public Methods

		public override void RequestShowPanels()
		{
			CreateOrShowHideView(true);
		}

		#endregion

		#region Private Fields

		/// <summary>
		/// Created on first show and kept afterwards, so hiding and reshowing reuse the same
		/// control and its OpenBookmark subscription.
		/// </summary>
		private BookmarksControlWPF _bookmarksPanel = null;

		#endregion

		#region Private Method

		/// <summary>
		/// Creates the bookmarks panel if needed and shows or hides it
		/// </summary>
		private void CreateOrShowHideView(bool makeVisible)
		{
			// Creation happens once, and the handler below is attached only here, so it is never
			// subscribed twice.
			if (_bookmarksPanel == null)
			{
				// NaN sizes leave the control sized by its dock container.
				_bookmarksPanel = new BookmarksControlWPF()
				{
					Height = Double.NaN,
					Width = Double.NaN
				};

				// Add event handler to process bookmarks
				_bookmarksPanel.OpenBookmark += new OpenBookmarkEventHandler(_bookmarksPanel_OpenBookmark);
			}

			// The same event serves both showing and hiding; makeVisible tells the host which one
			// is wanted.
			if (DockPanelShowHide != null)
			{
				// Create image
				Image tabImage = new Image();
				tabImage.BeginInit();
				tabImage.Source = CommonFunctions.GetImage(Resources.Bookmarks16);
				// Stretch None keeps the tab icon at its native size.
				tabImage.Stretch = System.Windows.Media.Stretch.None;
				tabImage.EndInit();

				// Docking is allowed at the bottom only; the panel name lets later visibility
				// reports be matched to this panel.
				DockPanelShowHide(this, new PanelCreationEventArgs(_bookmarksPanel, makeVisible, Resources.TabName, tabImage, AllowDockType.Bottom, BOOKMARKS_PANEL_NAME));
			}
		}

		public override void PanelsVisibilityChange(Control control, string panelName, bool isVisible)
		{
			// Reports for other panels are ignored.
			if (BOOKMARKS_PANEL_NAME.Equals(panelName))
			{
				// Keeps the toggle button in step when the host shows or hides the panel.
				_panelsShowingButtons[0].IsChecked = isVisible;
			}
		}

		#endregion Private Method

		#region Private Methods and Event Handlers

		/// <summary>
		/// Interprets the bookmark's Location string according to its Type and asks the host to
		/// open a document there; any exception while parsing or opening is swallowed.
		/// </summary>
		private void _bookmarksPanel_OpenBookmark(object sender, OpenBookmarkEventArgs e)
		{
			try
			{
				switch (e.BookmarkItem.Type)
				{
					case Data.BookmarkType.BibleLocation:
						{
							Source.BibleData.VerseRangeCollection verseRanges = new Source.BibleData.VerseRangeCollection(e.BookmarkItem.Location);
							// A location that yields no ranges opens nothing and shows no message.
							if (verseRanges.Count > 0)
							{
								string title = e.BookmarkItem.Name;
								if (string.IsNullOrEmpty(title))
								{
									// When the bookmark has no saved name, the title is built from
									// the ranges themselves.
									title = verseRanges.ToString(false);
								}

								MessengerInfoMessage.SendMessage(this, string.Format(Resources.OpenBookmarkMessage, title), MessageType.Positive);

								// The document is positioned at the first verse of the first
								// range, while the whole range collection is passed along.
								MessengerOpenDocument.Open(Resources.ModuleName, new Source.BibleData.OpenBibleDocumentEventArgs(verseRanges[0].VerseFrom, Resources.ModuleName, DocumentType.Bible, title, ModuleImage, null, verseRanges, null));
							}
						}
						break;

					case Data.BookmarkType.BookLocation:
						{
							Source.BookData.BookLocation bookLocation = new Source.BookData.BookLocation(e.BookmarkItem.Location);

							string readableLocation = bookLocation.GetReadableLocation(true);

							MessengerInfoMessage.SendMessage(this, string.Format(Resources.OpenBookmarkMessage, readableLocation), MessageType.Positive);

							// Book locations open in the book view, positioned at the saved paragraph.
							MessengerOpenDocument.Open(Resources.ModuleName, new Source.BookData.OpenBookDocumentEventArgs(bookLocation, Resources.ModuleName, DocumentType.Book, readableLocation, ModuleImage, null, null, bookLocation.ParagraphNumber));
						}
						break;

					default:
						// Unrecognised types only produce an information message; nothing is
						// opened.
						MessengerInfoMessage.SendMessage(this, Resources.UnknownBookmarkType, MessageType.Positive);
						break;
				}
			}
			catch { }
		}

		private void ButtonShowHideViewPanel_Click(object sender, EventArgs e)
		{
			// A click before any panel exists always creates and shows it.
			if (_bookmarksPanel == null)
			{
				CreateOrShowHideView(true);
			}
			else
			{
				// The sender is matched to its CommandToolItem, whose toggled IsChecked state
				// decides whether to show or hide.
				CommandToolItem foundItem = _panelsShowingButtons.FirstOrDefault(p => p.ContainsControl(sender));
				CreateOrShowHideView(foundItem.IsChecked);
			}
		}

		#endregion
	}
}
