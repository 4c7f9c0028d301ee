// Stand-in for the host application's results document (CalroVex.CommonComponents.ApplicationSupport):
// a document in memory, saved and loaded in the stand-in's own plain JSON form. Not the real host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.ResultsHandler.ResultsColumn;
using CalroVex.CommonComponents.Variables;
using CalroVex.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalroVex.CommonComponents.ApplicationSupport
{
    public static class ApplicationHelper
    {
        public static ICmdConsumer CommandConsumer { get; set; }

        public static IVariablePreferences VariablePreferences
        {
            get { return (MainApp.App as IVariablesApp).VariablesHandler.VariablePreferences; }
        }
    }
}

namespace CalroVex.CommonComponents.ApplicationSupport.Results
{
    public class AppView : IAppView
    {
        public AppView(string title, AppViewType type) { Title = title; Settings = new AppViewSettingsBase(type); }
        public string Title { get; private set; }
        public IAppViewSettings Settings { get; private set; }
        public AppViewType Type { get { return ((AppViewSettingsBase)Settings).Type; } }
    }

    /// <summary>A results document.</summary>
    public class ResultsDocBase : IAppDoc, IAppDocMain, IAppDocEx, IViewableDoc, IResultsDoc, IResultsDocEx, IResults
    {
        public static string FileDialogFilter = "Results files (*.tri)|*.tri|All files (*.*)|*.*";

        public readonly List<AppView> Views = new List<AppView>();

        public ResultsDocBase(string fileName)
        {
            FileName = fileName;
            Metadata = new Dictionary<string, string>();
            Results = new ResultsFile(this);
            Views.Add(new AppView("Graph 1", AppViewType.Graph));
            ActiveView = Views[0].Settings;
            RunningState = RunningState.PlottingExclusive;
        }

        public string FileName { get; set; }
        public bool MustSaveAs { get; set; }
        public bool Dirty { get; set; }
        public Dictionary<string, string> Metadata { get; private set; }
        public ResultsFile Results { get; private set; }
        public RunningState RunningState { get; set; }
        public IInstrument Instrument { get; set; }
        public IAppViewSettings ActiveView { get; set; }
        public IEnumerable<IAppView> PhysicalViews { get { return Views.Cast<IAppView>(); } }
        /// <summary>The zone the graph shows.</summary>
        public int ActiveZone { get; set; }

        public AppView AddView(string title, AppViewType type)
        {
            var view = new AppView(title, type);
            Views.Add(view);
            ActiveView = view.Settings;
            return view;
        }

        public AppViewType ActiveViewType { get { return ((AppViewSettingsBase)ActiveView).Type; } }

        /// <summary>The stand-in applies each change at once, so a transaction has nothing to hold.</summary>
        public void StartTransaction() { }
        public void EndTransaction() { }

        /// <summary>An experiment that has not run yet can run.</summary>
        public bool CheckCanRun() { return RunningState == RunningState.Ready; }

        public bool Save()
        {
            if (MustSaveAs || string.IsNullOrEmpty(Path.GetDirectoryName(FileName)))
                return false;
            return SaveAs(FileName);
        }

        public bool SaveAs(string fileName, object options) { return SaveAs(fileName); }

        public bool SaveAs(string fileName)
        {
            try
            {
                File.WriteAllText(fileName, DocumentStore.ToJson(this).ToString());
            }
            catch (Exception)
            {
                return false;
            }
            FileName = fileName;
            Dirty = false;
            MustSaveAs = false;
            HostLog.Write("document saved " + fileName);
            return true;
        }
    }

    /// <summary>The stand-in's own JSON form of documents, procedures and geometries.</summary>
    public static class DocumentStore
    {
        public static JObject ToJson(ResultsDocBase doc)
        {
            var r = doc.Results;
            return new JObject
            {
                ["Sample"] = JObject.FromObject(r.Sample),
                ["Metadata"] = JObject.FromObject(doc.Metadata),
                ["Scalars"] = ScalarsToJson(r.ScalarPool.MainBucket),
                ["UserScalars"] = ScalarsToJson(((ResultsHandler.ResultsScalars.ResultsScalars)r.ScalarPool).UserScalars),
                ["Procedure"] = r.Procedure == null ? null : ProcedureToJson(r.Procedure),
                ["Geometry"] = r.Geometry is StandInGeometry ? ((StandInGeometry)r.Geometry).ToJson() : null,
                ["Zones"] = new JArray(Enumerable.Range(0, r.Count).Select(i => zoneToJson(r[i]))),
            };
        }

        static JObject zoneToJson(ResultsZone zone)
        {
            var m = zone.Matrix;
            var columns = new JArray();
            foreach (Guid id in m.GetVariables())
            {
                var v = VariablesManager.Instance.FindVariable(id);
                columns.Add(new JObject
                {
                    ["Variable"] = v == null ? id.ToString() : v.Name,
                    ["Values"] = new JArray(m.GetDoubles(id, 0, m.PointCount, true).Select(d => double.IsNaN(d) ? null : (JToken)d)),
                });
            }
            return new JObject
            {
                ["Name"] = zone.Name,
                ["ProcedureType"] = (int)zone.ProcedureType,
                ["RampType"] = zone.RampType,
                ["Columns"] = columns,
                ["Attachments"] = new JArray(Enumerable.Range(0, m.PointCount).SelectMany(row => m.GetPointAttachments(row).Select(a =>
                    new JObject { ["Row"] = row, ["Type"] = a.Type.ToString(), ["Value"] = Convert.ToString(a.TheAttachment) }))),
            };
        }

