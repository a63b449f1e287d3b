using System;
using System.Collections.ObjectModel;

namespace Component.ResourceUpdates.Data
{
  /// <summary>
  /// Settings of the resource updates, kept in Component.ResourceUpdates.xml: where updates are
  /// read from and which updates were installed.
  /// </summary>
  [Serializable]
  public class UpdatesConfiguration
  {
    #region Construction/Destruction
    /// <summary>
    /// Constructor
    /// </summary>
    public UpdatesConfiguration()
    {
      InstalledUpdates = new Collection<ResourceUpdate>();
    }
    #endregion Construction/Destruction
    #region Attributes

    /// <summary>
    /// Address of the folder that holds the catalogue (Update.xml) and the packages it names.
    /// </summary>
    public String UpdateProviderLocation
    {
      get;
      set;
    }

    /// <summary>
    /// The updates applied, each with the date it was applied.
    /// </summary>
    public Collection<ResourceUpdate> InstalledUpdates
    {
      get;
      set;
    }
    #endregion Attributes
  }
}
