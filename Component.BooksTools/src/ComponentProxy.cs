/*
 * Builds one tool strip in the constructor, with one group holding two plain buttons, and exposes
 * it through ToolStrips. Initialize stores the host's main window, which later becomes the owner
 * of the windows the buttons open. Each click handler passes a factory to ShowWindow, which
 * creates the window only when clicked, shows it modally and reports any exception through the
 * messenger instead of letting it escape. Because the strip is built in the constructor,
 * ToolStrips is already filled before Initialize runs.
 */
using Bible.Common;
using Bible.Common.Actions;
using Bible.Module.Common.Plugin;
using Bible.Module.Common.Plugin.Commands;
using Component.BooksTools.DockPanel;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Component.BooksTools
{
    /// <summary>
    /// Plug-in entry point: two tool buttons, one opening the books editor and one the book
    /// import, each as a modal window.
    /// </summary>
    public class ComponentProxy : IPluginModule, IPluginInfo, IToolCommands
    {
        /// <summary>
        /// These names are set as UniqueName on the two buttons, so each button can be told apart
        /// by its name.
        /// </summary>
        private const string BOOKS_EDITOR_NAME = "booksEditor";
        private const string BOOKS_IMPORT_NAME = "booksImport";
        /// <summary>
        /// Filled once, by CreateToolStrips in the constructor, and returned as is by ToolStrips.
        /// </summary>
        private Collection<CommandStrip> _toolStrips = null;

        #region IPluginModule Members

        /// <summary>
        /// Set by Initialize and used as the windows' owner.
        /// </summary>
        private Window MainApplication { get; set; }

        public string ModuleName
        {
            get { return Properties.Resources.ModuleName; }
        }

        public string ModuleVersion
        {
            // Taken from the version of this assembly, so it follows the assembly's build
            // settings.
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
            get { return CommonFunctions.GetImage(Properties.Resources.BooksEditor16); }
        }

        public BitmapImage ModuleImageBig
        {
            get { return CommonFunctions.GetImage(Properties.Resources.BooksEditor32); }
        }

        public int LoadSequence
        {
            get { return 1000; }
        }

        public Collection<CommandStrip> ToolStrips
        {
            get { return _toolStrips; }
        }

        #endregion

        public ComponentProxy()
        {
            CreateToolStrips();
        }

        public void Closing()
        {
        }

        public void Initialize(PluginInitData initData)
        {
            // Kept for ShowWindow, which sets it as each window's Owner; a click before this runs
            // shows a window with no owner.
            MainApplication = initData.MainApplication;
        }

        public void Initialized()
        {
        }

        private void CreateToolStrips()
        {
            _toolStrips = new Collection<CommandStrip>();

            CommandStrip toolStrip = new CommandStrip
                                         {
                                             Header = Properties.Resources.BooksToolsCommandStripName,
                                             Image32 = new Image { Source = ModuleImageBig.Clone() },
                                             Name = "tbStrpBooksTools"
                                         };
            _toolStrips.Add(toolStrip);

            toolStrip.ToolGroupType = ToolGroupType.Tools;
            toolStrip.ToolGroups = new Collection<ToolGroup>();

            // The group gets the two buttons below, while the strip itself keeps a fixed name
            // rather than one from the constants.
            ToolGroup toolGroup = new ToolGroup {Name = Properties.Resources.BooksToolsGroupName};
            toolStrip.ToolGroups.Add(toolGroup);

            toolGroup.ToolItems = new Collection<CommandToolItem>();
            // The buttons are added in this order, so the editor button comes before the import
            // button in the group.
            toolGroup.ToolItems.Add(CreateToolItem(BOOKS_EDITOR_NAME, Properties.Resources.BooksEditorButtonHeader, Properties.Resources.BooksEditorButtonTooltipText,
                Properties.Resources.BooksEditor16, Properties.Resources.BooksEditor32, BooksEditor_Click));
            toolGroup.ToolItems.Add(CreateToolItem(BOOKS_IMPORT_NAME, Properties.Resources.BooksImportButtonHeader, Properties.Resources.BooksImportButtonTooltipText,
                Properties.Resources.BooksImport16, Properties.Resources.BooksImport32, BooksImport_Click));
        }

        /// <summary>
        /// Both buttons share one layout: 50 wide, image above the text and not toggleable. The two
        /// bitmaps become the small and large images through CommonFunctions.GetImage.
        /// </summary>
        private static CommandToolItem CreateToolItem(string uniqueName, string header, string toolTipText,
            System.Drawing.Bitmap image16, System.Drawing.Bitmap image32, RoutedEventHandler click)
        {
            CommandToolItem toolItem = new CommandToolItem();

            toolItem.DynamicButtonDescription = new ToolButtonDefinition();
            toolItem.DynamicButtonDescription.Width = 50;
            toolItem.DynamicButtonDescription.ImagePosition = ButtonImagePosition.Top;
            toolItem.DynamicButtonDescription.PartVisibility = ButtonPartVisibility.ImageAndText;
            // The button is not toggleable, so the click handlers open a window without reading
            // any checked state.
            toolItem.DynamicButtonDescription.IsToggleable = false;
            toolItem.DynamicButtonDescription.Header = header;
            toolItem.ToolTipText = toolTipText;
            toolItem.DynamicButtonDescription.UniqueName = uniqueName;

            toolItem.DynamicButtonDescription.Image = new Image();
            // BeginInit and EndInit bracket the Source assignment so the Image takes it as one
            // initialisation.
            toolItem.DynamicButtonDescription.Image.BeginInit();
            toolItem.DynamicButtonDescription.Image.Source = CommonFunctions.GetImage(image16);
            toolItem.DynamicButtonDescription.Image.EndInit();

            toolItem.DynamicButtonDescription.LargeImage = new Image();
            toolItem.DynamicButtonDescription.LargeImage.BeginInit();
            toolItem.DynamicButtonDescription.LargeImage.Source = CommonFunctions.GetImage(image32);
            toolItem.DynamicButtonDescription.LargeImage.EndInit();

            toolItem.DynamicButtonDescription.Click = click;
            return toolItem;
        }

        private void BooksEditor_Click(object sender, RoutedEventArgs e)
        {
            // The lambda defers construction to ShowWindow, so an exception thrown by the window's
            // constructor is caught there too.
            ShowWindow(() => new BooksEditor());
        }

        private void BooksImport_Click(object sender, RoutedEventArgs e)
        {
            ShowWindow(() => new BooksImport());
        }

        /// <summary>
        /// Creates and shows the window modally; a failure is reported instead of reaching the host.
        /// </summary>
        private void ShowWindow(Func<Window> createWindow)
        {
            try
            {
                Window window = createWindow();
                // Owner ties the dialog to the main window; it stays null if Initialize has not
                // run.
                window.Owner = MainApplication;
                // ShowDialog blocks until the window closes, so the click handler returns only
                // after that.
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                // Any exception, whether from building the window or while it is open, is reported
                // under the module name and goes no further.
                MessengerInfoMessage.SendExceptionMessage(Properties.Resources.ModuleName, ex);
            }
        }
    }
}
