  using System;
using System.Collections.Generic;

namespace Component.BibleManager.Data
{
  public static class ListExtension
  {
    /// <summary>
    /// Sorts in place, ascending; every element must implement IComparable or the cast throws.
    /// </summary>
    public static void BubbleSort<T>(this IList<T> o)
    {
      for (int i = o.Count - 1; i >= 0; i--)
      {
        for (int j = 1; j <= i; j++)
        {
          T o1 = o[j - 1];
          T o2 = o[j];
          if (((IComparable)o1).CompareTo(o2) > 0)
          {
            o.RemoveAt(j - 1);
            o.Insert(j, o1);
          }
        }
      }

    }
  }
}
