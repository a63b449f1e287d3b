using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Bible.Module.Common.Controls;

namespace Bible.Module.Common.Plugin
{
    /// <summary>
    /// Base Interface for plug-ins that are critical for the main application
    /// </summary>
    public interface IPluginModule : IPluginInfo
    {               
        /// <summary>
        /// Lifecycle order: Initialize with the main window, then Initialized, then Closing when
        /// the host shuts down.
        /// </summary>
        void Closing();

        void Initialize(PluginInitData initData);

        void Initialized();
    }

    /// <summary>
    /// Defines a component as a toolstrip holder. Main purpose is to provide
    /// a menue structure (like in MS office XP and later) to the user and
    /// provide an easy posibility for the users to define what parts they like to use and
    /// how the GUI should be structured.
    /// Components implementing this interface need also the interface IPluginModule to be implemented.
    /// </summary>
    
    public interface IToolCommands
    {
        Collection<Commands.CommandStrip> ToolStrips { get; }
    }

    public interface ISearchControl
    {
        BaseSearchControl SearchControl { get; }
    }

    /// <summary>
    /// Base interface for additional components which are
    /// derived from a parent addin. 
    /// Addin component this is generic information for an addin 
    /// and not necessarily the one that gets loaded when the main application starts
    /// </summary>
    public interface IPluginInfo
    {
        string ModuleName { get; }

        string ModuleVersion { get; }

        string Author { get; }

        string Description { get; }

        System.Windows.Media.Imaging.BitmapImage ModuleImage { get; }

        System.Windows.Media.Imaging.BitmapImage ModuleImageBig { get; }

        /// <summary>
        /// Lower values are loaded first, as sorted by PluginComparer.
        /// </summary>
        int LoadSequence { get; }
    }

    /// <summary>
    /// For add-ins that supply further add-in descriptions.
    /// </summary>
    public interface ISubPluginInfo
    {
        Collection<IPluginInfo> SubAddins { get; }
    }
}
