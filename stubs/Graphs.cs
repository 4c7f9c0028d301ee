// Stand-in for the host application's graph and spreadsheet engine. The renderer is not rebuilt:
// each view keeps the state a script gives it (variables, axes, annotations, zones, selection,
// stamps, extra curves) and every request is written to the host log. Not the real host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalroVex.CommonComponents.ApplicationSupport.Results;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Variables;
using CalroVex.Utils;
using CalroVex.Utils.PyThunk;

namespace CalroVex.HostStandIn
{
    public class GraphState
    {
        public string X = "";
        public List<string> Y = new List<string>();
        public List<string> Y2 = new List<string>();
        public List<string> Annotations = new List<string>();
        public Dictionary<string, string> Axes = new Dictionary<string, string>();
        public List<int> Zones = new List<int>();
        public List<Guid> ZoneIds = new List<Guid>();
        public List<int> Selection = new List<int>();
        public List<string> Stamps = new List<string>();
        public List<string> ExtraCurves = new List<string>();
        public List<string> Settings = new List<string>();
    }

    public class GraphHelper : IGraphHelper, ISpreadsheetHelper
    {
        readonly StandInApp app;
        readonly AnalysisHelper analysis;
        readonly Dictionary<IAppViewSettings, GraphState> states = new Dictionary<IAppViewSettings, GraphState>();

        public GraphHelper(StandInApp app, AnalysisHelper analysis)
        {
            this.app = app;
            this.analysis = analysis;
            DerivativeWindow = SecondDerivativeWindow = SmoothingWindow = 3;
        }

        ResultsDocBase doc { get { return app.ActiveResultsDoc; } }
        AppViewType? viewType { get { return doc?.ActiveViewType; } }

        public GraphState State(IAppViewSettings view)
        {
            if (!states.ContainsKey(view)) states[view] = new GraphState();
            return states[view];
        }

        public GraphState Active { get { return doc == null ? null : State(doc.ActiveView); } }

        public bool IsGraphView { get { return viewType == AppViewType.Graph; } }
        public bool IsOverlayView { get { return viewType == AppViewType.Overlay; } }
        public bool IsSpreadsheetView { get { return viewType == AppViewType.Spreadsheet; } }
        public bool HasGraphSelection { get { return Active != null && Active.Selection.Count > 0; } }
        public double DerivativeWindow { get; set; }
        public double SecondDerivativeWindow { get; set; }
        public double SmoothingWindow { get; set; }

        public int OverlayCount
        {
            get { return app.Documents.Sum(d => d.Views.Count(v => v.Type == AppViewType.Overlay)); }
        }

        static Variable variable(string name)
        {
            var found = VariablesManager.Instance.FindVariableExactMatchingName(name, true);
            return found.Count > 0 ? found.VariableIds[0] : null;
        }

        ResultsMatrix activeMatrix
        {
            get
            {
                var d = doc;
                if (d == null || d.Results.Count == 0) return null;
                return d.Results[Math.Min(d.ActiveZone, d.Results.Count - 1)].Matrix;
            }
        }

        public void AddAnnotationToActiveGraph(string text, string color, int x, int y)
        {
            if (Active == null) return;
            Active.Annotations.Add(string.Format("{0} ({1}) at {2},{3}", text, color, x, y));
            HostLog.Write("graph annotation \"" + text + "\" " + color + " at " + x + "," + y);
        }

        /// <summary>False when a name is not a known variable.</summary>
        public bool SetActiveGraphVariables(string xVar, List<string> yLeft, List<string> yRight, List<string> y2Left, List<string> y2Right)
        {
            var ys = yLeft.Concat(yRight).ToList();
            var y2s = y2Left.Concat(y2Right).ToList();
            bool xDefault = string.IsNullOrEmpty(xVar) || xVar == "None";
            if ((!xDefault && variable(xVar) == null) || ys.Concat(y2s).Any(n => variable(n) == null)) return false;
            var s = Active;
            s.X = xDefault ? "" : xVar;
            s.Y = ys;
            s.Y2 = y2s;
            HostLog.Write("graph variables x=" + s.X + " y=" + string.Join(",", ys) + " y2=" + string.Join(",", y2s));
            return true;
        }

        public void RemoveAllViews(IAppDoc d)
        {
            var rdoc = (ResultsDocBase)d;
            rdoc.Views.RemoveAll(v => v.Type == AppViewType.Graph);
            if (!rdoc.Views.Any(v => v.Settings == rdoc.ActiveView)) rdoc.ActiveView = rdoc.Views.FirstOrDefault()?.Settings;
            HostLog.Write("graph views removed from " + d.FileName);
        }

