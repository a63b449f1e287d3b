/*
 * Serves as a plug-in entry point for the commentary tools. The constructor builds the tool strip
 * once, with one strip, one group and two buttons. The host reads the metadata and ToolStrips,
 * then calls Initialize with its main window. Each button's click handler passes a window factory
 * to ShowWindow, which gives the window MainApplication as its owner and shows it modally. A click
 * that comes before Initialize leaves MainApplication null, so the window opens without an owner.
 */
using Bible.Common;
using Bible.Common.Actions;
using Bible.Module.Common.Plugin;
using Bible.Module.Common.Plugin.Commands;
using Component.CommentaryTools.DockPanel;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Component.CommentaryTools
{
    /// <summary>
    /// Plug-in entry point. The host reads the metadata properties below and gets two tool buttons
    /// from ToolStrips: one opens the commentary editor, the other the legacy commentary import.
    /// </summary>
    public class ComponentProxy : IPluginModule, IPluginInfo, IToolCommands
    {
        /// <summary>
        /// These become the UniqueName values of the two button definitions in CreateToolItem.
        /// </summary>
        private const string COMMENTARY_EDITOR_NAME = "commentaryEditor";
        private const string COMMENTARY_IMPORT_NAME = "commentaryImport";
        /// <summary>
        /// This is filled only by CreateToolStrips in the constructor, and ToolStrips returns this
        /// same collection each time it is read.
        /// </summary>
        private Collection<CommandStrip> _toolStrips = null;

        #region IPluginModule Members

        /// <summary>
        /// Set by Initialize and used as the owner of the windows.
        /// </summary>
        private Window MainApplication { get; set; }

        public string ModuleName
        {
            get { return Properties.Resources.ModuleName; }
        }

        public string ModuleVersion
        {
            // GetType() is resolved at runtime, so the version is read from the assembly of the
            // actual instance's type.
            get { return GetType().Assembly.GetName().Version.ToString(); }
        }

        public string Author
        {
            get { return Properties.Resources.ModuleAuthor; }
        }

        public string Description
        {
            get { return Properties.Resources.ModuleDescription; }
        }

        public BitmapImage ModuleImage
        {
            // Each get builds a new image from the resource bitmap.
            get { return CommonFunctions.GetImage(Properties.Resources.CommentaryEditor16); }
        }

        public BitmapImage ModuleImageBig
        {
            get { return CommonFunctions.GetImage(Properties.Resources.CommentaryEditor32); }
        }

        public int LoadSequence
        {
            get { return 1010; }
        }

        /// <summary>
        /// Tool strip buttons definition
        /// </summary>
        public Collection<CommandStrip> ToolStrips
        {
            get { return _toolStrips; }
        }

        #endregion

        public ComponentProxy()
        {
            // The strip is built here rather than in Initialize, because it needs only resources
            // and not the main window.
            CreateToolStrips();
        }

        public void Closing()
        {
        }

        public void Initialize(PluginInitData initData)
        {
            // This is the only place MainApplication is set, and ShowWindow reads it on every
            // click.
            MainApplication = initData.MainApplication;
        }

        public void Initialized()
        {
            // Do nothing
        }

        private void CreateToolStrips()
        {
            _toolStrips = new Collection<CommandStrip>();

            // The strip's large image is a clone of a freshly built ModuleImageBig.
            CommandStrip toolStrip = new CommandStrip
                                         {
                                             Header = Properties.Resources.CommentaryToolsCommandStripName,
                                             Image32 = new Image { Source = ModuleImageBig.Clone() },
                                             Name = "tbStrpCommentaryTools"
                                         };
            _toolStrips.Add(toolStrip);

            toolStrip.ToolGroupType = ToolGroupType.Tools;
            toolStrip.ToolGroups = new Collection<ToolGroup>();

            ToolGroup toolGroup = new ToolGroup {Name = Properties.Resources.CommentaryToolsGroupName};
            toolStrip.ToolGroups.Add(toolGroup);

            toolGroup.ToolItems = new Collection<CommandToolItem>();
            // The buttons appear in the order they are added: the editor first, then the import.
            toolGroup.ToolItems.Add(CreateToolItem(COMMENTARY_EDITOR_NAME, Properties.Resources.CommentaryEditorButtonHeader,
                                                   Properties.Resources.CommentaryEditorButtonTooltipText,
                                                   Properties.Resources.CommentaryEditor16, Properties.Resources.CommentaryEditor32,
                                                   CommentaryEditor_Click));
            toolGroup.ToolItems.Add(CreateToolItem(COMMENTARY_IMPORT_NAME, Properties.Resources.CommentaryImportButtonHeader,
                                                   Properties.Resources.CommentaryImportButtonTooltipText,
                                                   Properties.Resources.CommentaryImport16, Properties.Resources.CommentaryImport32,
                                                   CommentaryImport_Click));
        }

        private static CommandToolItem CreateToolItem(string uniqueName, string header, string toolTipText, System.Drawing.Bitmap image, System.Drawing.Bitmap largeImage, RoutedEventHandler click)
        {
            CommandToolItem toolItem = new CommandToolItem();

            toolItem.DynamicButtonDescription = new ToolButtonDefinition();
            // Both buttons share this fixed width of 50 and show the image above the text.
            toolItem.DynamicButtonDescription.Width = 50;
            toolItem.DynamicButtonDescription.ImagePosition = ButtonImagePosition.Top;
            toolItem.DynamicButtonDescription.PartVisibility = ButtonPartVisibility.ImageAndText;
            toolItem.DynamicButtonDescription.IsToggleable = false;
            toolItem.DynamicButtonDescription.Header = header;
            toolItem.ToolTipText = toolTipText;
            toolItem.DynamicButtonDescription.UniqueName = uniqueName;

            toolItem.DynamicButtonDescription.Image = new Image();
            // BeginInit and EndInit bracket the Source assignment, so the Image control finishes
            // initializing only after its source is set.
            toolItem.DynamicButtonDescription.Image.BeginInit();
            toolItem.DynamicButtonDescription.Image.Source = CommonFunctions.GetImage(image);
            toolItem.DynamicButtonDescription.Image.EndInit();

            toolItem.DynamicButtonDescription.LargeImage = new Image();
            toolItem.DynamicButtonDescription.LargeImage.BeginInit();
            toolItem.DynamicButtonDescription.LargeImage.Source = CommonFunctions.GetImage(largeImage);
            toolItem.DynamicButtonDescription.LargeImage.EndInit();

            // The (object, EventArgs) handlers fit RoutedEventHandler through delegate
            // contravariance, because RoutedEventArgs derives from EventArgs.
            toolItem.DynamicButtonDescription.Click = click;
            return toolItem;
        }

        /// <summary>
        /// Each click opens a new modal window; any exception is reported through the messenger.
        /// </summary>
        void CommentaryEditor_Click(object sender, EventArgs e)
        {
            // The lambda defers construction into ShowWindow's try block, so an exception thrown
            // by the window's constructor is caught and reported too.
            ShowWindow(() => new CommentaryEditor());
        }

        void CommentaryImport_Click(object sender, EventArgs e)
        {
            ShowWindow(() => new CommentaryImport());
        }

        private void ShowWindow(Func<Window> createWindow)
        {
            try
            {
                Window window = createWindow();
                // The owner must be set before ShowDialog; ShowDialog blocks until the window
                // closes.
                window.Owner = MainApplication;
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                // The module name labels the reported exception; nothing is rethrown, so the
                // host's click handling continues.
                MessengerInfoMessage.SendExceptionMessage(Properties.Resources.ModuleName, ex);
            }
        }
    }
}
