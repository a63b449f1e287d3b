/*
 * Models one bookmark tree node whose name and image raise PropertyChanged when set, so bound
 * views refresh, while the node type is fixed at construction.
 */
namespace Component.Bookmarks.Data {
    public class BookmarkBase : System.ComponentModel.INotifyPropertyChanged {
        public string _name;
        public System.Windows.Media.ImageSource _image;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public BookmarkNodeType NodeType { get; private set; }

        public string Name {
            get { return _name; }
            // Notifies on every assignment, even when the value is unchanged; writing _name
            // directly skips notification.
            set {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        public System.Windows.Media.ImageSource Image {
            get { return _image; }
            set {
                _image = value;
                OnPropertyChanged("Image");
            }
        }

        /// <summary>
        /// The collection instance never changes, so additions and removals are reported by the
        /// collection itself, not by PropertyChanged.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<BookmarkBase> Children { get; private set; }

        public BookmarkBase(BookmarkNodeType nodeType) {
            Children = new System.Collections.ObjectModel.ObservableCollection<BookmarkBase>();
            NodeType = nodeType;
        }

        protected void OnPropertyChanged(string name) {
            // A local copy keeps a handler removed after the null check from causing a null call.
            var handler = PropertyChanged;

            if(handler != null)
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(name));
        }
    }
}
