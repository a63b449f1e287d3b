/*
 * Base node of the image tree that the panel displays and that is stored as XML. The XmlInclude
 * attributes let a collection typed as the base class hold Group and SourceFile items and read
 * them back as their own types. ItemType and IsSelected are written as attributes.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;
namespace Component.Images.Objects
{
    [Serializable]
    [XmlInclude(typeof(Group))]
    [XmlInclude(typeof(SourceFile))]
    public class BaseFileItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get; set;
        }

        [XmlAttributeAttribute]
        public ItemType ItemType
        {
            get; set;
        }

        private bool _isSelected;

        /// <summary>
        /// Gets or sets a value indicating whether IsSelected
        /// </summary>
        [XmlAttributeAttribute]
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                // Assigning the current value does nothing, so bound controls are not notified
                // again.
                if (!value.Equals(_isSelected))
                {
                    _isSelected = value;

                    // Update parent UI
                    OnPropertyChanged("IsSelected");
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            // Copied to a local first, so a handler removed between the check and the call cannot
            // cause a null reference.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

    }



}
