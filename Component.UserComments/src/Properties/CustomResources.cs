namespace Component.UserComments.Properties {
    using System.ComponentModel;

    /// <summary>
    /// Class to allow usage of Custom Resources via binding.
    /// </summary>
    public class CustomResources : Resources, INotifyPropertyChanged {
        /// <summary>
        /// One static Resources instance is shared by every CustomResources object.
        /// </summary>
        private static Resources _strings = new Resources();

        /// <summary>
        /// Gets Localized Strings
        /// </summary>
        public Resources LocalizedStrings {
            get {
                return _strings;
            }
            // The assigned value is discarded. Setting the property only raises PropertyChanged,
            // so bindings re-read the strings, for example after Resources.Culture changes.
            set {
                OnPropertyChanged(nameof(LocalizedStrings));
            }
        }

        /// <summary>
        /// Initializes a new instance of the CustomResources class.
        /// </summary>
        public CustomResources()
        {
        }

        /// <summary>
        /// Event handler of INotifyPropertyChanged interface
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