        void axis(Enum axisId, string value)
        {
            if (Active == null) return;
            Active.Axes[axisId.ToString()] = value;
            HostLog.Write("axis " + axisId + " " + value);
        }

        public void SetAxisLog(Enum axisId, bool log) { axis(axisId, log ? "log" : "linear"); }
        public void SetAxisAutoScale(Enum axisId) { axis(axisId, "auto"); }
        public void SetAxisScale(Enum axisId, double min, double max) { axis(axisId, min + ".." + max); }

        /// <summary>A variables file: the x variable on its first line, then one y variable a line.</summary>
        public bool LoadGraphVariables(string fileName)
        {
            if (!IsGraphView) return false;
            var lines = File.ReadAllLines(fileName).Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            return lines.Count > 0 && SetActiveGraphVariables(lines[0], lines.Skip(1).ToList(), new List<string>(), new List<string>(), new List<string>());
        }

        public bool LoadGraphSettings(string fileName)
        {
            if (!IsGraphView) return false;
            Active.Settings = File.ReadAllLines(fileName).ToList();
            HostLog.Write("graph settings loaded " + fileName);
            return true;
        }

        public bool LoadSpreadsheetVariables(string fileName)
        {
            if (!IsSpreadsheetView) return false;
            var names = File.ReadAllLines(fileName).Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            if (names.Count == 0 || names.Any(n => variable(n) == null)) return false;
            Active.Y = names;
            HostLog.Write("spreadsheet variables " + string.Join(",", names));
            return true;
        }

        bool select(string name, Func<double, int, bool> rowSelected)
        {
            var m = activeMatrix;
            var v = variable(name);
            if (m == null || v == null || !m.ContainsVariable(v.Id)) return false;
            var values = m.GetDoubles(v.Id, 0, m.PointCount, true);
            var rows = Enumerable.Range(0, values.Length).Where(i => rowSelected(values[i], i)).ToList();
            if (rows.Count == 0) return false;
            Active.Selection = rows;
            HostLog.Write("selection " + name + " rows " + rows.First() + ".." + rows.Last());
            return true;
        }

        public bool SelectVariableIndices(string name, int minIndex, int maxIndex) { return select(name, (v, i) => i >= minIndex && i <= maxIndex); }
        public bool SelectVariableRange(string name, double minValue, double maxValue) { return select(name, (v, i) => v >= minValue && v <= maxValue); }
        public bool SelectVariable(string name) { return select(name, (v, i) => true); }

        /// <summary>A new document of one view; unnamed, it carries only its root and the caller names it.</summary>
        ResultsDocBase newViewDoc(string root, AppViewType type, bool named = true)
        {
            var d = new ResultsDocBase(named ? app.NewDocumentName(root) : root) { MustSaveAs = true };
            d.Views.Clear();
            d.AddView(root, type);
            app.AddDocument(d);
            HostLog.Write("new " + root + " " + d.FileName);
            return d;
        }

        public void SendAllToNewOverlay(List<IAppDoc> docs)
        {
            var overlay = newViewDoc("Overlay", AppViewType.Overlay);
            foreach (ResultsDocBase d in docs)
                for (int z = 0; z < d.Results.Count; z++)
                    State(overlay.ActiveView).ZoneIds.Add(d.Results[z].Id);
        }

        public IAppDoc CreateNewOverlay() { return newViewDoc("Overlay", AppViewType.Overlay, false); }
        public IAppDoc CreateNewControlChart() { return newViewDoc("Control chart", AppViewType.Graph, false); }

        public List<object> BuildGraphCuves()
        {
            var s = Active;
            if (s == null) return new List<object>();
            string x = s.X.Length > 0 ? s.X : "time";
            return s.Y.Select(y => (object)(y + " vs " + x)).Concat(s.Y2.Select(y => (object)(y + " vs " + x + " (Y2)")))
                .Concat(s.ExtraCurves.Select(c => (object)c)).ToList();
        }

        bool sendZone(IAppDoc d, int zone, AppViewType? newView)
        {
            var rdoc = (ResultsDocBase)d;
            if (zone < 0 || zone >= rdoc.Results.Count) return false;
            if (newView.HasValue) rdoc.AddView((newView == AppViewType.Graph ? "Graph " : "Spreadsheet ") + rdoc.Views.Count, newView.Value);
            else if (rdoc.ActiveViewType != AppViewType.Graph) return false;
            var s = State(rdoc.ActiveView);
            if (!s.Zones.Contains(zone)) s.Zones.Add(zone);
            rdoc.ActiveZone = zone;
            HostLog.Write("zone " + zone + " of " + d.FileName + " sent to " + rdoc.ActiveViewType);
            return true;
        }

