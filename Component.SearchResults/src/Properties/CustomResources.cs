/// <summary>
/// Used with components to have access to static localized strings.
/// </summary>
namespace Component.SearchResults.Properties
{
  /// <summary>
  /// A class that have data context for localized strings
  /// </summary>
  public class CustomResources : Resources, System.ComponentModel.INotifyPropertyChanged
  {
    /// <summary>
    /// The responsible resource file if accessed from XAML code
    /// </summary>
    public Resources LocalizedStrings
    {
      // One static instance is shared by every CustomResources object.
      get { return _strings; }
      set
      {
        // The assigned value is ignored. Raising the event only makes bindings through
        // LocalizedStrings read their strings again, for example after Resources.Culture changes.
        OnPropertyChanged("LocalizedStrings");
      }
    }
    private static Resources _strings = new Resources();

    /// <summary>
    /// Part of INotifyPropertyChanged interface
    /// </summary>
    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// Raises a property changed event
    /// </summary>
    /// <param name="propertyName">The property that has changed</param>
    void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
      {
        PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
      }
    }
  }
}
