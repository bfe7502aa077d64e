// Stand-in for AutoCAD's API: Autodesk.AutoCAD.DatabaseServices, an in-memory drawing with the members
// that XDATAo1 calls.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.AutoCAD.Colors;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.DatabaseServices
{
    public enum OpenMode
    {
        ForRead = 0,
        ForWrite = 1
    }

    public enum DxfCode
    {
        ExtendedDataAsciiString = 1000,
        ExtendedDataRegAppName = 1001
    }

    public class Database
    {
        private readonly Dictionary<long, DBObject> _objects = new Dictionary<long, DBObject>();
        private long _nextHandle = 1;

        public Database()
        {
            RegAppTableId = Add(new RegAppTable());
            TransactionManager = new TransactionManager(this);
        }

        public ObjectId RegAppTableId { get; }

        public TransactionManager TransactionManager { get; }

        internal ObjectId Add(DBObject obj)
        {
            obj.ObjectId = new ObjectId(this, _nextHandle++);
            _objects.Add(obj.ObjectId.Handle.Value, obj);
            return obj.ObjectId;
        }

        internal DBObject Find(long handle)
        {
            DBObject obj;
            _objects.TryGetValue(handle, out obj);
            return obj;
        }

        // Every entity of the drawing, in the order it was added.
        internal List<ObjectId> EntityIds()
        {
            List<ObjectId> ids = new List<ObjectId>();
            foreach (DBObject obj in _objects.Values)
            {
                if (obj is Entity)
                {
                    ids.Add(obj.ObjectId);
                }
            }
            return ids;
        }
    }

    public class TransactionManager
    {
        private readonly Database _database;

        internal TransactionManager(Database database)
        {
            _database = database;
        }

        public Transaction StartTransaction()
        {
            return new Transaction(_database);
        }
    }

    // Objects are changed in place: a transaction that is not committed keeps its changes.
    public class Transaction : IDisposable
    {
        private readonly Database _database;

        internal Transaction(Database database)
        {
            _database = database;
        }

        public DBObject GetObject(ObjectId id, OpenMode mode)
        {
            return GetObject(id, mode, false);
        }

        /// <summary>
        /// Mode and openErased are ignored and the same object comes back. AutoCAD throws
        /// eNotOpenForWrite when an object opened ForRead is changed, while here any change is
        /// taken.
        /// </summary>
        public DBObject GetObject(ObjectId id, OpenMode mode, bool openErased)
        {
            if (!id.IsValid)
            {
                throw new InvalidOperationException("eNullObjectId");
            }
            DBObject obj = id.Database.Find(id.Handle.Value);
            if (obj == null)
            {
                throw new InvalidOperationException("eUnknownHandle");
            }
            return obj;
        }

        /// <summary>
        /// Here this call also puts the object in the database and gives it its id; AutoCAD needs
        /// the object already added, for example by BlockTableRecord.AppendEntity.
        /// </summary>
        public void AddNewlyCreatedDBObject(DBObject obj, bool add)
        {
            if (add && !obj.ObjectId.IsValid)
            {
                _database.Add(obj);
            }
        }

        public void Commit()
        {
        }

        /// <summary>
        /// Nothing is undone here; AutoCAD aborts an uncommitted transaction when it is disposed
        /// and rolls back its changes.
        /// </summary>
        public void Dispose()
        {
        }
    }

    public class DBObject
    {
        // XDATA as AutoCAD keeps it: for each application in the order it was first set, the values after its 1001 group.
        private readonly List<KeyValuePair<string, List<TypedValue>>> _xdata = new List<KeyValuePair<string, List<TypedValue>>>();

        public ObjectId ObjectId { get; internal set; }

        /// <summary>
        /// Does nothing, as every object here can already be written; AutoCAD switches a
        /// read-opened object to write mode.
        /// </summary>
        public void UpgradeOpen()
        {
        }

        public ResultBuffer XData
        {
            get
            {
                if (_xdata.Count == 0)
                {
                    return null;
                }
                ResultBuffer rb = new ResultBuffer();
                foreach (KeyValuePair<string, List<TypedValue>> group in _xdata)
                {
                    AddGroup(rb, group);
                }
                return rb;
            }
            // There is no check that the application is registered; AutoCAD gives an
            // eRegappIdNotFound error when a 1001 name is not in the RegAppTable.
            set
            {
                if (value == null)
                {
                    return;
                }
                string app = null;
                List<TypedValue> values = null;
                foreach (TypedValue tv in value)
                {
                    if (tv.TypeCode == (short)DxfCode.ExtendedDataRegAppName)
                    {
                        SetGroup(app, values);
                        app = (string)tv.Value;
                        values = new List<TypedValue>();
                    }
                    else if (values != null)
                    {
                        values.Add(tv);
                    }
                }
                SetGroup(app, values);
            }
        }

        public ResultBuffer GetXDataForApplication(string applicationName)
        {
            int index = IndexOf(applicationName);
            if (index < 0)
            {
                return null;
            }
            ResultBuffer rb = new ResultBuffer();
            AddGroup(rb, _xdata[index]);
            return rb;
        }

        private static void AddGroup(ResultBuffer rb, KeyValuePair<string, List<TypedValue>> group)
        {
            rb.Add(new TypedValue((int)DxfCode.ExtendedDataRegAppName, group.Key));
            foreach (TypedValue tv in group.Value)
            {
                rb.Add(tv);
            }
        }

        private int IndexOf(string applicationName)
        {
            for (int i = 0; i < _xdata.Count; i++)
            {
                if (_xdata[i].Key.Equals(applicationName, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }
            return -1;
        }

        // A group with no values removes the application's data; any other replaces it.
        private void SetGroup(string app, List<TypedValue> values)
        {
            if (app == null)
            {
                return;
            }
            int index = IndexOf(app);
            if (values.Count == 0)
            {
                if (index >= 0)
                {
                    _xdata.RemoveAt(index);
                }
            }
            else if (index >= 0)
            {
                _xdata[index] = new KeyValuePair<string, List<TypedValue>>(_xdata[index].Key, values);
            }
            else
            {
                _xdata.Add(new KeyValuePair<string, List<TypedValue>>(app, values));
            }
        }
    }

    public class Entity : DBObject
    {
        public string Layer { get; set; } = "0";

        public bool Visible { get; set; } = true;

        public Transparency Transparency { get; set; }

        public int ColorIndex { get; set; } = 256;

        // Set by the host's side when it draws the entity.
        public Extents3d GeometricExtents { get; set; }

        // No screen here: highlighting and redrawing show nothing.
        public void Highlight()
        {
        }

        public void Unhighlight()
        {
        }

        public void RecordGraphicsModified(bool setModified)
        {
        }
    }

    public class ProxyEntity : Entity
    {
    }

    public class RegAppTableRecord : DBObject
    {
        public string Name { get; set; } = "";
    }

    public class RegAppTable : DBObject
    {
        private readonly List<RegAppTableRecord> _records = new List<RegAppTableRecord>();

        public bool Has(string name)
        {
            foreach (RegAppTableRecord record in _records)
            {
                if (record.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The record is only listed, not added to the database, so this returns the record's own
        /// id, which is invalid unless it already had one; AutoCAD's Add adds the record and
        /// returns its new ObjectId.
        /// </summary>
        public ObjectId Add(RegAppTableRecord record)
        {
            _records.Add(record);
            return record.ObjectId;
        }
    }

    public struct Handle
    {
        private readonly long _value;

        internal Handle(long value)
        {
            _value = value;
        }

        internal long Value
        {
            get { return _value; }
        }

        public override string ToString()
        {
            return _value.ToString("X");
        }
    }

    public struct ObjectId
    {
        private readonly Database _database;
        private readonly long _handle;

        internal ObjectId(Database database, long handle)
        {
            _database = database;
            _handle = handle;
        }

        internal Database Database
        {
            get { return _database; }
        }

        public Handle Handle
        {
            get { return new Handle(_handle); }
        }

        public RXClass ObjectClass
        {
            get { return new RXClass("AcDb" + _database.Find(_handle).GetType().Name); }
        }

        public bool IsValid
        {
            get { return _database != null; }
        }

        public bool IsResident
        {
            get { return IsValid && _database.Find(_handle) != null; }
        }

        // The stand-in has no ERASE: nothing is ever erased.
        public bool IsErased
        {
            get { return false; }
        }

        public bool IsEffectivelyErased
        {
            get { return false; }
        }

        public static bool operator ==(ObjectId a, ObjectId b)
        {
            return a._database == b._database && a._handle == b._handle;
        }

        public static bool operator !=(ObjectId a, ObjectId b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return obj is ObjectId && this == (ObjectId)obj;
        }

        public override int GetHashCode()
        {
            return _handle.GetHashCode();
        }
    }

    public class ObjectIdCollection : IEnumerable
    {
        private readonly List<ObjectId> _ids = new List<ObjectId>();

        public int Count
        {
            get { return _ids.Count; }
        }

        public ObjectId this[int index]
        {
            get { return _ids[index]; }
        }

        public int Add(ObjectId id)
        {
            _ids.Add(id);
            return _ids.Count - 1;
        }

        public void Clear()
        {
            _ids.Clear();
        }

        public IEnumerator GetEnumerator()
        {
            return _ids.GetEnumerator();
        }
    }

    public struct TypedValue
    {
        private readonly short _typeCode;
        private readonly object _value;

        public TypedValue(int typeCode, object value)
        {
            _typeCode = (short)typeCode;
            _value = value;
        }

        public short TypeCode
        {
            get { return _typeCode; }
        }

        public object Value
        {
            get { return _value; }
        }
    }

    public class ResultBuffer : IDisposable, IEnumerable
    {
        private readonly List<TypedValue> _values = new List<TypedValue>();

        public ResultBuffer()
        {
        }

        public ResultBuffer(params TypedValue[] values)
        {
            _values.AddRange(values);
        }

        public void Add(TypedValue value)
        {
            _values.Add(value);
        }

        public TypedValue[] AsArray()
        {
            return _values.ToArray();
        }

        public IEnumerator GetEnumerator()
        {
            return _values.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }
}
