using System;
using System.Text;
using System.Collections.Concurrent;

using static System.Diagnostics.Debug;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Utility methods useful for accessing and storing type level metadata
    /// </summary>
    public class TypeData
    {
        /// <summary>
        /// String keys and integer indexes are separate stores. A value stored under one is never
        /// visible through the other.
        /// </summary>
        private readonly ConcurrentDictionary<string, object> _KeyToValueDict = new ConcurrentDictionary<string, object>();

        private readonly object _ValueArraySync = new object();
        /// <summary>
        /// Starts empty and grows only through EnsuredGetSafe(int). The index indexers never resize
        /// it.
        /// </summary>
        private object[] _ValueArray = new object[0];

        /// <summary>
        /// Ensures data with the given custom key is available.
        /// If data for the given key does not exist it will be created using the specified create method.
        /// </summary>
        /// <param name="strKey">Identifier for the data for a given type</param>
        /// <param name="fnCreate">Method to be used to create the data if one does not exist for a given key</param>
        /// <returns>Data associated with the given key</returns>
        public object EnsuredGetSafe(string strKey, Func<object> fnCreate)
        {
            // Under contention GetOrAdd may run fnCreate more than once. Only one result is
            // stored, and every caller gets that one.
            return _KeyToValueDict.GetOrAdd(strKey, key => fnCreate());
        }

        /// <summary>
        /// Given a custom key obtain data associated with it
        /// </summary>
        public bool TryGetValue(string strKey, out object objValue)
        {
            return _KeyToValueDict.TryGetValue(strKey, out objValue);
        }

        /// <summary>
        /// Check if TypeData exists for the given key
        /// </summary>
        public bool Contains(string strKey)
        {
            return _KeyToValueDict.ContainsKey(strKey);
        }

        /// <summary>
        /// Ensures data with the given index is available.
        /// If data for the given key does not exist it will be created using the specified create method.
        /// </summary>
        /// <param name="eIndex">Identifier for the data for a given type</param>
        /// <param name="fnCreate">Method to be used to create the data if one does not exist for a given key</param>
        /// <returns>Data associated with the given key</returns>
        /// <remarks>
        /// The usage of the method for concurrent operations is not advised as modifications of the underlying data structures are not thread-safe
        /// and are likely to cause the metadata corruption (x.f. in the below code it is assumed that _x references a latest array of objects which may be modified while in use)
        /// _x->val0, val1, val4, val5, ... , val1000 [NULL]
        /// </remarks>
        public object EnsuredGetSafe(TypeDataIndex eIndex, Func<object> fnCreate)
        {
            // Enum values are used directly as array slots, so a member valued 1000 grows the
            // array to 1001 entries.
            return EnsuredGetSafe((int)eIndex, fnCreate);
        }

        /// <summary>
        /// Ensures data with the given index is available.
        /// If data for the given key does not exist it will be created using the specified create method.
        /// </summary>
        /// <param name="iIndex">Identifier for the data for a given type</param>
        /// <param name="fnCreate">Method to be used to create the data if one does not exist for a given key</param>
        /// <returns>Data associated with the given key</returns>
        /// <remarks>
        /// The usage of the method for concurrent operations is not advised as modifications of the underlying data structures are not thread-safe
        /// and are likely to cause the metadata corruption (x.f. in the below code it is assumed that _x references a latest array of objects which may be modified while in use)
        /// _x->val0, val1, val4, val5, ... , val1000 [NULL]
        /// </remarks>
        public object EnsuredGetSafe(int iIndex, Func<object> fnCreate)
        {
            object objResult;

            // Fast path without the lock for slots that already exist. A negative index passes
            // this test and throws IndexOutOfRangeException.
            if (iIndex < _ValueArray.Length)
            {
                if (null == (objResult = _ValueArray[iIndex]))
                {
                    lock (_ValueArraySync)
                    {
                        // Re-checked under the lock because another thread may have filled the
                        // slot between the first check and acquiring the lock.
                        if (null == (objResult = _ValueArray[iIndex]))
                        {
                            // fnCreate runs while holding the lock, so all index-based creations
                            // are serialized. If it returns null, the slot stays empty and the
                            // next call runs fnCreate again.
                            objResult = fnCreate();
                            _ValueArray[iIndex] = objResult;
                        }
                    }
                }
            }
            else
            {
                lock (_ValueArraySync)
                {
                    // Re-checked because another thread may have grown the array while this one
                    // waited for the lock.
                    if (iIndex >= _ValueArray.Length)
                    {
                        // Grows to exactly iIndex + 1. E.g. length 3 and index 10 give length 11,
                        // with slots 3 to 9 left null.
                        object[] objarrNewData = new object[iIndex + 1];
                        Array.Copy(_ValueArray, 0, objarrNewData, 0, _ValueArray.Length);
                        // The reference is swapped only after the copy completes.
                        _ValueArray = objarrNewData;
                    }

                    if (null == (objResult = _ValueArray[iIndex]))
                    {
                        objResult = fnCreate();
                        _ValueArray[iIndex] = objResult;
                    }
                }
            }

            return objResult;
        }

        /// <summary>
        /// Check whether TypeData has the requested index overriden.
        /// </summary>
        /// <param name="eIndex">TypeDataIndex enum</param>
        /// <returns>True when the index is overriden (contains the value specified), False otherwise</returns>
        public bool Contains(TypeDataIndex eIndex)
        {
            return Contains((int)eIndex);
        }

        /// <summary>
        /// Check whether TypeData has the requested index overriden.
        /// </summary>
        /// <param name="iIndex">index to test</param>
        /// <returns>True when the index is overriden (contains the value specified), False otherwise</returns>
        public bool Contains(int iIndex)
        {
            // False for an index past the end or an unfilled slot. iIndex must not be negative.
            return iIndex < _ValueArray.Length && null != _ValueArray[iIndex];
        }

        /// <summary>
        /// Get or set data by given custom key
        /// </summary>
        public object this[string strKey]
        {
            get
            {
                //// NOTE: If 'key' not found it throws KeyNotFoundException
                return _KeyToValueDict[strKey];
            }
            set
            {
                // Overwrites unconditionally, unlike EnsuredGetSafe, which keeps an existing
                // value.
                _KeyToValueDict[strKey] = value;
            }
        }

        /// <summary>
        /// Get or set data by given index.
        /// </summary>
        public object this[TypeDataIndex eIndex]
        {
            get
            {
                // Does not grow the array. An index beyond the current length throws, for get and
                // for set alike.
                return _ValueArray[(int)eIndex];
            }
            set
            {
                // Under the lock that EnsuredGetSafe grows the array with, so the value is not
                // written to an array that is being replaced.
                lock (_ValueArraySync)
                {
                    _ValueArray[(int)eIndex] = value;
                }
            }
        }

        /// <summary>
        /// Get or set data by given custom index.
        /// Simple index based access. This is slightly faster and recommended if the custom key denotes an operation performed on a type.
        /// </summary>
        public object this[int iIndex]
        {
            get
            {
                // Same bounds rule: fill the slot with EnsuredGetSafe first, or the access throws
                // IndexOutOfRangeException.
                return _ValueArray[iIndex];
            }
            set
            {
                lock (_ValueArraySync)
                {
                    _ValueArray[iIndex] = value;
                }
            }
        }

        #region Internal Implementation Details
        /// <summary>
        /// Parts are joined with no separator. E.g. "Get", "Foo" and System.Int32 give
        /// "_GetFooSystem.Int32". A StringBuilder is returned so callers can append more.
        /// </summary>
        internal static StringBuilder CreateKey(string strOperation, string strName, params Type[] objarrType)
        {
            var strResult = new StringBuilder();

            //// Guarantee that the name is never matching the name of the 'Serialization Providers'
            strResult.Append('_');
            strResult.Append(strOperation);
            strResult.Append(strName);

            for (int iIndex = 0; iIndex < objarrType.Length; ++iIndex)
            {
                strResult.Append(objarrType[iIndex].FullName);
            }

            return strResult;
        }
        #endregion
    }
}
