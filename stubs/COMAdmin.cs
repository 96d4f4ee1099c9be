// Stand-in for the COM+ admin catalog (COMAdmin), which Mono lacks. Only the members that
// Sens/SensEvents.cs calls, plus Populate, Item and get_Value for the host's side (SENS itself,
// played by a test or the README example). It keeps the catalog in memory: a collection from
// GetCollection starts empty, as an unpopulated COM+ collection does, and SaveChanges publishes
// its adds and removes to one process-wide store per collection name.
using System.Collections.Generic;

namespace COMAdmin
{
    /// <summary>
    /// An entry of a catalog collection, such as one transient subscription.
    /// </summary>
    public interface ICatalogObject
    {
        object get_Value(string bstrPropName);

        void set_Value(string bstrPropName, object val);
    }

    /// <summary>
    /// A catalog collection as this process sees it: changes reach the store only through SaveChanges.
    /// </summary>
    public interface ICatalogCollection
    {
        int Count { get; }

        object Add();

        void Remove(int lIndex);

        void SaveChanges();

        void Populate();

        object Item(int lIndex);
    }

    public class COMAdminCatalogClass
    {
        public object GetCollection(string bstrCollName)
        {
            return new CatalogCollection(bstrCollName);
        }
    }

    internal sealed class CatalogObject : ICatalogObject
    {
        private readonly Dictionary<string, object> _Values = new Dictionary<string, object>();

        public object get_Value(string bstrPropName)
        {
            object objValue;
            _Values.TryGetValue(bstrPropName, out objValue);
            return objValue;
        }

        public void set_Value(string bstrPropName, object val)
        {
            _Values[bstrPropName] = val;
        }
    }

    internal sealed class CatalogCollection : ICatalogCollection
    {
        /// <summary>
        /// The saved entries of every collection in this process, by collection name.
        /// </summary>
        private static readonly Dictionary<string, List<CatalogObject>> _Store = new Dictionary<string, List<CatalogObject>>();

        private readonly string _Name;
        private readonly List<CatalogObject> _Items = new List<CatalogObject>();
        private readonly List<CatalogObject> _Added = new List<CatalogObject>();
        private readonly List<CatalogObject> _Removed = new List<CatalogObject>();

        public CatalogCollection(string strName)
        {
            _Name = strName;
        }

        public int Count => _Items.Count;

        public object Add()
        {
            var objItem = new CatalogObject();
            _Items.Add(objItem);
            _Added.Add(objItem);
            return objItem;
        }

        public void Remove(int lIndex)
        {
            var objItem = _Items[lIndex];
            _Items.RemoveAt(lIndex);
            // An entry added and removed before saving never reaches the store.
            if (!_Added.Remove(objItem))
            {
                _Removed.Add(objItem);
            }
        }

        public void SaveChanges()
        {
            lock (_Store)
            {
                var objSaved = GetSaved();
                objSaved.AddRange(_Added);
                objSaved.RemoveAll(_Removed.Contains);
            }
            _Added.Clear();
            _Removed.Clear();
        }

        public void Populate()
        {
            lock (_Store)
            {
                _Items.Clear();
                _Items.AddRange(GetSaved());
            }
            _Added.Clear();
            _Removed.Clear();
        }

        public object Item(int lIndex)
        {
            return _Items[lIndex];
        }

        private List<CatalogObject> GetSaved()
        {
            List<CatalogObject> objSaved;
            if (!_Store.TryGetValue(_Name, out objSaved))
            {
                _Store.Add(_Name, objSaved = new List<CatalogObject>());
            }
            return objSaved;
        }
    }
}
