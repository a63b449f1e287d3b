using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Bible.Common;
using Bible.Module.Common.Plugin.Configuration;
using Component.BibleManager.Data;
using Source.BibleData;

namespace Component.BibleManager.Forms
{
    /// <summary>
    /// Configuration page for choosing the translations to show: Bibles are dragged between the
    /// available and the selected list, and within the selected one to set the leading translation.
    /// </summary>
    public partial class TranslationSelection : UserControl, IConfigurationPage
    {
        #region Members
        Configuration _configuration;
        TranslationSelectionMainModel _mainModel;
        #endregion Members


        #region Constructors
        /// <param name="configuration">The plug-in's configuration, which keeps the choice.</param>
        public TranslationSelection( Configuration configuration )
        {
            InitializeComponent();
            _configuration = configuration;
        }
        #endregion Constructors


        #region IConfigurationPage Members
        public string ConfigurationTitle
        {
            get { return Properties.Resources.TranslationSelectionTitle; }
        }

        public string ShortcutButtonName
        {
            get { return Properties.Resources.TranslationSelectionButtonName; }
        }

        public string HelpInformation
        {
            get { return Properties.Resources.TranslationSelectionHelpText; }
        }

        public ImageSource HelpImage
        {
            get { return CommonFunctions.GetImage( Properties.Resources.Book32 ); }
        }

        /// <summary>
        /// Nothing is kept; the page reads the published choice again when it is shown next.
        /// </summary>
        public void ConfigurationCancelled()
        {
        }

        public void ConfigurationAccept()
        {
            ConfigurationApply();
        }

        public void ConfigurationApply()
        {
            _configuration.SetSelectedBibles( _mainModel.SelectedBibles );
        }
        #endregion IConfigurationPage Members


        #region Events
        /// <summary>
        /// Each time the page is shown it starts from the published choice.
        /// </summary>
        private void UserControl_Loaded( object sender, RoutedEventArgs e )
        {
            _mainModel = new TranslationSelectionMainModel();
            Collection<BibleInfo> selected = BibleInfo.GetSelectedBibles();
            foreach( BibleInfo bible in selected )
            {
                _mainModel.SelectedBibles.Add( bible );
            }

            foreach( BibleInfo bible in ( BibleInfo.FindAvailableBibles() ?? new Collection<BibleInfo>() ).Where( b => !selected.Contains( b ) ) )
            {
                _mainModel.AvailableBibles.Add( bible );
            }

            this.DataContext = _mainModel;
        }
        #endregion Events
    }
}
