#region

using System.IO;
using System.Xml.Serialization;

#endregion

namespace Bible.Common.XML
{
    /// <summary>
    /// Saves objects to XML files and reads them back.
    /// </summary>
    public static class Serialization
    {
        public static T XmlDeserialize<T>(string fileName)
        {
            using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        /// <summary>
        /// Writes the object, creating the file's folder when it is missing.
        /// </summary>
        public static void XmlSerialize(object obj, string fileName)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            Directory.CreateDirectory(folder);
            using (FileStream stream = new FileStream(fileName, FileMode.Create, FileAccess.Write))
            {
                new XmlSerializer(obj.GetType()).Serialize(stream, obj);
            }
        }
    }
}
