using System;
using System.Linq;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Utility and extension methods for System.Object
    /// </summary>
    public class ObjectEx
    {
        public static readonly ObjectEx Empty = new ObjectEx();

        /// <summary>
        /// Combine key properties using 'xor'
        /// </summary>
        /// <remarks> Please note that NULL values are being ignored</remarks>
        public static int CombineHashCode(params object[] objarrProperty)
        {
            // Xor ignores order, so (a, b) and (b, a) hash the same. Two equal values cancel out,
            // and empty or all-null input gives 0.
            return objarrProperty.Where(item => (null != item)).Aggregate(0, (hash, item) => (hash ^ item.GetHashCode()));  
        }

        /// <summary>
        /// Delegates the equality check of 2 properties
        /// </summary>
        public static bool Equals<T1, T2>(T1 objValue1, T2 objValue2, Func<T1, T2, bool> fnEquals)
            where T1 : class
            where T2 : class
        {   
            // Both null gives true. Exactly one null gives false without calling fnEquals, so
            // fnEquals never receives null.
            return (objValue1 == objValue2) || ((null != objValue1) && (null != objValue2) && fnEquals(objValue1, objValue2));
        }
    }
}
