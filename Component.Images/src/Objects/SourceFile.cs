/*
 * Leaf node of the image tree, holding one image file's location and description.
 */
using System;
using System.Xml.Serialization;
namespace Component.Images.Objects
{
    [Serializable]
    public class SourceFile : BaseFileItem
    {
        public string FileLocation
        {
            get; set;
        }

        public string Description
        {
            get; set;
        }
    }
}
