  /*
   * Sorts the list in place into ascending order by bubble sort, moving each larger element one
   * slot right; every element must implement non-generic IComparable.
   */
  using System;
using System.Collections.Generic;

namespace Component.BibleManager.Data
{
  public static class ListExtension
  {
    public static void BubbleSort<T>(this IList<T> o)
    {
      for (int i = o.Count - 1; i >= 0; i--)
      {
        for (int j = 1; j <= i; j++)
        {
          T left = o[j - 1];
          T right = o[j];
          if (((IComparable)left).CompareTo(right) > 0)
          {
            o.RemoveAt(j - 1);
            o.Insert(j, left);
          }
        }
      }

    }
  }
}
