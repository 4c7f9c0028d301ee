// Stand-in for the host application's analysis engine. The engine is not rebuilt: it offers a few
// named models whose outputs are computed from a zone's data (Peak: x and y at the maximum of y;
// LineFit: slope and intercept; Mean: mean and standard deviation of y). Not the real host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using CalroVex.CommonComponents.ApplicationSupport.Results;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Variables;
using CalroVex.UIComponents;
using CalroVex.Utils;
using CalroVex.Utils.PyThunk;

namespace CalroVex.HostStandIn
{
    public class AnalysisModel : IScriptModelInterface
    {
        static readonly Dictionary<string, string[]> outputs = new Dictionary<string, string[]>
        {
            { "Peak", new[] { "x", "y", "height" } },
            { "LineFit", new[] { "slope", "intercept", "r2" } },
            { "Mean", new[] { "mean", "std" } },
        };
        static readonly Dictionary<string, string[]> inputs = new Dictionary<string, string[]>
        {
            { "Peak", new[] { "baseline" } }, { "LineFit", new[] { "xoffset" } }, { "Mean", new string[0] },
        };

        public static IEnumerable<string> Names { get { return outputs.Keys; } }
        public static int VariablesNeeded(string name) { return name == "Mean" ? 1 : 2; }

        readonly ResultsZone zone;
        readonly Dictionary<string, object> model = new Dictionary<string, object>();
        readonly Dictionary<string, double> limits = new Dictionary<string, double>
        {
            { "start", double.NegativeInfinity }, { "end", double.PositiveInfinity },
            { "passmin", double.NegativeInfinity }, { "passmax", double.PositiveInfinity },
        };
        readonly Dictionary<string, double> input = new Dictionary<string, double>();
        readonly Dictionary<string, double> output = new Dictionary<string, double>();
        readonly Dictionary<string, double> calculated = new Dictionary<string, double>();

        public AnalysisModel(string name, ResultsZone zone, Guid x, Guid y)
        {
            Name = name;
            this.zone = zone;
            model["x"] = VariablesManager.Instance.FindVariable(x)?.Name ?? "";
            model["y"] = VariablesManager.Instance.FindVariable(y)?.Name ?? "";
            if (inputs.ContainsKey(name)) foreach (string i in inputs[name]) input[i] = 0;
            Compute();
        }

        public string Name { get; private set; }
        public bool Accepted { get; private set; }
        public bool IsValid { get; private set; }

        Guid id(string key)
        {
            var found = VariablesManager.Instance.FindVariableExactMatchingName((string)model[key], true);
            return found.Count > 0 ? found.VariableIds[0].Id : Guid.Empty;
        }

        /// <summary>Computes the outputs from the zone's data between the start and end limits.</summary>
        public bool Compute()
        {
            output.Clear();
            calculated.Clear();
            IsValid = false;
            if (!outputs.ContainsKey(Name) || zone == null) return false;
            var m = zone.Matrix;
            Guid xId = id("x"), yId = id("y");
            if (!m.ContainsVariable(yId) || (VariablesNeeded(Name) == 2 && !m.ContainsVariable(xId))) return false;
            var ys = m.GetDoubles(yId, 0, m.PointCount, true);
            var xs = m.ContainsVariable(xId) ? m.GetDoubles(xId, 0, m.PointCount, true) : Enumerable.Range(0, ys.Length).Select(i => (double)i).ToArray();
            var pts = Enumerable.Range(0, ys.Length).Where(i => !double.IsNaN(xs[i]) && !double.IsNaN(ys[i]) && xs[i] >= limits["start"] && xs[i] <= limits["end"])
                .Select(i => Tuple.Create(xs[i], ys[i])).ToList();
            if (pts.Count < VariablesNeeded(Name)) return false;
            calculated["n"] = pts.Count;
            switch (Name)
            {
                case "Peak":
                    var top = pts.OrderByDescending(p => p.Item2).First();
                    output["x"] = top.Item1;
                    output["y"] = top.Item2;
                    output["height"] = top.Item2 - input["baseline"];
                    calculated["area"] = Enumerable.Range(1, pts.Count - 1).Sum(i => (pts[i].Item1 - pts[i - 1].Item1) * (pts[i].Item2 + pts[i - 1].Item2) / 2);
                    break;
                case "LineFit":
                    var px = pts.Select(p => p.Item1 - input["xoffset"]).ToArray();
                    var py = pts.Select(p => p.Item2).ToArray();
                    double mx = px.Average(), my = py.Average();
                    double sxx = px.Sum(v => (v - mx) * (v - mx)), sxy = px.Select((v, i) => (v - mx) * (py[i] - my)).Sum();
                    double syy = py.Sum(v => (v - my) * (v - my));
                    if (sxx == 0) return false;
                    output["slope"] = sxy / sxx;
                    output["intercept"] = my - output["slope"] * mx;
                    output["r2"] = syy == 0 ? 1 : sxy * sxy / (sxx * syy);
                    break;
                case "Mean":
                    double mean = pts.Average(p => p.Item2);
                    output["mean"] = mean;
                    output["std"] = Math.Sqrt(pts.Sum(p => (p.Item2 - mean) * (p.Item2 - mean)) / pts.Count);
                    break;
            }
            IsValid = true;
            return true;
        }

