/*
 * A piece of verse text tagged with its TextPartType; settable properties and an empty constructor
 * suit serialization.
 */
using System;

namespace Source.BibleData
{
  [Serializable]
  public class TextPart
  {
    public string Text { get; set; }
    public TextPartType TextType { get; set; }

    public TextPart()
    {
    }

    public TextPart(string text, TextPartType textType) : this()
    {
      this.Text = text;
      this.TextType = textType;
    }
  }
}
