using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Bible.Common;
using Bible.Common.Actions;
using Bible.Common.Data;
using Bible.Module.Common.Plugin;
using Bible.Module.Common.Plugin.Commands;
using Bible.Module.Common.Plugin.CommonCommands;
using Bible.Module.Common.Plugin.Configuration;
using BibleWPF.Controls;
using Microsoft.Win32;

namespace BibleWPF
{
	/// <summary>
	/// The host window. It loads the plug-ins and shows their panels as tabs of four areas (left,
	/// right, bottom and documents), their tool bars on tabs by group type, and offers the common
	/// document commands, the search dialog and the options.
	/// </summary>
	public partial class MainWindow : Window
	{
		#region Private fields

		/// <summary>
		/// A plug-in's control, shown as a tab of one area.
		/// </summary>
		private class Pane
		{
			public BaseDockPanelProxy Owner { get; set; }
			public string UniqueName { get; set; }
			public TabControl Area { get; set; }
			public TabItem Tab { get; set; }
		}

		/// <summary>
		/// The plug-ins that initialized, in load order.
		/// </summary>
		private readonly Collection<IPluginInfo> _plugins = new Collection<IPluginInfo>();

		/// <summary>
		/// Panes by their control, not by name: plug-ins give several controls one name.
		/// </summary>
		private readonly Dictionary<Control, Pane> _panes = new Dictionary<Control, Pane>();

		private readonly SearchDialog _searchDialog = new SearchDialog();

		/// <summary>
		/// Owner of the pane activated last; the common commands act on it.
		/// </summary>
		private BaseDockPanelProxy _activeOwner;

		#endregion

		public MainWindow()
		{
			InitializeComponent();

			// Messages are shown from the start, since the loader and the plug-ins send some while
			// they load.
			MessengerInfoMessage.InfoMessage += MessengerInfoMessage_InfoMessage;
			MessengerOpenDocument.OpenDocument += MessengerOpenDocument_OpenDocument;
			SettingsBucket.DataBucket["ChapterVerseSeparator"] = ":";
			Closing += MainWindow_Closing;
			// A view may have filled its document or changed its type since its pane was activated.
			_fileMenu.SubmenuOpened += (sender, e) => UpdateCommonCommands();
		}

		#region Plug-ins

		/// <summary>
		/// Loads the plug-ins in LoadSequence order and initializes them; one that fails is reported
		/// and left out. Then their panels, tool bars, search pages, configurations and commands are
		/// wired, every tool control is made before the plug-ins show their panels, and the splash
		/// closes.
		/// </summary>
		internal void LoadPlugins(ISplashScreen splash)
		{
			PluginInitData initData = new PluginInitData { MainApplication = this };
			foreach (IPluginModule plugin in PluginLoader.GetOrderedPluginCollections(typeof(IPluginModule), CommonFunctions.GetApplicationRootFolder()))
			{
				splash.AddMessage(string.Format(Properties.Resources.AppAboutLoadingText, plugin.ModuleName));
				if (CallPlugin(plugin, () => plugin.Initialize(initData)))
				{
					_plugins.Add(plugin);
				}
			}

			ToolBar panelButtons = new ToolBar();
			foreach (IPluginInfo plugin in _plugins)
			{
				BaseDockPanelProxy dockPanelProxy = plugin as BaseDockPanelProxy;
				if (dockPanelProxy != null)
				{
					dockPanelProxy.DockPanelShowHide += Plugin_DockPanelShowHide;
					Collection<CommandToolItem> buttons = dockPanelProxy.PanelShowingButtons;
					if (buttons != null)
					{
						foreach (CommandToolItem item in buttons)
						{
							panelButtons.Items.Add(CreateToolControl(item));
						}
					}
				}

				IToolCommands toolCommands = plugin as IToolCommands;
				if (toolCommands != null)
				{
					foreach (CommandStrip strip in toolCommands.ToolStrips)
					{
						AddToolStrip(strip);
					}
				}

				ISearchControl searchControl = plugin as ISearchControl;
				if (searchControl != null)
				{
					_searchDialog.AddSearchPage(searchControl.SearchControl);
				}

				IConfigurableComponent configurable = plugin as IConfigurableComponent;
				if (configurable != null)
				{
					foreach (IConfigurationPage page in configurable.ConfigurationPages)
					{
						AddOption(page.ShortcutButtonName, () => ShowPage(page));
					}
				}

				ILocalConfiguration localConfiguration = plugin as ILocalConfiguration;
				if (localConfiguration != null && localConfiguration.LocalConfiguration != null)
				{
					AddOption(localConfiguration.LocalConfiguration.DialogTitle, () => ShowConfiguration(localConfiguration.LocalConfiguration));
				}
			}

			if (panelButtons.Items.Count > 0)
			{
				GetToolTray(ToolGroupType.View.ToString()).ToolBars.Add(panelButtons);
			}

			foreach (IPluginModule plugin in _plugins)
			{
				CallPlugin(plugin, plugin.Initialized);
			}

			foreach (IPluginInfo plugin in _plugins)
			{
				BaseDockPanelProxy dockPanelProxy = plugin as BaseDockPanelProxy;
				if (dockPanelProxy != null)
				{
					CallPlugin(plugin, dockPanelProxy.RequestShowPanels);
				}
			}

			splash.LoadComplete();
		}

