using System;

namespace Source.BibleData
{
  /// <summary>
  /// A named group of books of one Bible (e.g. a testament); books join it through
  /// BibleBook.GroupTypeName.
  /// </summary>
  [Serializable]
  public class BibleBookGroup
  {
    /// <summary>Group type of the books of the Old Testament.</summary>
    public const string OldTestamentGroupTypeName = "OT";

    /// <summary>Group type of the books of the New Testament.</summary>
    public const string NewTestamentGroupTypeName = "NT";

    /// <summary>Group type of the apocryphal books.</summary>
    public const string ApocryphaGroupTypeName = "AP";

    public BibleBookGroup()
    {
    }

    public BibleBookGroup(string name, string typeName)
    {
      this.Name = name;
      this.TypeName = typeName;
    }

    /// <summary>The name shown for the group.</summary>
    public string Name { get; set; }

    /// <summary>The type that the books of the group carry; unique within a Bible.</summary>
    public string TypeName { get; set; }
  }
}
