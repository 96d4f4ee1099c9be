using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Provides System.Collections.Generic.IList extended methods.
    /// </summary>
    public static class System_Collections_Generic_IList
    {
        /// <summary>
        /// Shuffles elements in the specified list and return the result.
        /// </summary>
        /// <typeparam name="T">The type of elements in the list.</typeparam>
        /// <param name="objList">The list to shuffle.</param>
        /// <returns>The shuffled list.</returns>
        public static IList<T> Shuffle<T>(this IList<T> objList)
        {
            Random objRandom = new Random();
            // Works on a copy, so the input list is left unchanged.
            var objShuffled = new List<T>(objList);
            // Fisher-Yates: each position swaps with a random index from 0 to iN inclusive, giving
            // every order equal odds.
            for (int iN = objShuffled.Count - 1; iN > 0; iN--)
            {
                int iRandom = objRandom.Next(iN + 1);
                T varValue = objShuffled[iRandom];
                objShuffled[iRandom] = objShuffled[iN];
                objShuffled[iN] = varValue;
            }
            return objShuffled;
        }

        /// <summary>
        /// Swaps elements specified by the given element indices.
        /// </summary>
        /// <typeparam name="T">The type of elements in the list.</typeparam>
        /// <param name="objList">The list to swap its element.</param>
        /// <param name="iIndex1">The 1st element index.</param>
        /// <param name="iIndex2">The 2nd element index.</param>
        public static void Swap<T>(this IList<T> objList, int iIndex1, int iIndex2)
        {
            T varTemp = objList[iIndex1];
            objList[iIndex1] = objList[iIndex2];
            objList[iIndex2] = varTemp;
        }

        /// <summary>
        /// Bresenham-grouping elements in a list.
        /// </summary>
        /// <typeparam name="T">The type of elements in the list.</typeparam>
        /// <param name="objValue">The list to extract elements from.</param>
        /// <param name="iGroupCount">The number of gropus to extract.</param>
        /// <returns>The sub-lists extracted in Bresenham-grouping.</returns>
        public static IEnumerable<IList<T>> BresenhamGroup<T>(this IList<T> objValue, int iGroupCount)
        {
            if (iGroupCount > 0)
            {
                int iItemCount = objValue.Count;
                int iError = 0;
                // A Bresenham line over the item indices: each item adds iGroupCount-1 to the
                // error, and a group closes once twice the error reaches the item count less one.
                // The last item always stays in the final group. For 10 items and 3 groups the
                // groups hold 3, 4 and 3 items.
                int iDeltaError = iGroupCount - 1;
                List<T> objGroup = new List<T>();
                for (int iI = 0; iI < iItemCount; iI++)
                {
                    objGroup.Add(objValue[iI]);
                    iError += iDeltaError;

                    if (iI < iItemCount - 1 && (iError << 1) >= iItemCount - 1)
                    {
                        yield return objGroup;
                        iError -= iItemCount - 1;
                        objGroup = new List<T>();
                    }
                }
                // The final group is returned even when empty, so an empty list yields one empty
                // group, and iGroupCount 0 or less yields nothing.
                yield return objGroup;
            }
        }

        /// <summary>
        /// Get similar elements in a list.
        /// </summary>
        /// <typeparam name="T">The type of elements in the list.</typeparam>
        /// <param name="objValue">The list to extract elements from.</param>
        /// <param name="iGroupCount">The number of gropus to extract.</param>
        /// <returns>The sub-lists extracted withi similar element count.</returns>
        public static IEnumerable<IList<T>> SimilarGroup<T>(this IList<T> objValue, int iGroupCount)
        {
            if (iGroupCount > 0)
            {
                int iItemCount = objValue.Count;
                // The first remainder groups take one extra item. For 10 items and 3 groups the
                // groups hold 4, 3 and 3 items.
                int iItemInGroup = iItemCount / iGroupCount;
                int iError = iItemCount % iGroupCount;
                List<T> objGroup = new List<T>();
                for (int iI = 0; iI < iItemCount; iI++)
                {
                    if (objGroup.Count == iItemInGroup)
                    {
                        if (iError > 0)
                        {
                            iError--;
                            objGroup.Add(objValue[iI]);

                            yield return objGroup;
                            objGroup = new List<T>();
                            continue;
                        }
                        else
                        {
                            yield return objGroup;
                            objGroup = new List<T>();
                        }
                    }

                    objGroup.Add(objValue[iI]);
                }
                // With fewer items than groups, each item becomes its own group, so fewer than
                // iGroupCount groups are yielded.
                yield return objGroup;
            }
        }

    }
}