        public bool SendZoneToActiveGraph(IAppDoc d, int zone) { return sendZone(d, zone, null); }
        public bool SendZoneToNewGraph(IAppDoc d, int zone) { return sendZone(d, zone, AppViewType.Graph); }
        public bool SendZoneToNewSpreadsheet(IAppDoc d, int zone) { return sendZone(d, zone, AppViewType.Spreadsheet); }

        public bool GraphRemoveStepIndex(IAppDoc d, int zone)
        {
            var rdoc = (ResultsDocBase)d;
            bool removed = rdoc.Views.Where(v => v.Type == AppViewType.Graph).Select(v => State(v.Settings).Zones.Remove(zone)).ToList().Any(r => r);
            HostLog.Write("zone " + zone + " removed from the graphs of " + d.FileName + (removed ? "" : " (not shown)"));
            return removed;
        }

        public bool StampSelectedData(string annotation)
        {
            if (!HasGraphSelection) return false;
            Active.Stamps.Add(annotation);
            HostLog.Write("selection annotated: " + annotation);
            return true;
        }

        public bool StampSelectedData(StampType stampType)
        {
            if (!HasGraphSelection) return false;
            Active.Stamps.Add(stampType.ToString());
            HostLog.Write("selection stamped " + stampType);
            return true;
        }

        public bool HandleGraphVariablesForm()
        {
            string answer = UIComponents.ConsoleDialog.Ask("Graph variables", "x, y variables", string.Join(",", new[] { Active?.X ?? "" }.Concat(Active?.Y ?? new List<string>())));
            if (answer == null || Active == null) return false;
            var names = answer.Split(',').Select(n => n.Trim()).ToList();
            return SetActiveGraphVariables(names[0], names.Skip(1).ToList(), new List<string>(), new List<string>(), new List<string>());
        }

        void extraCurve(string kind, Guid id, double window)
        {
            if (Active == null) return;
            string name = id == Guid.Empty ? Active.Y.FirstOrDefault() ?? "" : VariablesManager.Instance.FindVariable(id)?.Name ?? id.ToString();
            string curve = kind + "(" + name + ", window " + window + ")";
            Active.ExtraCurves.Add(curve);
            HostLog.Write("curve added " + curve);
        }

        public void AddDerivative(Guid id, bool adjust) { extraCurve("derivative", id, DerivativeWindow); }
        public void AddSecondDerivative(Guid id, bool adjust) { extraCurve("second derivative", id, SecondDerivativeWindow); }
        public void SmoothSignal(Guid id, bool adjust) { extraCurve("smoothed", id, SmoothingWindow); }

        /// <summary>The id of step <paramref name="stepIndex"/> (from 1) of a loaded file; Guid.Empty when it has none.</summary>
        public Guid getZoneId(string fileName, int stepIndex)
        {
            var dh = new DataHelper(app);
            if (!dh.IsDocumentLoadedEx(fileName, out string actual)) return Guid.Empty;
            var r = app.Documents.First(d => d.FileName == actual).Results;
            return stepIndex >= 1 && stepIndex <= r.Count ? r[stepIndex - 1].Id : Guid.Empty;
        }

        public bool SendZoneIdActiveGraph(IAppDoc d, Guid zoneId)
        {
            var rdoc = (ResultsDocBase)d;
            if (rdoc.ActiveViewType != AppViewType.Graph) return false;
            State(rdoc.ActiveView).ZoneIds.Add(zoneId);
            HostLog.Write("zone " + zoneId + " sent to the graph of " + d.FileName);
            return true;
        }

        /// <summary>The zones the active overlay shows.</summary>
        public object BuildOverlayZoneList()
        {
            var ids = Active?.ZoneIds ?? new List<Guid>();
            var zones = new List<object>();
            foreach (var d in app.Documents)
                for (int z = 0; z < d.Results.Count; z++)
                    if (ids.Contains(d.Results[z].Id)) zones.Add(d.Results[z]);
            return zones;
        }

        public void ApplyAnalysisToOverlayZone(object zone, string modelName)
        {
            var z = (ResultsZone)zone;
            var ids = z.Matrix.GetVariables();
            analysis.Record(analysis.CreateModel(modelName, z, ids.ElementAtOrDefault(0), ids.ElementAtOrDefault(1)));
        }
    }
}
