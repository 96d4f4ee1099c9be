using System;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Provides System.Collections.Generic.List extended methods.
    /// </summary>
    public static class System_Collections_Generic_List
    {
        /// <summary>
        /// Moves all elements in the List that match the conditions defined by the predicate into a new List.
        /// </summary>
        /// <typeparam name="T">The type of elements in the list.</typeparam>
        /// <param name="list">The list to operate on.</param>
        /// <param name="predicate">The delegate that defines the conditions of the elements to remove.</param>
        public static List<T> MoveAll<T>(this List<T> list, Predicate<T> predicate)
        {
            List<T> result = new List<T>();
            // RemoveAll calls the predicate once per element in order, so matches keep their
            // original order in the result and leave the source list.
            list.RemoveAll(item =>
            {
                if (predicate(item))
                {
                    result.Add(item);
                    return true;
                }
                return false;
            });
            return result;
        }
    }
}