		/// <summary>
		/// Calls a plug-in; a failure is reported and does not stop the others.
		/// </summary>
		private bool CallPlugin(IPluginInfo plugin, Action call)
		{
			try
			{
				call();
				return true;
			}
			catch (Exception ex)
			{
				MessengerInfoMessage.SendExceptionMessage(this, string.Format(Properties.Resources.AddInInitializationFailureError, plugin.ModuleName), ex);
				return false;
			}
		}

		/// <summary>
		/// The search pages and then the plug-ins are closed in load order.
		/// </summary>
		private void MainWindow_Closing(object sender, CancelEventArgs e)
		{
			foreach (IPluginModule plugin in _plugins)
			{
				ISearchControl searchControl = plugin as ISearchControl;
				if (searchControl != null)
				{
					CallPlugin(plugin, searchControl.SearchControl.Close);
				}

				CallPlugin(plugin, plugin.Closing);
			}
		}

		private void MessengerInfoMessage_InfoMessage(object sender, InfoMessageEventArgs e)
		{
			// Search workers may send from their own thread.
			Dispatcher.Invoke(new Action(() => _statusText.Text = e.Message));
		}

		#endregion

		#region Panes

		/// <summary>
		/// The first request for a control makes its pane in the area named by the dock position;
		/// every request then shows or hides it, keeping the control, and tells the owner.
		/// </summary>
		private void Plugin_DockPanelShowHide(object sender, PanelCreationEventArgs e)
		{
			Pane pane;
			if (!_panes.TryGetValue(e.Control, out pane))
			{
				if (string.IsNullOrEmpty(e.UniqueName))
				{
					MessengerInfoMessage.SendMessage(this, Properties.Resources.PanelLoadEmptyNameTextError, MessageType.Error);
					return;
				}

				StackPanel header = new StackPanel { Orientation = Orientation.Horizontal };
				header.Children.Add(new Image { Source = e.Image.Source, Stretch = Stretch.None });
				header.Children.Add(new TextBlock { Text = e.Header, Margin = new Thickness(4, 0, 4, 0) });
				if (e.CanBeClosed)
				{
					Control control = e.Control;
					Button close = new Button { Content = "x", Padding = new Thickness(3, 0, 3, 0) };
					close.Click += (closeSender, closeArgs) => ClosePane(control);
					header.Children.Add(close);
				}

				pane = new Pane
				{
					Owner = (BaseDockPanelProxy)sender,
					UniqueName = e.UniqueName,
					Area = GetArea(e.InitialDockPosition),
					Tab = new TabItem { Header = header, Content = e.Control }
				};
				_panes.Add(e.Control, pane);
			}

			if (e.MakeVisible)
			{
				if (!pane.Area.Items.Contains(pane.Tab))
				{
					pane.Area.Items.Add(pane.Tab);
				}
				pane.Tab.IsSelected = true;
			}
			else
			{
				pane.Area.Items.Remove(pane.Tab);
			}

			pane.Owner.PanelsVisibilityChange(e.Control, e.UniqueName, e.MakeVisible);
		}

		/// <summary>
		/// The first of left, right and bottom that the position names; Center and any other value
		/// give the document area.
		/// </summary>
		private TabControl GetArea(AllowDockType position)
		{
			if ((position & AllowDockType.Left) != 0) return _left;
			if ((position & AllowDockType.Right) != 0) return _right;
			if ((position & AllowDockType.Bottom) != 0) return _bottom;
			return _documents;
		}

