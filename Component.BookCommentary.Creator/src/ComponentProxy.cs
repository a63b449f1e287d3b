/*
 * Registers the book commentary creator as a plugin module. It supplies name, version, author,
 * description and icons from resources, and builds one command strip holding one tool group with
 * one button. The strip is built in the constructor, so ToolStrips is filled as soon as the object
 * exists. Initialize only stores the host's main window. That window becomes the owner of the
 * dialog the button opens. Clicking the button shows the CommentaryCreator window modally, and any
 * exception is passed to the messenger instead of reaching the host.
 */
using Bible.Common;
using Bible.Common.Actions;
using Bible.Module.Common.Plugin;
using Bible.Module.Common.Plugin.Commands;
using Component.BookCommentary.Creator.DockPanel;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace Component.BookCommentary.Creator
{
    public class ComponentProxy : IPluginModule, IPluginInfo, IToolCommands
    {
        /// <summary>
        /// Used as the UniqueName of the single tool button built in CreateToolStrips.
        /// </summary>
        private const string COMMENTARY_CREATOR_NAME = "commentaryCreator";
        /// <summary>
        /// Stays null until CreateToolStrips runs from the constructor, so ToolStrips never returns
        /// null on a constructed instance.
        /// </summary>
        private Collection<CommandStrip> _toolStrips = null;

        #region IPluginModule Members

        /// <summary>
        /// Set only in Initialize. It becomes the Owner of each creator dialog, so before
        /// Initialize runs the dialog gets a null owner.
        /// </summary>
        private Window MainApplication { get; set; }

        public string ModuleName
        {
            get { return Properties.Resources.ModuleName; }
        }

        public string ModuleVersion
        {
            // Read from the assembly metadata on every call, so it always matches the loaded
            // module build.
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
            get { return CommonFunctions.GetImage(Properties.Resources.BooksCommentCreator16); }
        }

        public BitmapImage ModuleImageBig
        {
            get { return CommonFunctions.GetImage(Properties.Resources.BooksCommentCreator32); }
        }

        public int LoadSequence
        {
            // Fixed value reported to the host; how it orders this module against others is
            // decided by the host.
            get { return 1000; }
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
            CreateToolStrips();
        }

        public void Closing()
        {
        }

        public void Initialize(PluginInitData initData)
        {
            MainApplication = initData.MainApplication;
        }

        public void Initialized()
        {
            // Do nothing
        }

        /// <summary>
        /// Builds the hierarchy strip → group → item, creating each collection before anything is
        /// added to it. The result is one strip, one group and one button.
        /// </summary>
        private void CreateToolStrips()
        {
            _toolStrips = new Collection<CommandStrip>();

            // The strip's 32-pixel icon is a clone of the module's large image.
            CommandStrip toolStrip = new CommandStrip
                                         {
                                             Header = Properties.Resources.BooksToolsCommandStripName,
                                             Image32 = new Image { Source = ModuleImageBig.Clone() },
                                             Name = "tbStrpBibleTools"
                                         };
            _toolStrips.Add(toolStrip);

            toolStrip.ToolGroupType = ToolGroupType.Tools;
            toolStrip.ToolGroups = new Collection<ToolGroup>();

            ToolGroup toolGroup = new ToolGroup {Name = Properties.Resources.BooksToolsGroupName};
            toolStrip.ToolGroups.Add(toolGroup);

            // The group's item collection must exist before the button is added at the end of this
            // method.
            toolGroup.ToolItems = new Collection<CommandToolItem>();
            // Add Commentary Creator Tool
            CommandToolItem toolItem = new CommandToolItem();

            toolItem.DynamicButtonDescription = new ToolButtonDefinition();
            // The button is 50 wide, shows its image above its text and is a plain push button,
            // not a toggle.
            toolItem.DynamicButtonDescription.Width = 50;
            toolItem.DynamicButtonDescription.ImagePosition = ButtonImagePosition.Top;
            toolItem.DynamicButtonDescription.PartVisibility = ButtonPartVisibility.ImageAndText;
            toolItem.DynamicButtonDescription.IsToggleable = false;
            toolItem.DynamicButtonDescription.Header = Properties.Resources.BooksConverterButtonHeader;
            toolItem.ToolTipText = Properties.Resources.BooksConverterButtonTooltipText;
            toolItem.DynamicButtonDescription.UniqueName = COMMENTARY_CREATOR_NAME;
            
            toolItem.DynamicButtonDescription.Image = new Image();
            // BeginInit/EndInit bracket the Source assignment so the Image is initialized in one
            // batch. The large image below follows the same pattern.
            toolItem.DynamicButtonDescription.Image.BeginInit();
            toolItem.DynamicButtonDescription.Image.Source = CommonFunctions.GetImage(Properties.Resources.BooksCommentCreator16);
            toolItem.DynamicButtonDescription.Image.EndInit();

            toolItem.DynamicButtonDescription.LargeImage = new Image();
            toolItem.DynamicButtonDescription.LargeImage.BeginInit();
            toolItem.DynamicButtonDescription.LargeImage.Source = CommonFunctions.GetImage(Properties.Resources.BooksCommentCreator32);
            toolItem.DynamicButtonDescription.LargeImage.EndInit();

            // The only action this module registers; all of its work starts from this click.
            toolItem.DynamicButtonDescription.Click = new RoutedEventHandler(CommentaryCreator_Click);

            toolGroup.ToolItems.Add(toolItem);
        }

        void CommentaryCreator_Click(object sender, EventArgs e)
        {
            try
            {
                CommentaryCreator wndCreator = new CommentaryCreator();
                wndCreator.Owner = MainApplication;
                // ShowDialog blocks until the user closes the creator window, so the whole import
                // happens while this call waits.
                wndCreator.ShowDialog();
            }
            catch (Exception ex)
            {
                // Failures while building or showing the dialog are reported under the module
                // name. This includes the book lookup in its constructor.
                MessengerInfoMessage.SendExceptionMessage(Properties.Resources.ModuleName, ex);
            }
        }
    }
}