        public bool WaitDone() { return IsValid || Compute(); }
        public bool StartModel() { return Compute(); }

        public bool AcceptModel()
        {
            Accepted = IsValid;
            if (Accepted) HostLog.Write("analysis accepted " + this);
            return Accepted;
        }

        public List<string> ModelParameters { get { return model.Keys.ToList(); } }
        public List<string> LimitParameters { get { return limits.Keys.ToList(); } }
        public List<string> InputParameters { get { return input.Keys.ToList(); } }
        public List<string> OutputParameters { get { return output.Keys.ToList(); } }
        public List<string> CalculatedParameters { get { return calculated.Keys.ToList(); } }

        public object GetModelParameter(string name) { return model.TryGetValue(name, out object v) ? v : null; }

        /// <summary>The x or y variable, by name or short name.</summary>
        public bool SetModelParameter(string name, object value)
        {
            if (!model.ContainsKey(name) || VariablesManager.Instance.FindVariableExactMatchingName(value?.ToString(), true).Count == 0) return false;
            model[name] = value.ToString();
            return Compute();
        }

        static object get(Dictionary<string, double> d, string name) { return d.TryGetValue(name, out double v) ? (object)v : null; }
        static object get(Dictionary<string, double> d, int index) { return index >= 0 && index < d.Count ? (object)d.Values.ElementAt(index) : null; }

        bool set(Dictionary<string, double> d, string name, object value)
        {
            if (name == null || !d.ContainsKey(name)) return false;
            try { d[name] = Convert.ToDouble(value, CultureInfo.InvariantCulture); }
            catch (Exception) { return false; }
            Compute();
            return true;
        }

        public object GetLimitParameter(string name) { return get(limits, name); }
        public object GetLimitParameter(int index) { return get(limits, index); }
        public bool SetLimitParameter(string name, object value) { return set(limits, name, value); }
        public bool SetLimitParameter(int index, object value) { return set(limits, limits.Keys.ElementAtOrDefault(index), value); }
        public object GetInputParameter(string name) { return get(input, name); }
        public bool SetInputParameter(string name, object value) { return set(input, name, value); }
        public object GetOutputParameter(string name) { return get(output, name); }
        public object GetOutputParameter(int index) { return get(output, index); }
        public double GetCalculatedParameter(string name) { return calculated.TryGetValue(name, out double v) ? v : double.NaN; }

        /// <summary>Pass when the first output lies between passmin and passmax; labels carry the engine's \f0\r marks.</summary>
        public List<string> GetPassFailLabels()
        {
            if (output.Count == 0) return new List<string>();
            double first = output.Values.First();
            return new List<string> { (first >= limits["passmin"] && first <= limits["passmax"] ? "Pass" : "Fail") + "\\f0\\r" };
        }

        public object GetLabelValue(string name)
        {
            return output.TryGetValue(name, out double v) ? name + " = " + v.ToString("G6", CultureInfo.InvariantCulture) : null;
        }

        public override string ToString()
        {
            return Name + " " + string.Join(", ", output.Select(kv => kv.Key + "=" + kv.Value.ToString("G6", CultureInfo.InvariantCulture)));
        }
    }

    public class AnalysisHelper : IScriptAnalysisInterface, IAnalysisFormHandler, IBatchAnalysis
    {
        readonly StandInApp app;
        public readonly List<AnalysisModel> Applied = new List<AnalysisModel>();

        public AnalysisHelper(StandInApp app) { this.app = app; }

        public bool CanUseModel(string modelName) { return AnalysisModel.Names.Contains(modelName); }

        public List<string> ValidModelNames(List<Guid> variableIds)
        {
            int known = variableIds.Count(id => id != Guid.Empty);
            return AnalysisModel.Names.Where(n => AnalysisModel.VariablesNeeded(n) <= known).ToList();
        }

        public AnalysisModel CreateModel(string name, ResultsZone zone, Guid x, Guid y)
        {
            return new AnalysisModel(name, zone, x, y);
        }

