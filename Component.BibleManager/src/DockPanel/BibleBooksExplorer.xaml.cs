  /*
   * Shows the books of the current Bible as a tree of section, book and chapter nodes bound to the
   * tree view, and raises ShowBibleItem when a chapter node is double-clicked. Every rebuild goes
   * through ShowBibleBooksWithConfiguredGroupping, which queues the work on the dispatcher at
   * background priority. The work lists the books flat, groups them by the Bible's own sections,
   * or follows a named custom grouping from the explorer configuration. A ManualResetEvent is
   * reset while a rebuild runs and set when it ends, and each new call first waits up to ten
   * seconds for it. Group and GroupItemType describe the custom grouping trees that
   * AddGroupsAndItems walks.
   */
  using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Bible.Common;
using Bible.Module.Common;
using Component.BibleManager.Data;
using Component.BibleManager.Events;
using Component.BibleManager.Forms;
using Component.BibleManager.Properties;
using Source.BibleData;

namespace Component.BibleManager.DockPanel
{
  /// <summary>
  /// Interaction logic for BibleBooksExplorer.xaml
  /// </summary>
  public partial class BibleBooksExplorer : UserControl
  {
    #region private fields
    /// <summary>
    /// Set by SetExplorerConfiguration; while it is null, a null or empty group name still gives
    /// the flat list, but a custom name leaves the tree unchanged.
    /// </summary>
    ExplorerConfiguration _explorerConfiguration;
    /// <summary>
    /// Supplies the books and the section names; while it is null, the flat and default groupings
    /// both give an empty tree.
    /// </summary>
    BibleInfo _currentBible;
    /// <summary>
    /// Icons for section, book and chapter nodes, loaded once here and shared by every node built
    /// later.
    /// </summary>
    BitmapImage _bibleSection;
    BitmapImage _bibleBook;
    BitmapImage _bibleChapter;
    #endregion

    #region ctor
    public BibleBooksExplorer()
    {
      this.InitializeComponent();

      // These tags carry the same constants that the rebuild switch and CheckMenuItemForGroupName
      // compare against, which ties the fixed menu items to their groupings.
      this._btnMenuHideGroups.Tag = ExplorerConfiguration.NOGROUPS;
      this._btnMenuDefaultGroups.Tag = ExplorerConfiguration.DEFAULTGROUPS;
      
      // Rebuilds clear and refill this single instance, which the tree view observes as its
      // ItemsSource.
      BibleNodes = new ObservableCollection<BibleNode>();
      _tvBibleBooks.ItemsSource = this.BibleNodes;

      _bibleSection = CommonFunctions.GetImage(Properties.Resources.Folder16);
      _bibleBook = CommonFunctions.GetImage(Properties.Resources.Book16);
      _bibleChapter = CommonFunctions.GetImage(Properties.Resources.Text16);
    }
    #endregion
    #region properties
    ObservableCollection<BibleNode> BibleNodes { get; set; }

    /// <summary>
    /// Null when no Bible is set, so every builder checks it before it enumerates.
    /// </summary>
    Collection<BibleBook> BibleBooks
    {
      get 
      {
        if (_currentBible != null)
          return _currentBible.BibleBooks;
        return null; 
      }
    }

    /// <summary>
    /// Starts signaled, so the first rebuild does not wait.
    /// </summary>
    ManualResetEvent _rebuildFinished = new ManualResetEvent(true);

    /// <summary>
    /// Setting a Bible rebuilds the tree with the stored grouping name, or lists the books flat
    /// when no configuration is set.
    /// </summary>
    internal BibleInfo CurrentBible
    {
      set 
      {
        _currentBible = value;

        if (_explorerConfiguration != null)
        {
          this.ShowBibleBooksWithConfiguredGroupping(this._explorerConfiguration.GroupNameToShow);
        }
        else
        {
          this.ShowBibleBooksWithConfiguredGroupping("");
        }
      }
      get 
      {
        return _currentBible;
      }
    }

