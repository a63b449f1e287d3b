using Bible.Module.Common.Plugin.Commands;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Bible.Module.Common.Plugin
{
    /// <summary>
    /// Data for showing or hiding a dockable panel. The shorter constructor makes the panel not
    /// closable.
    /// </summary>
    public class PanelCreationEventArgs : EventArgs
    {
        public Control Control { get; private set; }
        public bool MakeVisible { get; private set; }
        public string Header { get; private set; }
        public Image Image { get; private set; }
        public string UniqueName { get; private set; }
        public AllowDockType InitialDockPosition { get; private set; }
        public bool CanBeClosed { get; private set; }

        public PanelCreationEventArgs(Control control, bool makeVisible, string header, Image image, AllowDockType initialDockPosition, string uniqueName)
        {
            this.Control = control;
            this.MakeVisible = makeVisible;
            this.Header = header;
            this.Image = image;
            this.InitialDockPosition = initialDockPosition;
            this.UniqueName = uniqueName;
            this.CanBeClosed = false;
        }

        public PanelCreationEventArgs(Control control, bool makeVisible, string header,
            Image image, AllowDockType initialDockPosition, string uniqueName, bool canBeClosed)
        {
            this.Control = control;
            this.MakeVisible = makeVisible;
            this.Header = header;
            this.Image = image;
            this.InitialDockPosition = initialDockPosition;
            this.UniqueName = uniqueName;
            this.CanBeClosed = canBeClosed;
        }
    }

    /// <summary>
    /// Link between add-ins and the host's docking manager. The virtual members do nothing or
    /// return null unless overridden.
    /// </summary>
    public abstract class BaseDockPanelProxy
    {
        public abstract event EventHandler<PanelCreationEventArgs> DockPanelShowHide;

        /// <summary>
        /// Null when no document is active or the host does not track one.
        /// </summary>
        public virtual object CurrentDocument 
        {
            get { return null; }
        }

        public virtual void RequestShowPanels() 
        {
            //needs implementatiop for the derived class
        }

        //the control component is hidden/shown,
        //the manager may choose to dock it or use it 
        //as a floating window 
        public virtual void PanelsVisibilityChange(Control control, string panelName, bool isVisible)
        {

        }
        
        //called when the active content is changed
        public virtual void ActiveContentChange(Control control, string panelName, bool isVisible, bool isDocumentView)
        {

        }

        public virtual void ActiveDocumentChange(object document, bool isActive)
        {
        }

        public virtual void WindowClosing(Control window)
        {
        }

        //the plug-ins may request buttons that map to 
        //those pane hide and show buttons to be added in 
        //the toolbar buiding
        public virtual Collection<CommandToolItem> PanelShowingButtons
        {
            get { return null ; }
        }
    }
}
