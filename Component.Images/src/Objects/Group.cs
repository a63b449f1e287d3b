/*
 * Folder node of the image tree, holding child items that are either further groups or source
 * files. ChildGroups is created in the constructor, so a new group can take children at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
namespace Component.Images.Objects
{
    [Serializable]
    public class Group : BaseFileItem
    {
        public Group()
        {
            ChildGroups = new Collection<BaseFileItem>();
        }

        public Collection<BaseFileItem> ChildGroups
        {
            get; set;
        }


        private bool _isExpanded;
        /// <summary>
        /// Gets or sets a value indicating whether IsExpanded
        /// </summary>
        [XmlAttributeAttribute]
        public bool IsExpanded
        {
            get
            {
                return _isExpanded;
            }
            set
            {
                if (!value.Equals(_isExpanded))
                {
                    _isExpanded = value;

                    // Update parent UI
                    OnPropertyChanged("IsExpanded");
                }
            }
        }

        /// <summary>
        /// Gets a list of items sorted by UI needs.
        /// </summary>
        [XmlIgnore]
        public IEnumerable<BaseFileItem> ReadOnlySortedChildItems
        {
            get
            {
                // Builds a new sequence on each read by sorting the children on ItemType, in the
                // enum order Folder, Drawing, Picture, Map. The XML serializer skips this
                // property, so only ChildGroups is stored.
                return ChildGroups.OrderBy(i => i.ItemType).AsParallel();
            }
        }


    }



}
