using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;


namespace Torritix.Obviria.FrameworkCore.ObjectExtension
{
    /// <summary>
    /// Provides System.Collections.Generic.IDictionary extended methods.
    /// </summary>
    public static class System_Collections_Generic_IDictionary
    {
        /// <summary>
        /// Gets the value associated with the specified key, or create a new value and add it to the dictionary in a thread-safe manner.
        /// </summary>
        /// <typeparam name="TKey">The type of keys in this dictionary.</typeparam>
        /// <typeparam name="TValue">The type of values in this dictionary.</typeparam>
        /// <param name="objDict">The dictionary.</param>
        /// <param name="varKey">The key of the value to get or add.</param>
        /// <param name="fnCreate">The delegate used to create a new value.</param>
        /// <returns>The value associated with the given key or a newly created value.</returns>
        public static TValue EnsuredGetSafe<TKey, TValue>(this IDictionary<TKey, TValue> objDict, TKey varKey, System.Func<TValue> fnCreate)
        {
            // Every caller must lock the same SyncRoot for this to exclude concurrent writers; the
            // cast throws if the dictionary does not implement ICollection.
            lock (((ICollection)objDict).SyncRoot)
            {
                TValue varValue;
                if (!objDict.TryGetValue(varKey, out varValue))
                {
                    // fnCreate runs inside the lock, so a slow or re-entrant factory holds every
                    // other caller of this method on the dictionary.
                    varValue = fnCreate();
                    objDict.Add(varKey, varValue);
                }
                return varValue;
            }
        }


        /// <summary>
        /// Gets the value associated with the specified key if it is null or of the requested type.
        /// </summary>
        /// <typeparam name="TKey">The type of keys in this dictionary.</typeparam>
        /// <typeparam name="TValue">The type of values in this dictionary.</typeparam>
        /// <typeparam name="TResult">The type of the value to get.</typeparam>
        /// <param name="objDict">The dictionary.</param>
        /// <param name="varKey">The key of the value to get.</param>
        /// <param name="varValue">The value associated with the given key, or the default value.</param>
        /// <returns>True if the key is present and its value is null or of the requested type; otherwise, false.</returns>
        public static bool TryGetValue<TKey, TValue, TResult>(this IDictionary<TKey, TValue> objDict, TKey varKey, out TResult varValue)
            where TResult : TValue
        {
            TValue varBaseValue;
            if (objDict.TryGetValue(varKey, out varBaseValue))
            {
                // A stored null passes only for a TResult that can hold null; for a value-type
                // TResult it gives false.
                if (varBaseValue is TResult || (varBaseValue == null && default(TResult) == null))
                {
                    varValue = (TResult)varBaseValue;
                    return true;
                }
            }
            varValue = default(TResult);
            return false;
        }

        /// <summary>
        /// Gets the value of specified key in the dictionary, or the given default value if the key does not present in the dictionary.
        /// </summary>
        /// <typeparam name="TKey">The type of keys in this dictionary.</typeparam>
        /// <typeparam name="TValue">The type of values in this dictionary.</typeparam>
        /// <param name="objDict">The dictionary.</param>
        /// <param name="varKey">The key of the value to get.</param>
        /// <param name="varDefault">The value to return when the key is not found.</param>
        /// <returns>The value associated with the given key or the default value.</returns>
        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> objDict, TKey varKey, TValue varDefault)
        {
            TValue varValue;
            if (objDict.TryGetValue(varKey, out varValue))
            {
                return varValue;
            }
            else
            {
                return varDefault;
            }
        }

        /// <summary>
        /// Gets the value of specified key in the dictionary, or create a new value and add it to the dictionary if the value does not present in the dictionary.
        /// </summary>
        /// <typeparam name="TKey">The type of keys in this dictionary.</typeparam>
        /// <typeparam name="TValue">The type of values in this dictionary.</typeparam>
        /// <param name="objDict">The dictionary.</param>
        /// <param name="varKey">The key of the value to get or add.</param>
        /// <param name="fnCreate">The delegate used to create a new value.</param>
        /// <returns>The value associated with the given key or a newly created value.</returns>
        public static TValue EnsuredGet<TKey, TValue>(this IDictionary<TKey, TValue> objDict, TKey varKey, System.Func<TValue> fnCreate)
        {
            TValue varValue;
            if (!objDict.TryGetValue(varKey, out varValue))
            {
                // Not synchronised: a concurrent add between the lookup and Add makes Add throw
                // ArgumentException.
                objDict.Add(varKey, varValue = fnCreate());
            }
            return varValue;
        }

        /// <summary>
        /// Wraps the specified dictionary as a newly created read-only dictionary.
        /// </summary>
        /// <typeparam name="TKey">The type of keys in this dictionary.</typeparam>
        /// <typeparam name="TValue">The type of values in this dictionary.</typeparam>
        /// <param name="objDict">The dictionary.</param>
        /// <returns>The read-only dictionary.</returns>
        public static ReadOnlyDictionary<TKey, TValue> AsReadOnly<TKey, TValue>(this IDictionary<TKey, TValue> objDict)
        {
            // The wrapper is a live view; later changes to objDict show through it.
            return new ReadOnlyDictionary<TKey, TValue>(objDict);
        }

    }
}