		private void ClosePane(Control control)
		{
			Pane pane = _panes[control];
			pane.Owner.WindowClosing(control);
			_panes.Remove(control);
			pane.Area.Items.Remove(pane.Tab);
			// The owner may have no command left for the closed control.
			UpdateCommonCommands();
		}

		/// <summary>
		/// An activated pane is made known to its owner, and the owner's current document to every
		/// plug-in; the common commands follow the owner.
		/// </summary>
		private void Area_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Selections inside the panes bubble up to here as well; only the area's own count.
			TabItem tab = ((TabControl)sender).SelectedItem as TabItem;
			// Image tabs belong to no plug-in.
			Pane pane;
			if (e.OriginalSource != sender || tab == null || !_panes.TryGetValue((Control)tab.Content, out pane))
			{
				return;
			}

			Control control = (Control)tab.Content;
			_activeOwner = pane.Owner;
			pane.Owner.ActiveContentChange(control, pane.UniqueName, true, pane.Area == _documents);
			object document = pane.Owner.CurrentDocument;
			foreach (BaseDockPanelProxy dockPanelProxy in _plugins.OfType<BaseDockPanelProxy>())
			{
				dockPanelProxy.ActiveDocumentChange(document, true);
			}

			UpdateCommonCommands();
		}

		/// <summary>
		/// An image that a plug-in opens (a map as Viewer, a picture or drawing as Video; its file
		/// relative to the program's folder) is shown in a document tab that the user can close.
		/// </summary>
		private void MessengerOpenDocument_OpenDocument(object sender, OpenDocumentEventArgs oa)
		{
			if ((oa.Type == DocumentType.Viewer || oa.Type == DocumentType.Video) && oa.Document is string)
			{
				string file = Path.Combine(CommonFunctions.GetApplicationRootFolder(), ((string)oa.Document).TrimStart('\\', '/'));
				Image image = new Image { Source = new BitmapImage(new Uri(file)), Stretch = Stretch.None };
				TabItem tab = new TabItem { Content = new ScrollViewer { Content = image, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto } };
				Button close = new Button { Content = "x", Padding = new Thickness(3, 0, 3, 0) };
				close.Click += (closeSender, closeArgs) => _documents.Items.Remove(tab);
				tab.Header = new StackPanel { Orientation = Orientation.Horizontal, Children = { new TextBlock { Text = oa.Name, Margin = new Thickness(4, 0, 4, 0) }, close } };
				_documents.Items.Add(tab);
				tab.IsSelected = true;
			}
		}

		#endregion

		#region Tool bars

		/// <summary>
		/// Each tool group of a strip becomes a tool bar on the tab of the strip's group type;
		/// custom strips get a tab titled by their header. A strip's configuration opens from a
		/// button after its groups.
		/// </summary>
		private void AddToolStrip(CommandStrip strip)
		{
			bool custom = strip.ToolGroupType == ToolGroupType.Custom || strip.ToolGroupType == ToolGroupType.NotDefined;
			ToolBarTray tray = GetToolTray(custom ? strip.Header : strip.ToolGroupType.ToString());
			foreach (ToolGroup group in strip.ToolGroups)
			{
				ToolBar toolBar = new ToolBar { Header = group.Name, Band = strip.LocationDesiredRow };
				foreach (CommandToolItem item in group.ToolItems)
				{
					toolBar.Items.Add(CreateToolControl(item));
				}
				tray.ToolBars.Add(toolBar);
			}

			if (strip.LocalConfiguration != null)
			{
				Button configure = new Button { Content = "...", ToolTip = strip.LocalConfiguration.DialogTitle };
				configure.Click += (sender, e) => ShowConfiguration(strip.LocalConfiguration);
				tray.ToolBars.Add(new ToolBar { Band = strip.LocationDesiredRow, Items = { configure } });
			}
		}

		private ToolBarTray GetToolTray(string header)
		{
			foreach (TabItem tab in _toolTabs.Items)
			{
				if (header == (string)tab.Header)
				{
					return (ToolBarTray)tab.Content;
				}
			}

			ToolBarTray tray = new ToolBarTray();
			_toolTabs.Items.Add(new TabItem { Header = header, Content = tray });
			return tray;
		}

