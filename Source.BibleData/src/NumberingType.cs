namespace Source.BibleData
{
  /// <summary>
  /// How a Bible numbers its chapters and verses; stored as a number in each Bible file.
  /// </summary>
  public enum NumberingType
  {
    Normal = 0,
    Arabic = 1,
  }
}
