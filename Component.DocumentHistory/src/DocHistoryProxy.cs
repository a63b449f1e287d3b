/*
 * A plugin that records opened documents in an observable list and offers them in a dockable
 * panel. The constructor subscribes OpenDocument to MessengerOpenDocument, so each broadcast open
 * request is checked, and accepted ones become HistoryItems with a derived label. The same
 * collection instance is handed to HistoryPanelWPF, so additions show up in the panel and the
 * panel's clear and remove act on this list. When the user picks an entry, the panel raises
 * OpenHistoryItem and the proxy sends the stored arguments again with itself as sender, which
 * OpenDocument then skips. The panel is created once and reused, and its display is left to
 * whoever handles DockPanelShowHide.
 */
using Bible.Common;
using Bible.Common.Actions;
using Bible.Module.Common.Plugin;
using Bible.Module.Common.Plugin.Commands;
using Component.DocumentHistory.Data;
using Component.DocumentHistory.DockPanel;
using Component.DocumentHistory.Events;
using Component.DocumentHistory.Properties;
using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Source.BibleData;
using System.Windows;
namespace Component.DocumentHistory
{
	public class DocHistoryProxy : BaseDockPanelProxy, IPluginModule, IPluginInfo
	{
		#region Fields constant

		/// <summary>
		/// The button, the panel creation arguments and PanelsVisibilityChange all use this name,
		/// and they must match for the toggle state to follow the panel.
		/// </summary>
		private const string DOC_HISTORY_PANEL_NAME = "docHistoryPanelName";

		#endregion


		#region Fields

		/// <summary>
		/// Created once in the constructor and shared with the panel, so the panel's binding and
		/// this list stay the same object.
		/// </summary>
		private ObservableCollection<HistoryItem> _historyItems;
		private HistoryPanelWPF _historyPanel;
		/// <summary>
		/// Null until the PanelShowingButtons getter first runs; PanelsVisibilityChange and the
		/// button click both read it.
		/// </summary>
		private Collection<CommandToolItem> _panelsShowingButtons;

		#endregion

		#region Events

		public override event EventHandler<PanelCreationEventArgs> DockPanelShowHide;

		#endregion

		#region Property	(IPlugin)

		public string ModuleName { get { return Resources.ModuleName; } }

		public string ModuleVersion { get { return GetType().Assembly.GetName().Version.ToString(); } }

		public string Author { get { return Resources.ModuleAuthor; } }

		public string Description { get { return Resources.ModuleDescription; } }

		public System.Windows.Media.Imaging.BitmapImage ModuleImage { get { return Resources.History16.GetImage(); } }

		public System.Windows.Media.Imaging.BitmapImage ModuleImageBig { get { return Resources.History32.GetImage(); } }

		public int LoadSequence { get { return 300; } }

		public override Collection<CommandToolItem> PanelShowingButtons
		{
			get
			{
				// Built only on the first get, so later calls return the same single toggle
				// button.
				if (_panelsShowingButtons == null)
				{
					_panelsShowingButtons = new Collection<CommandToolItem>();
					var tool = new CommandToolItem()
					{
						DynamicButtonDescription = new ToolButtonDefinition()
						{
							Width = 50,
							ImagePosition = ButtonImagePosition.Top,
							PartVisibility = ButtonPartVisibility.ImageAndText,
							IsToggleable = true,
							Header = Resources.TabButtonHistory,
							UniqueName = DOC_HISTORY_PANEL_NAME,
							Image = new Image() { Source = Resources.History16.GetImage() },
							LargeImage = new Image() { Source = Resources.History32.GetImage() },
							Click = ButtonShowHideViewPanel_Click,
						},
						ToolTipText = Resources.TabButtonHistoryToolTip,
					};
					_panelsShowingButtons.Add(tool);
				}
				return _panelsShowingButtons;
			}
		}

		#endregion

		public DocHistoryProxy()
		{
			_historyItems = new ObservableCollection<HistoryItem>();
			MessengerOpenDocument.OpenDocument += OpenDocument;
		}

		#region Method (IPluginModule)

		public void Closing() { }
		public void Initialize(PluginInitData initData) { }
		public void Initialized() { }

		#endregion

		public override void RequestShowPanels()
		{
			CreateOrShowHideView(true);
		}

		public override void PanelsVisibilityChange(Control control, string panelName, bool isVisible)
		{
			if (DOC_HISTORY_PANEL_NAME.Equals(panelName))
			{
				// Finds the toggle by its unique name so its checked state matches the visibility
				// reported here.
				var button = _panelsShowingButtons.FirstOrDefault(b => b.DynamicButtonDescription.UniqueName.Equals(panelName, StringComparison.Ordinal));
				if (button != null)
				{
					button.IsChecked = isVisible;
				}
			}
		}

		#region Private method

		/// <summary>
		/// Builds a label from whichever VerseNumber parts have values: Book 1, Chapter 3, Verse 16
		/// gives "&lt;BookText&gt;:1, &lt;ChapterText&gt;:3, &lt;VerseText&gt;:16". If Book is
		/// missing but Chapter is set, the text starts with "???, ". If Document is not a
		/// VerseNumber, the label is just "???".
		/// </summary>
		private string PrepareBibleTitle(OpenDocumentEventArgs oa)
		{
			// Screen name
			string retVal = "???";
			var verse = oa.Document as VerseNumber;
			if (verse != null)
			{
				if (verse.Book.HasValue)
				{
					retVal = String.Format("{0}:{1}", Resources.BookText, verse.Book);
				}
				if (verse.Chapter.HasValue)
				{
					retVal += String.Format(", {0}:{1}", Resources.ChapterText, verse.Chapter);
				}
				if (verse.Verse.HasValue)
				{
					retVal += String.Format(", {0}:{1}", Resources.VerseText, verse.Verse);
				}
			}
			return retVal;
		}

