// Stand-in for the host application's results documents (CalroVex.CommonComponents.ResultsHandler):
// documents held in memory, each with its sample information, metadata, scalars, procedure,
// geometry and zones of named numeric columns. Not the real host.
using System;
using System.Collections.Generic;
using System.Linq;
using CalroVex.CommonComponents.ApplicationSupport.Results;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.ResultsHandler.ResultsColumn;
using CalroVex.CommonComponents.Variables;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.ResultsHandler.ResultsColumn
{
    public enum IsCalculated { NotCalculated, Calculated }
    public enum DefaultValueType { Independant, Dependant }
}

namespace CalroVex.CommonComponents.ResultsHandler.ResultsScalars
{
    public enum AddUserScalarResult { Success, AlreadyExists, Failed }

    /// <summary>A document's scalars: the main bucket and the user's own.</summary>
    public class ResultsScalars : ScalarPool
    {
        public ResultsScalars() { UserScalars = new ScalarBucket(); }
        public ScalarBucket UserScalars { get; private set; }

        public AddUserScalarResult AddUserScalar(string name, string value, bool numeric)
        {
            var def = ScalarManager2.Instance.Define(name, numeric ? ValueStorageType.Double : ValueStorageType.String);
            if (MainBucket.Contains(def.Id) || UserScalars.Contains(def.Id))
                return AddUserScalarResult.AlreadyExists;
            var s = new Scalar(def);
            if (!s.SetValue(value))
                return AddUserScalarResult.Failed;
            UserScalars.Add(s);
            return AddUserScalarResult.Success;
        }
    }
}

namespace CalroVex.CommonComponents.ResultsHandler
{
    public enum RunningState { Ready, Running, Done, PlottingExclusive }

    public enum FromExperiment { No = 0, False = No, Yes = 1 }

    public enum AttachmentType { Undefined, Image, Text, Spectrum }

    public class Attachment
    {
        public Attachment(AttachmentType type, object attachment) { Type = type; TheAttachment = attachment; }
        public AttachmentType Type { get; private set; }
        public object TheAttachment { get; private set; }
    }

    public interface IResults { ResultsFile Results { get; } }
    public interface IResultsDoc : IAppDoc
    {
        RunningState RunningState { get; set; }
        IInstrument Instrument { get; }
        IEnumerable<IAppView> PhysicalViews { get; }
        IAppViewSettings ActiveView { get; set; }
    }
    public interface IResultsDocEx { bool CheckCanRun(); }
    public interface IResultsFile { ResultsDocBase Doc { get; } }
    public interface IResultsFileMain { ResultsDocBase Doc { get; } }
    public interface IResultsMatrix { int PointCount { get; } }

    public class SampleInfo
    {
        public string Name { get; set; } = "";
        public string Notes { get; set; } = "";
        public string Operator { get; set; } = "";
        public string Project { get; set; } = "";
    }

    /// <summary>Groups changes to a matrix; the stand-in applies them at once.</summary>
    public class Transaction : IDisposable
    {
        public static Transaction On(ResultsMatrix matrix) { return new Transaction(); }
        public void Dispose() { }
    }

    /// <summary>The data of one document: its zones (steps), sample information, scalars, procedure and geometry.</summary>
    public class ResultsFile : IResultsFile, IResultsFileMain, IHasProcedure
    {
        readonly List<ResultsZone> zones = new List<ResultsZone>();

        public ResultsFile(ResultsDocBase doc)
        {
            Doc = doc;
            Sample = new SampleInfo();
            ScalarPool = new ResultsScalars.ResultsScalars();
        }

        public ResultsDocBase Doc { get; private set; }
        public SampleInfo Sample { get; private set; }
        public ScalarPool ScalarPool { get; private set; }
        public Procedure Procedure { get; set; }
        public IGeometry Geometry { get; set; }
        public int Count { get { return zones.Count; } }
        public ResultsZone this[int index] { get { return zones[index]; } }

        public ResultsZone AddZone(ProcedureType procType = ProcedureType.None, int rampType = 0)
        {
            var zone = new ResultsZone(this) { Name = "Step " + (zones.Count + 1), ProcedureType = procType, RampType = rampType };
            zones.Add(zone);
            Doc.Dirty = true;
            return zone;
        }
    }

    public class ResultsZone
    {
        public ResultsZone(ResultsFile file)
        {
            File = file;
            Id = Guid.NewGuid();
            ScalarPool = new ScalarPool();
            Matrix = new ResultsMatrix(this);
        }

