using System.Collections.Generic;

namespace LORVIVIO.Base.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds the items to the end of the list.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="list"></param>
        /// <param name="items"></param>
        public static void AddRange<T>(this IList<T> list, IEnumerable<T> items)
        {
            // Items go through IList.Add one at a time. A null items throws when the loop starts
            // enumerating it.
            foreach (T item in items)
            {
                list.Add(item);
            }
        }
    }
} // LORVIVIO.Base.Extensions namespace
