/*
 * Sorts an observable collection in place. An item that differs from a sorted copy at the cursor
 * is removed and reinserted at its last index in that copy, and the cursor advances only once the
 * two positions hold equal items.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace PBV8015.Extensions
{
    internal static class ObservableExtension
    {
        public static void Sort<T>(this ObservableCollection<T> observable) where T : IComparable<T>
        {
            var sorted = observable.OrderBy(x => x).ToList();

            int ptr = 0;
            while (ptr < sorted.Count())
            {
                if (!observable[ptr].Equals(sorted[ptr]))
                {
                    T t = observable[ptr];
                    observable.RemoveAt(ptr);
                    observable.Insert(sorted.LastIndexOf(t), t);
                }
                else
                {
                    ptr++;
                }
            }
        }
    }
}
