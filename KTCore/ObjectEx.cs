using System.Collections.Generic;

namespace KTCore
{
    public static class ObjectEx
    {
        /// <summary>Adds every item to the collection, in order.</summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}