        public ResultsFile File { get; private set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
        public ProcedureType ProcedureType { get; set; }
        public int RampType { get; set; }
        public ScalarPool ScalarPool { get; private set; }
        public ResultsMatrix Matrix { get; private set; }
    }

    /// <summary>Named numeric columns, one a variable; a calculated column of a user equation is computed when read.</summary>
    public class ResultsMatrix : IResultsMatrix
    {
        class Column { public Guid Id; public bool Calculated; public List<double> Values = new List<double>(); }

        readonly List<Column> columns = new List<Column>();
        readonly Dictionary<int, List<Attachment>> attachments = new Dictionary<int, List<Attachment>>();
        int points;

        public ResultsMatrix(ResultsZone zone) { Zone = zone; }

        public ResultsZone Zone { get; private set; }
        public int VariableCount { get { return columns.Count; } }

        public int PointCount
        {
            get { return points; }
            set
            {
                points = Math.Max(0, value);
                foreach (var c in columns) resize(c);
                changed();
            }
        }

        public void AddPoint() { PointCount = points + 1; }

        void resize(Column c)
        {
            while (c.Values.Count < points) c.Values.Add(double.NaN);
            if (c.Values.Count > points) c.Values.RemoveRange(points, c.Values.Count - points);
        }

        void changed() { if (Zone.File != null) Zone.File.Doc.Dirty = true; }

        Column find(Guid id) { return columns.FirstOrDefault(c => c.Id == id); }

        public List<Guid> GetVariables() { return columns.Select(c => c.Id).ToList(); }

        /// <summary>107 asks for the standard visible columns, 109 for the extended ones.</summary>
        public List<Guid> GetVariables(int mask, bool all)
        {
            bool extended = mask == 109;
            return columns.Where(c => (VariablesManager.Instance.FindVariable(c.Id)?.Extended ?? false) == extended).Select(c => c.Id).ToList();
        }

        public bool ContainsVariable(Guid id) { return find(id) != null; }

        public void AddVariable(Guid id, DefaultValueType valueType) { add(id, false); }
        public void AddVariable(Guid id, IsCalculated calculated) { add(id, calculated == IsCalculated.Calculated); }

        void add(Guid id, bool calculated)
        {
            if (id == Guid.Empty || find(id) != null) return;
            var c = new Column { Id = id, Calculated = calculated };
            resize(c);
            columns.Add(c);
            changed();
        }

        public int GetVariableIndex(Guid id) { return columns.FindIndex(c => c.Id == id); }

        public void SetValue(int col, int row, double value, FromExperiment source)
        {
            if (col < 0 || col >= columns.Count || row < 0) return;
            if (row >= points) PointCount = row + 1;
            columns[col].Values[row] = value;
            changed();
        }

        public void SetValues(int col, int start, int count, double[] values, FromExperiment source)
        {
            for (int i = 0; i < count; i++) SetValue(col, start + i, values[i], source);
        }

        double[] column(Guid id)
        {
            var c = find(id);
            if (c == null) return Enumerable.Repeat(double.NaN, points).ToArray();
            var udv = VariablesManager.Instance.FindVariable(id) as UserDefinedVariable;
            if (c.Calculated && udv != null && udv.Equation.Length > 0)
                return udv.Evaluate(column, points);
            return c.Values.ToArray();
        }

        public double[] GetDoubles(Guid id, int start, int count, bool displayOrder)
        {
            var all = column(id);
            var result = new double[Math.Max(0, count)];
            for (int i = 0; i < result.Length; i++)
                result[i] = start + i < all.Length ? all[start + i] : double.NaN;
            return result;
        }

        public double GetDouble(Guid id, int row) { return GetDoubles(id, row, 1, true)[0]; }

        public string GetString(Guid id, int row)
        {
            double d = GetDouble(id, row);
            return double.IsNaN(d) ? "" : d.ToString("G", System.Globalization.CultureInfo.InvariantCulture);
        }

        public bool IsColumnNumeric(Guid id) { return find(id) != null; }
        public ValueStorageType GetColumnStorageType(Guid id) { return ValueStorageType.Double; }

        public void AddAttachment(int row, Attachment att)
        {
            if (!attachments.ContainsKey(row)) attachments[row] = new List<Attachment>();
            attachments[row].Add(att);
        }

        public bool PointHasAttachments(int row) { return attachments.ContainsKey(row) && attachments[row].Count > 0; }
        public List<Attachment> GetPointAttachments(int row) { return PointHasAttachments(row) ? attachments[row] : new List<Attachment>(); }
    }
}