		/// <summary>
		/// The plug-in's own control, or a new button that calls the plug-in with itself as sender.
		/// It is registered with the item, which keeps the enabled and checked state of its controls.
		/// </summary>
		private Control CreateToolControl(CommandToolItem item)
		{
			ToolButtonDefinition definition = item.DynamicButtonDescription;
			Control control = (Control)definition.ReadyCreatedControl;
			if (control == null)
			{
				StackPanel content = new StackPanel();
				content.Children.Add(new Image { Source = definition.Image.Source, Stretch = Stretch.None });
				content.Children.Add(new TextBlock { Text = definition.Header, TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center });

				ButtonBase button = definition.IsToggleable ? (ButtonBase)new ToggleButton() : new Button();
				button.Content = content;
				button.ToolTip = item.ToolTipText;
				button.Width = definition.Width;
				button.Click += definition.Click;
				control = button;
			}

			item.AddControl(control);
			return control;
		}

		#endregion

		#region Common commands

		/// <summary>
		/// The first command of the type that the active pane's owner supports, if any; print preview follows Print.
		/// </summary>
		private SupportedCommand FindCommand(CommandType type)
		{
			type = type == CommandType.PrintPreview ? CommandType.Print : type;
			ISupportedCommonCommands commands = _activeOwner as ISupportedCommonCommands;
			return commands == null ? null : commands.CommonCommands.FirstOrDefault(c => c.SupportedCommandType == type);
		}

		private void UpdateCommonCommands()
		{
			foreach (MenuItem item in _fileMenu.Items)
			{
				SupportedCommand command = FindCommand((CommandType)item.Tag);
				item.IsEnabled = command != null && command.QueryEnableCommmand(command.SupportedCommandType);
			}
		}

		/// <summary>
		/// Runs the command; content left to the host is saved as RTF, or previewed for printing.
		/// </summary>
		private void CommonCommand_Click(object sender, RoutedEventArgs e)
		{
			CommandType type = (CommandType)((MenuItem)sender).Tag;
			ExecuteCommandResponse response = FindCommand(type).ExecuteCommand();
			if (response == null || !response.UseCommonHandler)
			{
				return;
			}

			RichTextBox text = (RichTextBox)response.Content;
			if (type == CommandType.Save || type == CommandType.SaveAs)
			{
				SaveFileDialog dialog = new SaveFileDialog { FileName = response.Name, DefaultExt = ".rtf", Filter = "Rich text (*.rtf)|*.rtf" };
				if (dialog.ShowDialog(this) == true)
				{
					using (FileStream stream = File.Create(dialog.FileName))
					{
						new TextRange(text.Document.ContentStart, text.Document.ContentEnd).Save(stream, DataFormats.Rtf);
					}
				}
			}
			else if (type == CommandType.Print || type == CommandType.PrintPreview)
			{
				PrintControl printControl = new PrintControl { ResponseCommandDetails = response };
				printControl.PrintClicked += (printSender, printArgs) => printControl.SendContentToPrinter(text.Document);
				new Window { Title = Properties.Resources.PrintPreviewButtonHeader, Content = printControl, Owner = this, Width = 850, Height = 700 }.ShowDialog();
			}
		}

		#endregion

		#region Search and options

		private void Search_Click(object sender, RoutedEventArgs e)
		{
			// Set here, because only a window that has been shown can own another.
			_searchDialog.Owner = this;
			_searchDialog.Show();
			_searchDialog.Activate();
		}

		private void About_Click(object sender, RoutedEventArgs e)
		{
			ShowPage(new About());
		}

		private void Components_Click(object sender, RoutedEventArgs e)
		{
			ShowPage(new Components(_plugins));
		}

		private void AddOption(string header, Action open)
		{
			MenuItem item = new MenuItem { Header = header };
			item.Click += (sender, e) => open();
			_optionsMenu.Items.Add(item);
		}

		private void ShowPage(IConfigurationPage page)
		{
			ShowConfiguration(new LocalConfigurationDefinition { DialogTitle = page.ConfigurationTitle, ConfigurationPages = new Collection<IConfigurationPage> { page } });
		}

		/// <summary>
		/// Shows the pages in a dialog of the desired size; its OK, Apply and Cancel reach every page.
		/// </summary>
		private void ShowConfiguration(LocalConfigurationDefinition definition)
		{
			BaseDialog dialog = new BaseDialog(definition.DialogTitle, definition.ConfigurationPages) { Owner = this };
			dialog.WindowContent.Width = definition.DesiredWidth ?? double.NaN;
			dialog.WindowContent.Height = definition.DesiredHeight ?? double.NaN;
			dialog.ShowDialog();
		}

		#endregion
	}
}
