using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Component.ResourceUpdates.Data
{
  /// <summary>
  /// A resource package named in the update catalogue (Update.xml); once applied, an entry of the
  /// installed updates.
  /// </summary>
  [Serializable]
  public class ResourceUpdate : INotifyPropertyChanged
  {
    #region Members
    private int _progress;
    #endregion Members
    #region Attributes

    public String Title { get; set; }

    public String Code { get; set; }

    /// <summary>
    /// Kind of the resource as the installed resources name it: "Bible" or "Dictionary".
    /// </summary>
    public String Type { get; set; }

    public String Language { get; set; }

    /// <summary>
    /// Version of the resource in the package, e.g. "2.0.0.0".
    /// </summary>
    public String Version { get; set; }

    /// <summary>
    /// Price of the package; none for a free one.
    /// </summary>
    public String Cost { get; set; }

    /// <summary>
    /// Name of the zip package at the update location.
    /// </summary>
    public String FileName { get; set; }

    /// <summary>
    /// When the update was applied.
    /// </summary>
    public DateTime UpdatedDate { get; set; }

    /// <summary>
    /// Version of the installed resource of the same code and kind; null when none is installed.
    /// </summary>
    [XmlIgnore]
    public String CurrentVersion { get; set; }

    /// <summary>
    /// Percentage of the package downloaded.
    /// </summary>
    [XmlIgnore]
    public int Progress
    {
      get { return _progress; }
      set
      {
        _progress = value;
        OnPropertyChanged("Progress");
      }
    }
    #endregion Attributes

    #region INotifyPropertyChanged Members

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

    #endregion
  }
}
