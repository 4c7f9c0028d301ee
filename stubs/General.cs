// Stand-in for the host application's scalar store (CalroVex.CommonComponents.General): scalar
// definitions by name, scalar values in buckets and pools. Not the real host.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CalroVex.CommonComponents.General
{
    public enum ValueStorageType { Double, Int32, DateTime, String }

    public enum TextColumnSeparator { Tab, Comma }

    public class ScalarDefinition
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public Guid VariableId { get; set; }
        public ValueStorageType StorageType { get; set; }
    }

    /// <summary>Scalar definitions by name; ids are made from the name so they are the same in every run.</summary>
    public class ScalarManager2
    {
        public static readonly ScalarManager2 Instance = new ScalarManager2();

        readonly Dictionary<Guid, ScalarDefinition> defs = new Dictionary<Guid, ScalarDefinition>();

        public static Guid IdFromName(string kind, string name)
        {
            using (var md5 = MD5.Create())
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(kind + ":" + name)));
        }

        public ScalarDefinition Define(string name, ValueStorageType storage = ValueStorageType.Double, Guid variableId = default(Guid))
        {
            lock (defs)
            {
                Guid id = IdFromName("scalar", name);
                if (!defs.TryGetValue(id, out var def))
                {
                    if (variableId == Guid.Empty)
                    {
                        var named = Variables.VariablesManager.Instance.FindVariableExactMatchingName(name, false);
                        if (named.Count > 0) variableId = named.VariableIds[0].Id;
                    }
                    def = new ScalarDefinition { Id = id, Name = name, StorageType = storage, VariableId = variableId };
                    defs.Add(id, def);
                }
                return def;
            }
        }

        public Guid Lookup(string name)
        {
            lock (defs) return defs.Values.FirstOrDefault(d => d.Name == name)?.Id ?? Guid.Empty;
        }

        public ScalarDefinition GetScalarDefinition(Guid id)
        {
            lock (defs) return defs.TryGetValue(id, out var def) ? def : null;
        }
    }

    /// <summary>One value (or none) of a defined scalar.</summary>
    public class Scalar
    {
        object value;

        public Scalar(ScalarDefinition def, object initial = null)
        {
            Id = def.Id;
            StorageType = def.StorageType;
            if (initial != null) value = initial;
        }

        public Guid Id { get; private set; }
        public ValueStorageType StorageType { get; private set; }
        public bool IsNumeric { get { return StorageType == ValueStorageType.Double || StorageType == ValueStorageType.Int32; } }
        public int Count { get { return value == null ? 0 : 1; } }

        public bool SetNumericValue(double v)
        {
            value = StorageType == ValueStorageType.Int32 ? (object)(int)Math.Round(v) : v;
            return true;
        }

        public bool SetValue(string s)
        {
            switch (StorageType)
            {
                case ValueStorageType.Double:
                    if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) return false;
                    value = d; return true;
                case ValueStorageType.Int32:
                    if (!int.TryParse(s, out int i)) return false;
                    value = i; return true;
                case ValueStorageType.DateTime:
                    if (!DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime t)) return false;
                    value = t; return true;
                default:
                    value = s; return true;
            }
        }

        public double GetNumericValue() { return value == null ? double.NaN : Convert.ToDouble(value, CultureInfo.InvariantCulture); }
        public int GetInt() { return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture); }
        public DateTime GetDateTime() { return value is DateTime ? (DateTime)value : DateTime.MinValue; }
        public string GetString() { return value == null ? "" : Convert.ToString(value, CultureInfo.InvariantCulture); }
    }

    public class ScalarLocation
    {
        public ScalarLocation(int index) { Index = index; }
        public int Index { get; private set; }
    }

    public class ScalarBucket : IEnumerable<Scalar>
    {
        readonly List<Scalar> scalars = new List<Scalar>();

        public Scalar Add(Scalar s)
        {
            scalars.RemoveAll(x => x.Id == s.Id);
            scalars.Add(s);
            return s;
        }

        public bool Contains(Guid id) { return scalars.Any(s => s.Id == id); }
        public Scalar this[Guid id] { get { return scalars.FirstOrDefault(s => s.Id == id); } }
        public IEnumerable<ScalarLocation> VisibleScalars { get { return scalars.Select((s, i) => new ScalarLocation(i)); } }
        public Scalar GetScalar(ScalarLocation loc) { return scalars[loc.Index]; }
        public IEnumerator<Scalar> GetEnumerator() { return scalars.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class ScalarPool
    {
        readonly List<ScalarBucket> children = new List<ScalarBucket>();

        public ScalarPool() { MainBucket = new ScalarBucket(); }
        public ScalarBucket MainBucket { get; private set; }

        public ScalarBucket AddChildBucket()
        {
            var b = new ScalarBucket();
            children.Add(b);
            return b;
        }

        public List<ScalarBucket> GetChildBuckets(ScalarBucket parent)
        {
            return parent == MainBucket ? new List<ScalarBucket>(children) : new List<ScalarBucket>();
        }
    }
}
