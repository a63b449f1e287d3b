/*
 * Exposes one shared Resources instance for binding through LocalizedStrings. Its setter stores
 * nothing and only raises PropertyChanged, so any assignment makes bindings reread the same
 * strings.
 */
using System.ComponentModel;
using System.Resources;

namespace Component.Images.Properties
{
    public class CustomResources : Resources, INotifyPropertyChanged
    {
        private static Resources _strings = new Resources();
        public Resources LocalizedStrings
        {
            get { return _strings; }
            set { OnPropertyChanged("LocalizedStrings"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
