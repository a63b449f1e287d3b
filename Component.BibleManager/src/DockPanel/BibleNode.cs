using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using Source.BibleData;

namespace Component.BibleManager.DockPanel
{
  /// <summary>
  /// A node of the books tree and of the layout editor: a group (no verse code), a book (a book
  /// code) or a chapter (a chapter code).
  /// </summary>
  public class BibleNode : INotifyPropertyChanged, IComparable
  {
    #region private fields
    string _name;
    bool _isExpanded;
    bool _isSelected;
    #endregion

    #region ctor
    public BibleNode(VerseNumber verseCode, string name, BitmapImage image)
    {
      this.VerseCode = verseCode;
      this._name = name;
      this.Image = image;
      this.Children = new ObservableCollection<BibleNode>();
    }

    /// <summary>
    /// A book node, named by the book's full name.
    /// </summary>
    public BibleNode(BibleBook book, BitmapImage image)
      : this(book.Code, book.FullName, image)
    {
    }
    #endregion

    #region public events
    public event PropertyChangedEventHandler PropertyChanged;
    #endregion

    #region properties
    /// <summary>
    /// Null for a group.
    /// </summary>
    public VerseNumber VerseCode { get; private set; }

    public BitmapImage Image { get; private set; }

    public ObservableCollection<BibleNode> Children { get; private set; }

    public string Name
    {
      get { return _name; }
      set { _name = value; OnPropertyChanged("Name"); }
    }

    public bool IsExpanded
    {
      get { return _isExpanded; }
      set { _isExpanded = value; OnPropertyChanged("IsExpanded"); }
    }

    public bool IsSelected
    {
      get { return _isSelected; }
      set { _isSelected = value; OnPropertyChanged("IsSelected"); }
    }
    #endregion

    #region public functions
    /// <summary>
    /// Orders by verse code; a group (no code) never sorts after another node.
    /// </summary>
    public int CompareTo(object obj)
    {
      BibleNode other = obj as BibleNode;
      return VerseCode == null ? -1 : VerseCode.CompareTo(other == null ? null : other.VerseCode);
    }
    #endregion

    #region private functions
    private void OnPropertyChanged(string propertyName)
    {
      PropertyChangedEventHandler handler = PropertyChanged;
      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }
    #endregion
  }
}