        public void Record(AnalysisModel model)
        {
            lock (Applied) Applied.Add(model);
            HostLog.Write("analysis " + (model.IsValid ? "applied " + model : model.Name + " not valid"));
        }

        /// <summary>Applies the model to the active zone, on the active graph's x and first y variables, or the zone's first two columns.</summary>
        public IScriptModelInterface ApplyAnalysisModel(string modelName)
        {
            var doc = app.ActiveResultsDoc;
            if (!CanUseModel(modelName) || doc == null || doc.Results.Count == 0) return null;
            var zone = doc.Results[Math.Min(doc.ActiveZone, doc.Results.Count - 1)];
            var graph = (app.PyThunkInterfaceFactory.GraphHelper as GraphHelper)?.Active;
            var ids = zone.Matrix.GetVariables();
            Guid x = graph != null && graph.X.Length > 0 ? id(graph.X) : ids.ElementAtOrDefault(0);
            Guid y = graph != null && graph.Y.Count > 0 ? id(graph.Y[0]) : ids.ElementAtOrDefault(1);
            var model = CreateModel(modelName, zone, x, y);
            Record(model);
            return model;
        }

        static Guid id(string name)
        {
            var found = VariablesManager.Instance.FindVariableExactMatchingName(name, true);
            return found.Count > 0 ? found.VariableIds[0].Id : Guid.Empty;
        }

        public IScriptModelInterface CreateModelNoView(string modelName, ResultsZone zone, string xVariableName, string yVariableName)
        {
            return CreateModel(modelName, zone, id(xVariableName ?? ""), id(yVariableName ?? ""));
        }

        public void QueryAnalysisForm(IScriptModelInterface model)
        {
            if (model == null) return;
            foreach (string name in model.InputParameters)
            {
                string answer = ConsoleDialog.Ask("Analysis", name, Convert.ToString(model.GetInputParameter(name), CultureInfo.InvariantCulture));
                if (answer == null) return;
                model.SetInputParameter(name, answer);
            }
        }

        public string SelectModelFromList(List<string> modelNames)
        {
            string answer = ConsoleDialog.Ask("Select analysis", string.Join("/", modelNames), modelNames.FirstOrDefault() ?? "");
            return modelNames.FirstOrDefault(n => string.Equals(n, answer, StringComparison.OrdinalIgnoreCase)) ?? "";
        }

        public bool InvokeApplyAnalysisTemplate(IAppDoc doc, string templateFileName) { return AddAnalysisToDoc(doc, templateFileName); }

        /// <summary>An analysis file names one model a line; each is applied to every step of the document.</summary>
        public bool AddAnalysisToDoc(IAppDoc doc, string analysisFileName)
        {
            var rdoc = doc as ResultsDocBase;
            if (rdoc == null || !File.Exists(analysisFileName) || rdoc.Results.Count == 0) return false;
            var names = File.ReadAllLines(analysisFileName).Select(l => l.Trim()).Where(l => l.Length > 0).ToList();
            if (names.Count == 0 || names.Any(n => !CanUseModel(n))) return false;
            for (int z = 0; z < rdoc.Results.Count; z++)
            {
                var ids = rdoc.Results[z].Matrix.GetVariables();
                foreach (string n in names)
                    Record(CreateModel(n, rdoc.Results[z], ids.ElementAtOrDefault(0), ids.ElementAtOrDefault(1)));
            }
            return true;
        }

        /// <summary>A control chart collects steps: each step of the document joins the chart as a step of its own.</summary>
        public bool AddStepAnalysisToDoc(IAppDoc doc, string controlChartFileName)
        {
            var rdoc = doc as ResultsDocBase;
            var chart = app.Documents.FirstOrDefault(d => d.FileName == controlChartFileName);
            if (rdoc == null || chart == null || rdoc.Results.Count == 0) return false;
            for (int z = 0; z < rdoc.Results.Count; z++)
            {
                var from = rdoc.Results[z];
                var to = chart.Results.AddZone(from.ProcedureType, from.RampType);
                to.Name = Path.GetFileNameWithoutExtension(rdoc.FileName) + " " + from.Name;
                foreach (Guid v in from.Matrix.GetVariables())
                {
                    to.Matrix.AddVariable(v, CommonComponents.ResultsHandler.ResultsColumn.DefaultValueType.Independant);
                    var values = from.Matrix.GetDoubles(v, 0, from.Matrix.PointCount, true);
                    to.Matrix.SetValues(to.Matrix.GetVariableIndex(v), 0, values.Length, values, FromExperiment.No);
                }
            }
            HostLog.Write("steps of " + doc.FileName + " added to control chart " + controlChartFileName);
            return true;
        }
    }
}
