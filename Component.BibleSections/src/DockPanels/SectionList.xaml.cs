/*
 * Shows the section headings (mid-text titles) of one selected Bible in a two-column list, grouped
 * by book and sorted by location, and raises ShowBibleVerse when a heading is double-clicked. The
 * constructor builds the list in code, subscribes to settings changes and queues
 * GetSelectedBibles. A selection change in the SelectedBibles box calls GetBibleSections. Both
 * loaders are queued on the dispatcher at background priority and share resetEvent, which each one
 * resets while working and sets when done. The control is also its own value converter, turning
 * verse numbers and book numbers into display text for cells and group headers.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Threading;
using Bible.Common.Actions;
using Bible.Common.Data;
using Component.BibleSections.Events;
using Component.BibleSections.Properties;
using Source.BibleData;


namespace Component.BibleSections.DockPanels
  {
  /// <summary>
  /// Interaction logic for SectionList.xaml
  /// </summary>
  public partial class SectionList : UserControl, IValueConverter
    {
    #region variables

    /// <summary>
    /// Created in code rather than in markup and added to SectionListPanel; both loaders and the
    /// double-click handler use it.
    /// </summary>
    private ListView _resultPanel;

    #endregion

    private BibleInfo CurrentBible { get; set; }

    private Collection<BibleBook> BibleBooks
      {
      get { return CurrentBible != null?
          CurrentBible.BibleBooks : null; }
      }

    internal event ShowBibleVerseEventHandler ShowBibleVerse;

    #region constructor/distructor methods

    /// <summary>
    /// Starts signalled, so the first loader's wait passes at once; a later loader waits up to ten
    /// seconds for the previous one to set it again.
    /// </summary>
    private ManualResetEvent resetEvent = new ManualResetEvent(true); 
    public SectionList()
      {
            this.InitializeComponent();

            CreateListView();
            
      SettingsBucket.DataBucket.SettingsBucketChanged +=SettingsBucketBucket_SettingsBucketChanged;
      GetSelectedBibles();
      }
    #endregion

    #region private fuctions

    private void CreateListView()
      {
      try
        {
        // Prepare View
        _resultPanel = new ListView();
        _resultPanel.MouseDoubleClick += _resultPanel_MouseDoubleClick;
        SectionListPanel.Children.Add(_resultPanel);

        var view = new GridView();

        // The Location column goes through Convert below, so a VerseNumber cell shows
        // verseNumber.ToString(true).
        view.Columns.Add(new GridViewColumn { Header = Properties.Resources.ColumnHeaderText, DisplayMemberBinding = new Binding("TextTitle") });
        view.Columns.Add(new GridViewColumn { Header = Properties.Resources.ColumnHeaderLocation,
              DisplayMemberBinding = new Binding("Location"){Converter = this}});
        _resultPanel.View = view;

        // Prepare list grouping
        _resultPanel.GroupStyle.Add((GroupStyle)this.Resources["ListGridStyle"]);
        }
      catch (Exception)
        {
        MessengerInfoMessage.SendMessage(this, "Error creating Bible sections list", MessageType.Error);
        }
      }

    #endregion

    #region Information managing methods

    internal void GetBibleSections()
      {
      this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(()=>
        {
        if (SelectedBibles.SelectedItem != null)
          {
          // The return value is ignored, so after ten seconds without a signal the work goes ahead
          // anyway.
          resetEvent.WaitOne(10000);
          resetEvent.Reset();

          CurrentBible = SelectedBibles.SelectedItem as BibleInfo;
          // Only mid-text titles are taken, so the list holds section headings and not verse text.
          Collection<VerseText> sectionsTexts = CurrentBible.GetTextPartsByType(TextPartType.MidTextTitle);

          var viewResult = (CollectionView)CollectionViewSource.GetDefaultView(sectionsTexts);
          _resultPanel.ItemsSource = viewResult;
          if (viewResult != null)
            {
            viewResult.SortDescriptions.Add(new SortDescription("Location",ListSortDirection.Ascending)); 
            // Group keys go through this control as converter, so an int book number in a group
            // header is shown as that book's full name.
            viewResult.GroupDescriptions.Add(new PropertyGroupDescription("Location.Book", this));
            }
          resetEvent.Set();

            }
        }));
      }

    internal void GetSelectedBibles()
      {
      this.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(()=>
        {
        try
          {
          resetEvent.WaitOne(10000);
          resetEvent.Reset();
        // Clear combo boxes
        SelectedBibles.ItemsSource = null;

        // Get selected Bibles and update combo box item sources
        var bibles = BibleInfo.GetSelectedBibles();
        if (bibles != null && bibles.Count > 0)
          {
          SelectedBibles.ItemsSource = bibles;
          }
        else
          {
          // With no selected Bibles the box stays empty, so the old sections are cleared here.
          _resultPanel.ItemsSource = null;
          }
          }
        finally
          {
          resetEvent.Set();
          }
        }));
      }

    #endregion

    #region event handling

    void _resultPanel_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
      {
      if (_resultPanel.SelectedItem != null)
        {
        var section = _resultPanel.SelectedItem as VerseText;
        // A section is shown with the first book of the current Bible and no selected text range.
        if (section != null && ShowBibleVerse != null && BibleBooks.Count > 0)
          {
          ShowBibleVerse(this, new ShowBibleVerseEventArgs(BibleBooks[0], section, CurrentBible, null));
          }
        }
      }

    private void SelectedBibles_SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
      // Current bible was changed, and we have to refresh CurrentBible variable
      GetBibleSections();
      }

    internal void SettingsBucketBucket_SettingsBucketChanged(object sender, SettingsBucketChangedEvantArgs e)
      {
      // The two keys are checked separately; a separator change rebuilds the view, so every
      // Location cell is converted again.
      if (e.Key == "SelectedBibles")
        {
        GetSelectedBibles();
        }

      if (e.Key == "ChapterVerseSeparator")
        {
        GetBibleSections();
        }
      }

    /// <summary>
    /// Returns displayed value
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
      // Example: a book number 3 with no Bible loaded gives an empty string, and so does any value
      // that is neither a VerseNumber nor an int.
      var result = string.Empty;
      if ( value is VerseNumber)
        {
        var verseNumber = value as VerseNumber;
        if (verseNumber != null) result = verseNumber.ToString(true);
        return result;
        }  

      // Book number
      if (value is int)
        {
        var bookNumber = (int)value;
        // Returns an empty string when no Bible is loaded or it has no book of that number.
        var book = CurrentBible != null ? CurrentBible.GetBibleBook(bookNumber) : null;
        if (book != null)
          result = book.FullName;
        }

        return result;
      }

    /// <summary>
    /// Returns value converted to targetType, but we do not have them, so return null.
    /// </summary>
    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
      // Returns null for every input; the values are only displayed.
      return null;
      }

    #endregion
  }
  }