    #endregion
    #region public events
    /// <summary>
    /// This event is fired, after the user selected a Bible passage to show..
    /// </summary>
    public event ShowBibleBooksEventHandler ShowBibleItem;
    #endregion
    #region public functions
    /// <summary>
    /// Runs on the UI thread; it selects and expands the node for the verse's chapter with its
    /// ancestors, then scrolls the tree into view.
    /// </summary>
    internal void SelectNode(VerseNumber verseNumber)
    {
      this.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
      {
        if (verseNumber != null)
        {
          ExpandParentItems(verseNumber, _tvBibleBooks.ItemsSource as IEnumerable<BibleNode>);
          _tvBibleBooks.BringIntoView();
        }
      }));
    }

    /// <summary>
    /// Depth-first search that stops at the first node, in tree order, whose VerseCode is in the
    /// same chapter as the verse. That node is selected and expanded, and each ancestor is expanded
    /// as the true result returns up the recursion. For a chapter under a book under a section, the
    /// chapter, its book and then its section are opened.
    /// </summary>
    private bool ExpandParentItems(VerseNumber verseNumber, IEnumerable<BibleNode> branch)
    {
      if (verseNumber != null && branch != null)
      {
        foreach (BibleNode childnode in branch)
        {
          if (verseNumber.IsTheSameChapter(childnode.VerseCode))
          {
            childnode.IsSelected = true;
            childnode.IsExpanded = true;
            return true;
          }

          if (ExpandParentItems(verseNumber, childnode.Children))
          {
            childnode.IsExpanded = true;
            return true;
          }
        }
      }

      return false;
    }


    #endregion

    #region private functions
    /// <summary>
    /// Sets the flag on every descendant of the node but not on the node itself, so callers set the
    /// root themselves.
    /// </summary>
    private void ExpandAllTreeViewItems(BibleNode treeViewItem, bool expand)
    {
      for (int index = 0; index < treeViewItem.Children.Count; index++)
      {
        BibleNode subitem =  treeViewItem.Children[index];
        ExpandAllTreeViewItems(subitem, expand);
        subitem.IsExpanded = expand;
      }
    }

    #endregion

    #region UI Events
    /// <summary>
    /// Walks only the top-level items, because the recursion handles every deeper level.
    /// </summary>
    void _btnOpenAll_Click(object sender, RoutedEventArgs e)
    {
      for (int index = 0; index < _tvBibleBooks.Items.Count; index++)
      {
        BibleNode item = _tvBibleBooks.Items[index] as BibleNode;
        if (item != null)
        {
          ExpandAllTreeViewItems(item, true);
          item.IsExpanded = true;
        }
      }
    }

    void _btnCloseAll_Click(object sender, RoutedEventArgs e)
    {
      for (int index = 0; index < _tvBibleBooks.Items.Count; index++)
      {
        BibleNode item = _tvBibleBooks.Items[index] as BibleNode;
        if (item != null)
        {
          ExpandAllTreeViewItems(item, false);
          item.IsExpanded = false;
        }
      }
    }

    /// <summary>
    /// Only nodes whose VerseCode is a chapter raise the event. The book is looked up by book
    /// number and is null when the current Bible has no such book.
    /// </summary>
    void _tvBibleBooks_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      if (this.ShowBibleItem != null && this._tvBibleBooks.SelectedItem != null)
      {
        BibleNode selectedNode = this._tvBibleBooks.SelectedItem as BibleNode;

        if (selectedNode != null && selectedNode.VerseCode != null && selectedNode.VerseCode.IsChapter())
        {
          if (this.ShowBibleItem != null)
          {
            BibleBook bookToShow = this.BibleBooks.FirstOrDefault(b => b.Code.Book.Value == selectedNode.VerseCode.Book.Value);
            this.ShowBibleItem(this, new ShowBibleBooksEventArgs(bookToShow, selectedNode.VerseCode));
          }
        }
      }
    }

    /// <summary>
    /// The menu is rebuilt on every opening. Removing indexes Count-3 down to 2 keeps the first two
    /// and the last two fixed entries. For example, 8 items (4 fixed, a separator and 3 groups)
    /// lose indexes 5 to 2, which leaves the 4 fixed ones. Custom groups are then inserted from
    /// index 2 onward.
    /// </summary>
    private void _btnShowGroups_Click(object sender, RoutedEventArgs e)
    {
      for (int index = _groupSelectContextMenu.Items.Count - 3; index >= 2; index--)
      {

        _groupSelectContextMenu.Items.RemoveAt(index);

      }

      // A group shows only if its LanguageFilter is empty or equals the current UI language's
      // two-letter code.
      string cultureName = System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
      IEnumerable<CustomGroupInformation> infos = _explorerConfiguration.BibleManagerGroups.Where(g => string.IsNullOrEmpty(g.LanguageFilter) || g.LanguageFilter.Equals(cultureName));

      // The separator is inserted only when at least one group passes the filter, so an empty list
      // adds nothing.
      if (infos != null && infos.Count() > 0)
      {
        int currentInsertPosition = 2;

        Separator separator = new Separator();
        _groupSelectContextMenu.Items.Insert(currentInsertPosition, separator);
        currentInsertPosition++;

        foreach (CustomGroupInformation info in infos)
        {
          MenuItem menuItem = new MenuItem();
          menuItem.Header = info.GroupName;
          menuItem.Tag = info.GroupName;
          menuItem.IsChecked = info.GroupName.Equals(_explorerConfiguration.GroupNameToShow);
          menuItem.Click += new RoutedEventHandler(GroupSelection_Click);
          _groupSelectContextMenu.Items.Insert(currentInsertPosition, menuItem);
          currentInsertPosition++;
        }
      }

      (sender as Button).ContextMenu.IsEnabled = true;
      (sender as Button).ContextMenu.PlacementTarget = sender as Button;
      (sender as Button).ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
      (sender as Button).ContextMenu.IsOpen = true;
    }
    /// <summary>
    /// A node of the tree view has been selected.
    /// </summary>
    private void _tvBibleBooks_Selected(object sender, RoutedEventArgs e)
    {
      // Scrolls the newly selected container into view.
      TreeViewItem item = e.OriginalSource as TreeViewItem;
      if (item != null)
      {
        item.BringIntoView();

      }
    }


    /// <summary>
    /// Sets the selected grouping.
    /// </summary>
    void GroupSelection_Click(object sender, RoutedEventArgs e)
    {
      // The tag holds a custom group name or one of the two constants; clicks do nothing until a
      // configuration is set.
      Control item = sender as Control;
      if (this._explorerConfiguration != null && item.Tag is string)
      {
        this.ShowBibleBooksWithConfiguredGroupping(item.Tag as string);
      }
    }


    /// <summary>
    /// Opens the layout editor
    /// </summary>
    private void EditBookLayout_Click(object sender, RoutedEventArgs e)
    {
      // The editor gets the configuration's group collection and the current Bible. After it
      // closes with OK, the tree is rebuilt with the stored grouping name so that edits to that
      // grouping show.
      BookLayoutEditor layoutEditor = new BookLayoutEditor();

      layoutEditor.Owner = Window.GetWindow(this);
      layoutEditor.CustomGroups = this._explorerConfiguration.BibleManagerGroups;
      layoutEditor.Bible = this._currentBible;
      bool? result = layoutEditor.ShowDialog();

      if (result.HasValue && result.Value)
      {
        this.ShowBibleBooksWithConfiguredGroupping(_explorerConfiguration.GroupNameToShow);
      } 
    }

    #endregion

    #region internal functions
    /// <summary>
    /// Assigns both fields directly instead of using the CurrentBible setter, so only one rebuild
    /// is queued. The configuration must be non-null because its GroupNameToShow is read here.
    /// </summary>
    internal void SetExplorerConfiguration(ExplorerConfiguration explorerConfiguration, BibleInfo bibleInfo)
    {
      _explorerConfiguration = explorerConfiguration;
      _currentBible = bibleInfo;
      this.ShowBibleBooksWithConfiguredGroupping(explorerConfiguration.GroupNameToShow);
    }
    /// <summary>
    /// NOGROUPS, an empty name or null give the flat list, and DEFAULTGROUPS gives the Bible's
    /// sections. Any other name selects the custom grouping with that name, and a name that matches
    /// none falls back to the flat list. With no configuration or no custom groups, the tree and
    /// the check marks stay as they were.
    /// </summary>
    private void ShowBibleBooksWithConfiguredGroupping(string groupName)
    {
      _rebuildFinished.WaitOne(10000);

      this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => 
      { 
        try
        {
          // Marks a rebuild as running; the finally block sets the event again even if building
          // throws, so later calls need not wait out the timeout.
          _rebuildFinished.Reset();

          switch (groupName)
          {
            case ExplorerConfiguration.NOGROUPS:
            case "":
            case null:
              ShowBibleBooksNoGrouping();
              CheckMenuItemForGroupName(ExplorerConfiguration.NOGROUPS);
              break;
            case ExplorerConfiguration.DEFAULTGROUPS:
              AddGrouppedNodes();
              CheckMenuItemForGroupName(ExplorerConfiguration.DEFAULTGROUPS);
              break;
            default:
              // Each branch calls CheckMenuItemForGroupName, which also writes the name actually
              // shown back to GroupNameToShow.
              if (_explorerConfiguration != null && _explorerConfiguration.BibleManagerGroups.Count > 0)
              {
                CustomGroupInformation info = this._explorerConfiguration.BibleManagerGroups.FirstOrDefault(g => g.GroupName.Equals(groupName));
                if (info != null)
                {
                  this.BibleNodes.Clear();
                  this.AddGroupsAndItems(info.BibleManagerGroups, this.BibleNodes);
                  this.CheckMenuItemForGroupName(groupName);
                }
                else
                {
                  ShowBibleBooksNoGrouping();
                  CheckMenuItemForGroupName(ExplorerConfiguration.NOGROUPS);
                }
              }
              break;
          }

          // Open all and close all stay enabled only while the tree has nodes.
          if (this.BibleNodes.Count == 0)
          {
            _btnCloseAll.IsEnabled = false;
            _btnOpenAll.IsEnabled = false;
          }
          else
          {
            _btnCloseAll.IsEnabled = true;
            _btnOpenAll.IsEnabled = true;
          }
        }
        finally
        {
          this._rebuildFinished.Set();
        }
      } ));
    }
    /// <summary>
    /// One book node per book, in the order the Bible lists them.
    /// </summary>
    private void ShowBibleBooksNoGrouping()
    {
      this.BibleNodes.Clear();
      
      if (this.BibleBooks != null)
      {
        foreach (BibleBook bibleBook in this.BibleBooks)
        {
          this.AddBookToNode(this.BibleNodes, bibleBook, bibleBook.ChapterCount);
        }
      }
    }
    /// <summary>
    /// When the Bible has its own groups, each group becomes a section holding the books whose
    /// GroupTypeName equals the group's TypeName, and sections that end up empty are left out.
    /// </summary>
    private void AddGrouppedNodes()
    {
      this.BibleNodes.Clear();

      if (this.BibleBooks != null)
      {
        if (_currentBible.BibleBookGroups != null && _currentBible.BibleBookGroups.Count > 0)
        {
          foreach (BibleBookGroup bookGroup in _currentBible.BibleBookGroups)
          {
            BibleNode sectionNode = new BibleNode(null, bookGroup.Name, _bibleSection);

            IEnumerable<BibleBook> groupBooks = this.BibleBooks.Where(b => !string.IsNullOrEmpty(b.GroupTypeName) && b.GroupTypeName.Equals(bookGroup.TypeName));

            foreach (BibleBook groupBook in groupBooks)
            {
              this.AddBookToNode(sectionNode.Children, groupBook, groupBook.ChapterCount);
            }

            if (sectionNode.Children != null && sectionNode.Children.Count > 0)
              this.BibleNodes.Add(sectionNode);
          }
        }
        else
        {
          // Falls back to Old Testament, New Testament and Apocrypha sections, each built only
          // when its name is set. These nodes are added before they are filled, so a named section
          // with no books still appears.
          if (!string.IsNullOrEmpty(_currentBible.OldTestamentName))
          {
            BibleNode oldTestamentNode = new BibleNode(null, _currentBible.OldTestamentName, _bibleSection);
            BibleNodes.Add(oldTestamentNode);

            IEnumerable<BibleBook> groupBooks = this.BibleBooks.Where(b => !string.IsNullOrEmpty(b.GroupTypeName) && b.GroupTypeName.Equals(BibleBookGroup.OldTestamentGroupTypeName));

            foreach (BibleBook groupBook in groupBooks)
            {
              this.AddBookToNode(oldTestamentNode.Children, groupBook, groupBook.ChapterCount);
            }
          }

          if (!string.IsNullOrEmpty(_currentBible.NewTestamentName))
          {
            BibleNode newTestamentNode = new BibleNode(null, _currentBible.NewTestamentName, _bibleSection);
            BibleNodes.Add(newTestamentNode);

            IEnumerable<BibleBook> groupBooks = this.BibleBooks.Where(b => !string.IsNullOrEmpty(b.GroupTypeName) && b.GroupTypeName.Equals(BibleBookGroup.NewTestamentGroupTypeName));

            foreach (BibleBook groupBook in groupBooks)
            {
              this.AddBookToNode(newTestamentNode.Children, groupBook, groupBook.ChapterCount);
            }
          }


          if (!string.IsNullOrEmpty(_currentBible.ApocryphaName))
          {
            BibleNode apocryphaNode = new BibleNode(null, _currentBible.ApocryphaName, _bibleSection);
            BibleNodes.Add(apocryphaNode);

            IEnumerable<BibleBook> groupBooks = this.BibleBooks.Where(b => !string.IsNullOrEmpty(b.GroupTypeName) && b.GroupTypeName.Equals(BibleBookGroup.ApocryphaGroupTypeName));

            foreach (BibleBook groupBook in groupBooks)
            {
              this.AddBookToNode(apocryphaNode.Children, groupBook, groupBook.ChapterCount);
            }
          }
        }
      }
    }
    /// <summary>
    /// Clears all check marks, then checks the item whose Tag equals the name and writes that name
    /// to GroupNameToShow, if a configuration is set. The stored name changes only when such an item
    /// exists, and custom group items exist only after the Groups menu has been opened.
    /// </summary>
    private void CheckMenuItemForGroupName(string groupName)
    {
      // Items that are not MenuItems, such as separators, are skipped by the cast.
      foreach(object o in this._groupSelectContextMenu.Items)
      {
        MenuItem item = o as MenuItem;
        if (item != null)
        {
          item.IsChecked = false;

          if (item.Tag != null)
          {
            if (item.Tag.Equals(groupName))
            {
              item.IsChecked = true;
              if (this._explorerConfiguration != null)
                this._explorerConfiguration.GroupNameToShow = groupName;
            }
          }
        }
      }
    }
    /// <summary>
    /// Adds a book to the node.
    /// </summary>
    private void AddBookToNode(ObservableCollection<BibleNode> groupNodes, BibleBook bibleBook, int chapterCount)
    {
      // One chapter node per chapter, numbered from 1 to chapterCount, each with a VerseNumber for
      // that book and chapter. Book number 19 uses the Bible's PsalmName as its label and the
      // others use ChapterName, so with 3 chapters the labels are "<ChapterName> 1" to
      // "<ChapterName> 3". A book with zero chapters is not added.
      BibleNode bookNode = new BibleNode(bibleBook, _bibleBook);

      for (int i = 0; i < chapterCount; i++)
      {
        VerseNumber chapterCode = new VerseNumber(bibleBook.Code.Book, i + 1);

        BibleNode node;
        if (bibleBook.Code.Book == 19)
        {
          node = new BibleNode(chapterCode, string.Format("{0} {1}", bibleBook.Bible.PsalmName, i + 1), _bibleChapter);
        }
        else
        {
          node = new BibleNode(chapterCode, string.Format("{0} {1}", bibleBook.Bible.ChapterName, i + 1), _bibleChapter);
        }

        bookNode.Children.Add(node);
      }

      if (bookNode.Children.Count > 0)
        groupNodes.Add(bookNode);
    }
    /// <summary>
    /// Walks the custom grouping recursively. A Group entry becomes a section named through
    /// GetNameForParameter and is kept only if its subtree produced nodes. A BibleBook entry adds
    /// the book whose Code.ToString() equals Value, and is skipped if the Bible lacks it. Chapter
    /// entries add nothing.
    /// </summary>
    private void AddGroupsAndItems(Collection<Group> groups, ObservableCollection<BibleNode> treeNodeCollection)
    {
      if (this.BibleBooks != null)
      {
        foreach (Group group in groups)
        {
          switch (group.GroupItemType)
          {
            case GroupItemType.Group:
              BibleNode newSectionNode = new BibleNode(null, GetNameForParameter(group.Value), _bibleSection);

              this.AddGroupsAndItems(group.SubItems, newSectionNode.Children);
              if (newSectionNode.Children.Count > 0)
              {
                treeNodeCollection.Add(newSectionNode);
              }
              break;
            case GroupItemType.BibleBook:
              BibleBook book = BibleBooks.FirstOrDefault(b => b.Code.ToString().Equals(group.Value));
              if (book != null)
              {
                this.AddBookToNode(treeNodeCollection, book, book.ChapterCount);
              }
              break;
            case GroupItemType.Chapter:
              break;
          }
        }
      }
    }

    /// <summary>
    /// Matches placeholders ignoring case: "$nt" returns NewTestamentName. Any other text is used
    /// as the section name unchanged, and param must not be null.
    /// </summary>
    private string GetNameForParameter(string param)
    {
      switch (param.ToUpper())
      {
        case "$OT":
          return _currentBible.OldTestamentName;
        case "$NT":
          return _currentBible.NewTestamentName;
        case "$AP":
          return _currentBible.ApocryphaName;
      }

      return param;
    }
    #endregion
  }

  /// <summary>
  /// Kinds of entries in a custom grouping tree, as read by AddGroupsAndItems.
  /// </summary>
  public enum GroupItemType
  {
    Group,
    BibleBook,
    Chapter
  }

  /// <summary>
  /// One entry of a custom grouping. For a Group entry, Value is a section name or placeholder; for
  /// a BibleBook entry, it is the book's code string. The parameterless constructor leaves SubItems
  /// null, while the other one creates an empty collection.
  /// </summary>
  public class Group
  {
    #region public fields
    public string Text {get;set;}
    public string Value { get; set; }
    public GroupItemType GroupItemType { get; set; }
    public Collection<Group> SubItems { get; set; }
    #endregion

    #region ctor
    public Group(){}
    public Group(string value, GroupItemType itemType)
    {
      this.Value = value;
      this.GroupItemType = itemType;
      this.SubItems = new Collection<Group>();
    }
    #endregion
  }
}