        public static JArray ScalarsToJson(ScalarBucket bucket)
        {
            return new JArray(bucket.Select(s =>
            {
                var def = ScalarManager2.Instance.GetScalarDefinition(s.Id);
                return new JObject { ["Name"] = def.Name, ["Storage"] = def.StorageType.ToString(), ["Value"] = s.Count > 0 ? s.GetString() : null };
            }));
        }

        public static void ScalarsFromJson(JToken json, ScalarBucket bucket)
        {
            if (json == null || json.Type != JTokenType.Array) return;
            foreach (JObject o in json)
            {
                var storage = (ValueStorageType)Enum.Parse(typeof(ValueStorageType), (string)o["Storage"] ?? "Double");
                var s = new Scalar(ScalarManager2.Instance.Define((string)o["Name"], storage));
                if (o["Value"] != null && o["Value"].Type != JTokenType.Null) s.SetValue((string)o["Value"]);
                bucket.Add(s);
            }
        }

        public static JObject ProcedureToJson(Procedure p)
        {
            return new JObject
            {
                ["ProcedureType"] = (int)p.ProcedureType,
                ["RampType"] = p.RampType,
                ["Scalars"] = ScalarsToJson(p.ScalarPool.MainBucket),
                ["Steps"] = new JArray(Enumerable.Range(0, p.StepCount).Select(i => ProcedureToJson(p.GetStep(i)))),
            };
        }

        public static Procedure ProcedureFromJson(JToken json)
        {
            if (json == null || json.Type != JTokenType.Object) return null;
            var p = new Procedure { ProcedureType = (ProcedureType)(int)json["ProcedureType"], RampType = (int)json["RampType"] };
            ScalarsFromJson(json["Scalars"], p.ScalarPool.MainBucket);
            foreach (var step in (JArray)json["Steps"] ?? new JArray())
                p.AddStep(ProcedureFromJson(step));
            return p;
        }

        /// <summary>Reads a saved document; null when the file is missing or not a document.</summary>
        public static ResultsDocBase Load(string fileName)
        {
            JObject json;
            try
            {
                json = JObject.Parse(File.ReadAllText(fileName));
            }
            catch (Exception)
            {
                return null;
            }
            var doc = new ResultsDocBase(fileName);
            var r = doc.Results;
            var sample = json["Sample"]?.ToObject<SampleInfo>() ?? new SampleInfo();
            r.Sample.Name = sample.Name;
            r.Sample.Notes = sample.Notes;
            r.Sample.Operator = sample.Operator;
            r.Sample.Project = sample.Project;
            foreach (var kv in json["Metadata"]?.ToObject<Dictionary<string, string>>() ?? new Dictionary<string, string>())
                doc.Metadata[kv.Key] = kv.Value;
            ScalarsFromJson(json["Scalars"], r.ScalarPool.MainBucket);
            ScalarsFromJson(json["UserScalars"], ((ResultsHandler.ResultsScalars.ResultsScalars)r.ScalarPool).UserScalars);
            r.Procedure = ProcedureFromJson(json["Procedure"]);
            if (json["Geometry"] is JObject g) r.Geometry = StandInGeometry.FromJson(g, null);
            foreach (JObject z in (JArray)json["Zones"] ?? new JArray())
            {
                var zone = r.AddZone((ProcedureType)(int)z["ProcedureType"], (int)z["RampType"]);
                zone.Name = (string)z["Name"];
                foreach (JObject c in (JArray)z["Columns"] ?? new JArray())
                {
                    string name = (string)c["Variable"];
                    var found = VariablesManager.Instance.FindVariableExactMatchingName(name, false);
                    Variable v = found.Count > 0 ? found.VariableIds[0] : null;
                    if (v == null)
                    {
                        v = new Variable(name, UserDefinedVariable.ReplaceSpacesAndBrackets(name));
                        VariablesManager.Instance.AddVariable(v);
                    }
                    var values = ((JArray)c["Values"]).Select(t => t.Type == JTokenType.Null ? double.NaN : (double)t).ToArray();
                    zone.Matrix.AddVariable(v.Id, DefaultValueType.Independant);
                    if (zone.Matrix.PointCount < values.Length) zone.Matrix.PointCount = values.Length;
                    zone.Matrix.SetValues(zone.Matrix.GetVariableIndex(v.Id), 0, values.Length, values, FromExperiment.Yes);
                }
                foreach (JObject a in (JArray)z["Attachments"] ?? new JArray())
                    zone.Matrix.AddAttachment((int)a["Row"], new Attachment((AttachmentType)Enum.Parse(typeof(AttachmentType), (string)a["Type"]), (string)a["Value"]));
            }
            doc.Dirty = false;
            return doc;
        }
    }
}
