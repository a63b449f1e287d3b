/*
 * Shows search results in a tab control whose tabs each hold one list view, with the tab count
 * following PanelCount. Incoming results are queued on the dispatcher and bound to the tab chosen
 * by the event's page index, sorted by location and grouped by group name. A double-click or the
 * context menu's Open item sends the selected result to the open-document messenger. Bible items
 * get verse arguments and all other types get generic document arguments. Each time a context menu
 * opens, it is cut back to its Open item and refilled with commands that other components return
 * through the extend-command messenger.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Bible.Common.Actions;
using System.Windows.Input;
using Source.BibleData;
using Component.SearchResults.Properties;
using Bible.Common;
using System.Windows.Threading;
using Bible.Controls;

namespace Component.SearchResults.DockPanel
{
  /// <summary>
  /// Interface logic for the user control
  /// </summary>
  public partial class SearchResultsPanel : UserControl, IValueConverter
  {
    #region Construction/Destruction
    /// <summary>
    /// Constructor
    /// </summary>
    public SearchResultsPanel()
    {
      // InitializeComponent creates _tabResults, so it must run before AdjustPanelCount; with the
      // field's initial value of 1 this builds one tab.
      InitializeComponent();
      AdjustPanelCount(_panelCount);
      // Spaces are replaced because a WPF element Name must be a valid identifier.
      Name = Properties.Resources.ComponentName.Replace(" ", "_");
    }
    #endregion Construction/Destruction
    #region IValueConverter Members

    /// <summary>
    /// Identity conversion; the panel is the converter on the location column's binding, so values
    /// are shown unchanged.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      return value;
    }


    /// <summary>
    /// Part of IValueConverter interface
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
    {
      // No reverse conversion is produced; the result columns are only displayed.
      return null;
    }


    #endregion

    /// <summary>
    /// Shows search results in panel
    /// </summary>
    /// <param name="e"></param>
    internal void ShowSearchResults(SearchResultsEventArgs e)
    {
      // Queuing at Background priority lets the caller be on any thread and runs the update when
      // the UI thread is less busy; exceptions stay inside the delegate and never reach the
      // caller.
      this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() =>
      { 
        // A page index outside the tab range, such as 3 when only two tabs exist, throws from the
        // Items indexer and is reported by the catch below as a warning.
        try
        {
          ((TabItem)_tabResults.Items[e.PageToDisplayOn]).Header = e.Phrase;
          ListView listView = (ListView)((TabItem)_tabResults.Items[e.PageToDisplayOn]).Content;
          // Virtualization with recycling reuses row containers, so large result sets don't create
          // one element per hit.
          listView.SetValue(VirtualizingStackPanel.IsVirtualizingProperty, true);
          listView.SetValue(VirtualizingStackPanel.VirtualizationModeProperty, VirtualizationMode.Recycling);

          SearchResult searchResult = e.SearchResults;
          if (searchResult != null)
          {
            // A fresh GridView replaces whatever columns the tab showed for its previous search.
            GridView gridView = new GridView();
            gridView.Columns.Add(new GridViewColumn() { Header = Properties.Resources.ColumnHeaderLocation, DisplayMemberBinding = new Binding("LocationDescription") { Converter = this } });
            gridView.Columns.Add(new GridViewColumn() { Header = Properties.Resources.ColumnHeaderText, DisplayMemberBinding = new Binding("ShortTextInfo") });

            listView.View = gridView;
            listView.GroupStyle.Add((GroupStyle)this.Resources["ListGridStyle"]);

            // Sorting and grouping are set on the collection's default view, which is what the
            // list view binds to.
            System.Windows.Data.CollectionView view = (System.Windows.Data.CollectionView)System.Windows.Data.CollectionViewSource.GetDefaultView(searchResult.SearchResults);
            listView.ItemsSource = view;
            listView.Tag = searchResult;
            view.SortDescriptions.Add(new System.ComponentModel.SortDescription("ResultLocation", System.ComponentModel.ListSortDirection.Ascending));
            // Grouping by GroupName is rendered with the ListGridStyle group style added above.
            view.GroupDescriptions.Add(new PropertyGroupDescription("GroupName"));
            // The count message is sent only when a message receiver exists, while the warning for
            // a null result below is sent in any case.
            if (MessengerInfoMessage.CanHandleMessages)
            {
              MessengerInfoMessage.SendMessage(this, string.Format(Properties.Resources.DebugMessageSearchResults, e.Phrase, searchResult.SearchResults.Count), MessageType.Information);
            }

          }
          else
          {
            MessengerInfoMessage.SendMessage(this, string.Format(Properties.Resources.DebugMessageNotAbleToHandleSearchResults, e.Phrase), MessageType.Warning);
          }
        }
        catch (Exception ex)
        {
          MessengerInfoMessage.SendMessage(this, string.Format(Properties.Resources.DebugMessageErrorDisplayingSearchResults, e.Phrase, ex.Message), MessageType.Warning);
        }
      }));
    }


    #region Panel count

    /// <summary>
    /// Number of result panels or tabs in the selected dockable panel
    /// </summary>
    public int PanelCount
    {
      get { return _panelCount; }
      // Setting the count rebuilds the tabs at once.
      set
      {
        _panelCount = value;
        AdjustPanelCount(_panelCount);
      }
    }
    /// <summary>
    /// Starts at one tab, matching the configuration's default panel count.
    /// </summary>
    private int _panelCount = 1;


    /// <summary>
    /// Adjust resultpanel(s)/tabs count to desired
    /// </summary>
    /// <param name="newCount">Desired number of panels/tabs</param>
    public void AdjustPanelCount(int newCount)
    {
      // Tabs are only appended or taken from the end, so existing tabs keep their results. For
      // example, going from 2 to 4 adds tabs numbered 3 and 4, and going from 4 to 1 removes the
      // last three.
      if (_tabResults.Items.Count < newCount)
      {
        int panelsToAdd = newCount - _tabResults.Items.Count;
        for (int i = 0; i < panelsToAdd; i++)
        {
          // The number in the header is the count before this tab is added, plus one.
          TabItem tabItem = new TabItem() { Header = string.Format(Properties.Resources.SearchResultsPanelHeader, _tabResults.Items.Count + 1) };
          tabItem.Height = double.NaN;
          tabItem.Width = double.NaN;

          // A VirtualizingStackPanel items panel is what lets the virtualization settings in
          // ShowSearchResults take effect.
          FrameworkElementFactory factory = new FrameworkElementFactory(typeof(VirtualizingStackPanel));

          ListView newSearchResult = new ListView();
          newSearchResult.ItemsPanel = new ItemsPanelTemplate(factory);
          newSearchResult.Height = double.NaN;
          newSearchResult.Width = double.NaN;
          newSearchResult.MouseDoubleClick += new MouseButtonEventHandler(newSearchResult_MouseDoubleClick);
          newSearchResult.ContextMenuOpening += new ContextMenuEventHandler(newSearchResult_ContextMenuOpening);

          // Open stays the menu's first item; the opening handler keeps it and rebuilds everything
          // after it.
          ContextMenu contextMenu = new ContextMenu();
          MenuItem menuItem = new MenuItem();
          menuItem.Header = Properties.Resources.MenuHeaderOpenText;
          AutoGreyableImage image = new AutoGreyableImage();
          image.Source = CommonFunctions.GetImage(Properties.Resources.Open16);
          menuItem.Icon = image;
          menuItem.Click += new RoutedEventHandler(openMenuItem_Click);
          contextMenu.Items.Add(menuItem);
          newSearchResult.ContextMenu = contextMenu;

          tabItem.Content = newSearchResult;
          _tabResults.Items.Add(tabItem);
        }
      }
      else if (_tabResults.Items.Count > newCount)
      {
        int panelsToRemove = _tabResults.Items.Count - newCount;
        for (int i = 0; i < panelsToRemove; i++)
        {
          _tabResults.Items.RemoveAt(_tabResults.Items.Count - 1);
        }
      }
    }
    #endregion Panel count

    /// <summary>
    /// Works only when sender is a ListView whose selection is a SearchResultItem. The list's Tag
    /// holds the SearchResult set in ShowSearchResults and supplies the highlight pattern, which
    /// stays null without it. Nothing opens when no open-document receiver exists.
    /// </summary>
    private void OpenSelectedItem(object sender)
    {
      ListView listView = sender as ListView;
      if (listView != null)
      {
        SearchResultItem resultItem = listView.SelectedItem as SearchResultItem;
        SearchResult searchResult = listView.Tag as SearchResult;

        if (resultItem != null)
        {
          if (MessengerOpenDocument.MessageReceiverExist)
          {
            string regexPatternToBeHilighted = null;
            if (searchResult != null)
            {
              regexPatternToBeHilighted = searchResult.RegExSelectFoundWords;
            }
            MessengerInfoMessage.SendMessage(this, string.Format(Properties.Resources.OpenFormattedText, resultItem.LocationDescription), MessageType.Information);
            switch (resultItem.ItemType)
            {
              case DocumentType.Bible:
                VerseRangeCollection verses = new VerseRangeCollection();
                // For Bible results, ResultLocation is cast to a VerseNumber, making a range of
                // that single verse.
                verses.Add(new VerseRange((VerseNumber)resultItem.ResultLocation));
                MessengerOpenDocument.Open(this, new OpenBibleDocumentEventArgs(resultItem.ResultLocation, Properties.Resources.ComponentName, resultItem.ItemType,
                  resultItem.LocationDescription, CommonFunctions.GetImage(Properties.Resources.Search_Folder16), null, verses, regexPatternToBeHilighted));
                break;
              case DocumentType.External:
              case DocumentType.SearchResult:
              default:
                MessengerOpenDocument.Open(this, new Bible.Common.Actions.OpenDocumentEventArgs(resultItem.ResultLocation, Properties.Resources.ComponentName, resultItem.ItemType,
                  resultItem.LocationDescription, CommonFunctions.GetImage(Properties.Resources.Search_Folder16), null, true, regexPatternToBeHilighted));
                break;
            }
          }
        }
      }
    }

    /// <summary>
    /// SelectedContent is the ListView of the selected tab; anything else makes OpenSelectedItem do
    /// nothing.
    /// </summary>
    private void openMenuItem_Click(object sender, RoutedEventArgs e)
    {
      // The menu belongs to the list of the shown tab.
      OpenSelectedItem(_tabResults.SelectedContent);
    }

    private void newSearchResult_ContextMenuOpening(object sender, ContextMenuEventArgs e)
    {
      ListView listView = sender as ListView;
      if (listView != null)
      {
        if (listView.ContextMenu == null) listView.ContextMenu = new ContextMenu();
        // Removes the commands added at the previous opening so they don't pile up, leaving only
        // Open.
        while (listView.ContextMenu.Items.Count > 1)
        {
          listView.ContextMenu.Items.RemoveAt(listView.ContextMenu.Items.Count - 1);
        }
        ExtendCommandEventArgs extCommandEventArgs = null;
        // Other components are asked for commands only when exactly one item is selected; the
        // receivers fill ExtensionCommands on the same arguments object.
        if (listView.SelectedItems.Count == 1)
        {
          SearchResultItem item = listView.SelectedItem as SearchResultItem;
          extCommandEventArgs = new ExtendCommandEventArgs(item.ResultLocation, item.LocationDescription, item.ShortTextInfo, item.ItemType, item.Language, item.SourceDocument);
          MessengerExtendCommand.SendExtendCommand("SearchResults", extCommandEventArgs);
        }
        if (extCommandEventArgs != null)
        {
          if (extCommandEventArgs.ExtensionCommands != null)
          {
            // Each inner collection is one group of commands, set off by a separator whenever the
            // menu already holds items.
            foreach (System.Collections.ObjectModel.Collection<object> secondLevelCommands in extCommandEventArgs.ExtensionCommands)
            {
              Separator separator = new Separator();
              if (listView.ContextMenu.Items.Count > 0)
              {
                listView.ContextMenu.Items.Add(separator);
              }
              foreach (object command in secondLevelCommands)
              {
                listView.ContextMenu.Items.Add(command);
              }
            }
          }
        }
      }
    }

    private void newSearchResult_MouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      // A double-click opens the selected result, the same as the Open menu item.
      OpenSelectedItem(sender);
    }
  }
}