		/// <summary>
		/// The panel is created on the first call only. NaN width and height let WPF size it
		/// automatically from its host. If DockPanelShowHide has no subscriber, the panel is built
		/// but nothing is shown.
		/// </summary>
		private void CreateOrShowHideView(bool makeVisible)
		{
			if (_historyPanel == null)
			{
				_historyPanel = new HistoryPanelWPF(_historyItems);
				_historyPanel.OpenHistoryItem += _historyPanel_OpenHistoryItem;
				_historyPanel.Height = Double.NaN;
				_historyPanel.Width = Double.NaN;
			}

			if (DockPanelShowHide != null)
			{
				// A new header image is built on each call.
				var img = new Image();
				img.BeginInit();
				img.Source = Resources.History16.GetImage();
				img.Stretch = Stretch.None;
				img.EndInit();
				
				DockPanelShowHide(this, new PanelCreationEventArgs(
					control: _historyPanel,
					makeVisible: makeVisible,
					header: Resources.TabName,
					image: img,
					initialDockPosition: AllowDockType.Center,
					uniqueName: DOC_HISTORY_PANEL_NAME));
			}
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// The first click creates and shows the panel. After that, the clicked button's toggled
		/// IsChecked decides whether to show or hide it.
		/// </summary>
		private void ButtonShowHideViewPanel_Click(object sender, System.EventArgs e)
		{
			if (_historyPanel == null)
			{
				CreateOrShowHideView(true);
			}
			else
			{
				CommandToolItem commandToolItem = _panelsShowingButtons.FirstOrDefault(p => p.ContainsControl(sender));
				CreateOrShowHideView(commandToolItem.IsChecked);
			}
		}

		/// <summary>
		/// Sends the stored request again with this proxy as sender, so OpenDocument does not add a
		/// duplicate entry.
		/// </summary>
		private void _historyPanel_OpenHistoryItem(object sender, OpenHistoryItemEventArgs e)
		{
			if (MessengerInfoMessage.CanHandleMessages)
			{
				MessengerInfoMessage.SendMessage(this, String.Format(Resources.OpenMessageText, e.HistoryItem.Name), MessageType.Current1);
			}
			MessengerOpenDocument.Open(this, e.HistoryItem.OpenItemArgs);
		}

		#endregion

		#region "Receive commands" from all involved sides

		/// <summary>
		/// Open some concrete document
		/// </summary>
		/// <param name="sender">Sender of this message</param>
		/// <param name="oa">Arguments</param>
		public void OpenDocument(object sender, OpenDocumentEventArgs oa)
		{
			try
			{
				if (oa.ShowInHistory)
				{
					// Do not add our own messages to the history
					if (sender != this)
					{
						// A request without a document is not recorded and is reported as an info
						// message instead.
						if (oa.Document != null)
						{
							// A name given by the caller takes priority over any derived label.
							if (!String.IsNullOrEmpty(oa.Name))
							{
								_historyItems.Add(new HistoryItem(oa, oa.Name, oa.Type));
							}
							else
							{
								switch (oa.Type)
								{
									case DocumentType.Bible:

										_historyItems.Add(new HistoryItem(oa, PrepareBibleTitle(oa), oa.Type));
										break;

									case DocumentType.TextWord:
									case DocumentType.CSV:
									case DocumentType.YPOD:
										// The document must be a path string, and only the file
										// name is kept, so "C:\docs\notes.csv" becomes
										// "notes.csv". A non-string value throws, and the catch
										// below reports it.
										_historyItems.Add(new HistoryItem(oa, Path.GetFileName((string)oa.Document), oa.Type));
										break;

									case DocumentType.Text:
										_historyItems.Add(new HistoryItem(oa, Resources.TextString, oa.Type));
										break;

									case DocumentType.URL:
									case DocumentType.WebNavigate:
										string doc = (string)oa.Document;
										// Correction for length
										if (doc.Length > 30)
										{
											// Only text longer than 30 characters is shortened. It
											// is cut at the first separator found at index 25 or
											// later. For example, a 40-character URL with a dot at
											// index 27 keeps its first 27 characters. With no
											// separator there, the text is kept whole.
											int index = doc.IndexOfAny(new[] { ' ', '.', ',', ';', ')', ']' }, 25);
											if (index != -1)
											{
												doc = doc.Substring(0, index);
											}
										}
										_historyItems.Add(new HistoryItem(oa, doc, oa.Type));
										break;

									case DocumentType.MP3:
										_historyItems.Add(new HistoryItem(oa, oa.Document.ToString(), oa.Type));
										break;

									default:
										// String documents are shown as they are, and any other
										// value gets "???".
										if (oa.Document is string)
											_historyItems.Add(new HistoryItem(oa, oa.Document.ToString(), oa.Type));
										else
											_historyItems.Add(new HistoryItem(oa, "???", oa.Type));

										break;
								}
							}
						}
						else
						{
							MessengerInfoMessage.SendMessage(this, string.Format(Resources.UnknownDocumentHistoryTypeMessage, oa.Name), MessageType.Current1);
						}
					}
				}
				else
				{
					// Requests that opt out of history are reported, not recorded.
					MessengerInfoMessage.SendMessage(this, String.Format(Resources.DocumentRequestedNotToShowMessage, oa.Name), MessageType.Current1);
				}

			}
			catch (Exception ex)
			{
				// Any failure while building an entry is sent as an exception message and not
				// passed back to the sender of the open request.
				MessengerInfoMessage.SendExceptionMessage(this, ex);
			}
		}

		#endregion
	}
}
