/*
 * Exposes the generated Resources strings through a bindable LocalizedStrings property that raises
 * PropertyChanged.
 */
using System.ComponentModel;

namespace Component.ResourceUpdates.Properties
{
    public class CustomResources : Resources, INotifyPropertyChanged
    {
        /// <summary>
        /// Static, so every CustomResources instance returns this same Resources object.
        /// </summary>
        private static Resources _strings = new Resources();

        public Resources LocalizedStrings
        {
            get { return _strings; }
            set 
            {
                OnPropertyChanged("LocalizedStrings");   
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Raised only when a listener is attached.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
