using System;
using Bible.Common.Actions;
using System.IO;
using System.Xml.Serialization;
using Component.SearchResults.Properties;
using Bible.Module.Common.Plugin;
using Bible.Module.Common.Plugin.Configuration;
using System.Windows;
using Component.SearchResults.Controls;
using Bible.Common;

namespace Component.SearchResults.Data
{
  /// <summary>
  /// Component configuration
  /// </summary>
  [Serializable]
  public class Configuration
  {
    #region Construction/Destruction
    /// <summary>
    /// Constructor
    /// </summary>
    public Configuration()
    {
      // XmlSerializer calls this constructor first, so these defaults remain for any element
      // absent from the file.
      PanelCount = 1;
      ShowGroups = true;
    }
    #endregion Construction/Destruction
    #region Attributes

    /// <summary>
    /// Number of SearchResult panels or tabs
    /// </summary>
    public int PanelCount
    {
      get;
      set;
    }

    public bool ShowGroups
    {
      get;
      set;
    }
    #endregion Attributes
    #region Methods

    /// <summary>
    /// Writes all configuration properties to file
    /// </summary>
    /// <param name="filename">File to write configuration to</param>
    /// <param name="owner">Who sends any exceptions</param>
    /// <returns>true if success</returns>
    internal bool WriteConfiguration(string filename, object owner)
    {
      try
      {
        // StreamWriter replaces an existing file. A missing folder or an access error ends in the
        // catch.
        using (TextWriter writer = new StreamWriter(filename))
        {
          XmlSerializer serializer = new XmlSerializer(GetType());
          serializer.Serialize(writer, this);
          writer.Flush();
        }
      }
      catch (Exception ex)
      {
        MessengerInfoMessage.SendExceptionMessage(owner, Resources.FailedToSaveConfigurationMessage, ex);
        return false;
      }
      return true;
    }


    /// <summary>
    /// Reads all configuration properties from file
    /// </summary>
    /// <param name="filename">File to read configuration from</param>
    /// <param name="owner">Who sends any exceptions</param>
    /// <returns>The read configuration, or a default configuration on failure</returns>
    internal static Configuration ReadConfiguration(string filename, object owner)
    {
      Configuration configuration = null;
      try
      {
        // FileMode.Open throws when the file does not exist, for example on first run, which leads
        // to the defaults below.
        using (FileStream reader = new System.IO.FileStream(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read))
        {
          XmlSerializer serializer = new XmlSerializer(typeof(Configuration));
          configuration = (Configuration)serializer.Deserialize(reader);
        }
      }
      catch (Exception ex)
      {
        // Any failure, including malformed XML, gives a default configuration rather than null,
        // and is reported.
        configuration = new Configuration();
        MessengerInfoMessage.SendExceptionMessage(owner, Resources.FailedToReadConfigurationMessage, ex);
      }
      return configuration;
    }
    #endregion Methods
  }
}
