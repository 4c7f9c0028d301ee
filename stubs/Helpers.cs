// Stand-in for the host application's data, procedure, report and transformation helpers, as
// handed to the scripting library. Documents live in the stand-in application; exports and reports
// write real files. Not the real host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using CalroVex.CommonComponents.ApplicationSupport.Results;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.UIComponents;
using CalroVex.Utils;
using CalroVex.Utils.PyThunk;
using Newtonsoft.Json.Linq;

namespace CalroVex.HostStandIn
{
    public class AppHelper : IAppHelper
    {
        readonly StandInApp app;
        public readonly Dictionary<IAppDoc, StringBuilder> Reports = new Dictionary<IAppDoc, StringBuilder>();

        public AppHelper(StandInApp app) { this.app = app; }

        public bool UIEnabled { get { return app.UIEnabled; } }

        public void SetUIEnabled(bool enabled)
        {
            app.UIEnabled = enabled;
            HostLog.Write("UI " + (enabled ? "enabled" : "disabled"));
        }

        /// <summary>A document's report: its text, shown in a report layout view that the first text adds.</summary>
        StringBuilder report(IAppDoc doc)
        {
            var views = ((ResultsDocBase)doc).Views;
            if (!views.Any(v => v.Type == AppViewType.ReportLayout)) views.Add(new AppView("Report", AppViewType.ReportLayout));
            if (!Reports.ContainsKey(doc)) Reports[doc] = new StringBuilder();
            return Reports[doc];
        }

        public bool AddReportText(string text, IAppDoc doc)
        {
            if (!(doc is ResultsDocBase)) return false;
            report(doc).Append(text);
            HostLog.Write("report text added: " + text);
            return true;
        }

        public bool InsertReportToken(IAppDoc doc, ReportToken token)
        {
            if (!(doc is ResultsDocBase)) return false;
            report(doc).Append("{" + token + "}");
            HostLog.Write("report token inserted: " + token);
            return true;
        }

        public static string Fill(string text, ResultsDocBase doc)
        {
            var r = doc.Results;
            var values = new Dictionary<ReportToken, string>
            {
                { ReportToken.SampleName, r.Sample.Name }, { ReportToken.Operator, r.Sample.Operator },
                { ReportToken.Notes, r.Sample.Notes }, { ReportToken.Project, r.Sample.Project },
                { ReportToken.Date, DateTime.Now.ToString("yyyy-MM-dd") }, { ReportToken.FileName, doc.FileName },
                { ReportToken.Procedure, r.Procedure?.Summary ?? "" }, { ReportToken.Geometry, r.Geometry?.Name ?? "" },
            };
            foreach (var kv in values) text = text.Replace("{" + kv.Key + "}", kv.Value);
            return text;
        }

        /// <summary>Fills the report file's tokens from the document and writes it as .htm and .pdf beside it.</summary>
        public bool BuildReport(string reportFileName, IAppDoc doc)
        {
            try
            {
                string text = Fill(File.ReadAllText(reportFileName), (ResultsDocBase)doc);
                File.WriteAllText(Path.ChangeExtension(reportFileName, ".htm"),
                    "<html><body><pre>" + System.Net.WebUtility.HtmlEncode(text) + "</pre></body></html>");
                Pdf.Write(Path.ChangeExtension(reportFileName, ".pdf"), text.Split('\n'));
                HostLog.Write("report built from " + reportFileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Writes the active document's report as a PDF.</summary>
        public bool PrintPDFToFile(string pdfFileName)
        {
            var doc = app.ActiveResultsDoc;
            if (doc == null) return false;
            try
            {
                Pdf.Write(pdfFileName, Fill(report(doc).ToString(), doc).Replace("\r", "").Split('\n'));
                HostLog.Write("report saved as PDF " + pdfFileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }

    /// <summary>A one-page PDF of plain text lines.</summary>
    public static class Pdf
    {
        public static void Write(string fileName, IEnumerable<string> lines)
        {
            var text = new StringBuilder("BT /F1 11 Tf 50 800 Td 14 TL\n");
            foreach (string line in lines)
                text.Append("(" + line.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") '\n");
            text.Append("ET");
            string[] objects =
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
                "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 4 0 R >> >> /Contents 5 0 R >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
                "<< /Length " + text.Length + " >>\nstream\n" + text + "\nendstream",
            };
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Length; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 " + (objects.Length + 1) + "\n0000000000 65535 f \n");
            foreach (int o in offsets) pdf.Append(o.ToString("D10") + " 00000 n \n");
            pdf.Append("trailer\n<< /Size " + (objects.Length + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            File.WriteAllBytes(fileName, Encoding.GetEncoding("ISO-8859-1").GetBytes(pdf.ToString()));
        }
    }

    public class DataHelper : IDataHelper
    {
        readonly StandInApp app;

        public DataHelper(StandInApp app) { this.app = app; }

        public IAppDoc ActiveResultsDoc { get { return app.ActiveResultsDoc; } }
        public string DataPath { get { return app.DataFolder; } }
        public bool YesToAll { get; set; }
        public bool NoToAll { get; set; }

        public bool IsDocumentLoaded(string fileName) { return IsDocumentLoadedEx(fileName, out string actual); }

        /// <summary>Matches a loaded document by whole path, or a bare name by its name without extension; case-insensitive.</summary>
        public bool IsDocumentLoadedEx(string fileName, out string actualFileName)
        {
            actualFileName = null;
            if (string.IsNullOrEmpty(fileName)) return false;
            string wanted = fileName.Replace('\\', '/');
            bool bare = !wanted.Contains("/");
            foreach (var doc in app.GetDocuments().OfType<ResultsDocBase>())
            {
                string name = doc.FileName.Replace('\\', '/');
                bool match = bare
                    ? string.Equals(Path.GetFileNameWithoutExtension(name), Path.GetFileNameWithoutExtension(wanted), StringComparison.OrdinalIgnoreCase)
                    : string.Equals(name, wanted, StringComparison.OrdinalIgnoreCase);
                if (match)
                {
                    actualFileName = doc.FileName;
                    return true;
                }
            }
            return false;
        }

        ResultsDocBase loaded(string fileName)
        {
            return IsDocumentLoadedEx(fileName, out string actual)
                ? app.Documents.First(d => d.FileName == actual) : null;
        }

        public IAppDoc LoadDocument(string fileName)
        {
            var doc = loaded(fileName);
            if (doc != null) return doc;
            doc = DocumentStore.Load(fileName);
            if (doc != null)
            {
                app.AddDocument(doc);
                HostLog.Write("document loaded " + fileName);
            }
            return doc;
        }

        public IAppDoc LoadHiddenDocument(string fileName)
        {
            return loaded(fileName) ?? DocumentStore.Load(fileName);
        }

        public IAppDoc CreateNewDocument()
        {
            return new ResultsDocBase(app.NewDocumentName("Untitled")) { MustSaveAs = true };
        }

        public void AddDocumentToFileManager(IAppDoc doc) { app.AddDocument((ResultsDocBase)doc); }

        public void DisplayDocument(IAppDoc doc)
        {
            app.ActiveDoc = doc;
            HostLog.Write("document shown " + doc.FileName);
        }

        /// <summary>Closes the document; when asked, a dirty one prompts Yes, No, YesToAll, NoToAll or Cancel.</summary>
        public bool CloseResultsDoc(IAppDoc doc, bool promptForSave)
        {
            var rdoc = (ResultsDocBase)doc;
            if (promptForSave && rdoc.Dirty)
            {
                string answer = ConsoleDialog.Ask("Close", "Save changes to " + doc.FileName + "? (Yes/No/YesToAll/NoToAll/Cancel)", "Yes");
                switch ((answer ?? "Cancel").ToLowerInvariant())
                {
                    case "yestoall": YesToAll = true; rdoc.Save(); break;
                    case "yes": rdoc.Save(); break;
                    case "notoall": NoToAll = true; break;
                    case "no": break;
                    default: return false;
                }
            }
            app.RemoveDocument(rdoc);
            HostLog.Write("document closed " + doc.FileName);
            return true;
        }

        public int ActiveZoneIndex(IAppDoc doc)
        {
            var r = ((ResultsDocBase)doc).Results;
            return r.Count == 0 ? -1 : Math.Min(((ResultsDocBase)doc).ActiveZone, r.Count - 1);
        }

        public string ScalarIdToName(Guid scalarId) { return ScalarManager2.Instance.GetScalarDefinition(scalarId)?.Name ?? ""; }

        public string VariableIdToName(Guid variableId)
        {
            var v = VariablesManager.Instance.FindVariable(variableId);
            return v == null ? "" : v.ShortName.Length > 0 ? v.ShortName : v.Name;
        }

        static readonly Dictionary<string, string[]> signals = new Dictionary<string, string[]>
        {
            { "Oscillation", new[] { "Time", "Temperature", "Oscillation strain", "Oscillation stress", "Storage modulus", "Loss modulus", "Tan(delta)", "Angular frequency", "Phase angle" } },
            { "Flow", new[] { "Time", "Temperature", "Shear rate", "Viscosity", "Oscillation stress" } },
            { "Step", new[] { "Time", "Step time", "Temperature", "Oscillation strain", "Oscillation stress" } },
            { "Thermal", new[] { "Time", "Temperature", "Heat flow", "Weight" } },
        };

        /// <summary>The variables an instrument type records for a kind of procedure.</summary>
        public List<Guid> BuildAbstractSignalList(string instrumentTypeName, string procedureTypeString, bool extended)
        {
            bool thermal = Enum.TryParse(instrumentTypeName, out InstrumentType t) && t >= InstrumentType.DiscoveryFRS && t <= InstrumentType.MercuryICP;
            string key = thermal ? "Thermal" : procedureTypeString ?? "";
            var names = signals.TryGetValue(key, out var list) ? list.ToList() : new List<string> { "Time", "Temperature" };
            if (extended && !thermal) names.Add("Raw phase (engineering)");
            return names.Select(n => VariablesManager.Instance.FindVariableExactMatchingName(n, false).VariableIds[0].Id).ToList();
        }

        static IEnumerable<string> table(ResultsDocBase doc, string sep, bool showParameters)
        {
            var r = doc.Results;
            yield return "Sample" + sep + r.Sample.Name;
            yield return "Operator" + sep + r.Sample.Operator;
            if (showParameters)
                foreach (var s in r.ScalarPool.MainBucket.Concat(((CommonComponents.ResultsHandler.ResultsScalars.ResultsScalars)r.ScalarPool).UserScalars))
                    yield return ScalarManager2.Instance.GetScalarDefinition(s.Id).Name + sep + s.GetString();
            for (int z = 0; z < r.Count; z++)
            {
                var m = r[z].Matrix;
                var ids = m.GetVariables();
                yield return "[" + r[z].Name + "]";
                yield return string.Join(sep, ids.Select(id => VariablesManager.Instance.FindVariable(id)?.Name ?? id.ToString()));
                for (int row = 0; row < m.PointCount; row++)
                    yield return string.Join(sep, ids.Select(id => m.GetString(id, row)));
            }
        }

        string destination(IAppDoc doc, string dest, string extension)
        {
            if (dest == null) dest = DataPath;
            return Directory.Exists(dest) ? Path.Combine(dest, Path.GetFileNameWithoutExtension(doc.FileName) + extension) : dest;
        }

        bool write(string fileName, IEnumerable<string> lines)
        {
            try
            {
                File.WriteAllLines(fileName, lines);
                HostLog.Write("exported " + fileName);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool ExportFileToText(IAppDoc doc, string fileName)
        {
            return write(fileName, table((ResultsDocBase)doc, "\t", true));
        }

        public bool ExportToText(IAppDoc doc, string dest, TextColumnSeparator separator, bool showParameters)
        {
            return write(destination(doc, dest, ".txt"), table((ResultsDocBase)doc, separator == TextColumnSeparator.Comma ? "," : "\t", showParameters));
        }

        /// <summary>A delimited sheet that spreadsheet programs open; with work sheets, each step starts a sheet of its own.</summary>
        public bool ExportFileToExcel(IAppDoc doc, string dest, TextColumnSeparator separator, bool useWorkSheets, bool showParameters)
        {
            string sep = separator == TextColumnSeparator.Comma ? "," : "\t";
            var lines = table((ResultsDocBase)doc, sep, showParameters).Select(l => useWorkSheets && l.StartsWith("[") ? "Sheet" + sep + l.Trim('[', ']') : l);
            return write(destination(doc, dest, ".xls"), lines);
        }

        public bool ExportToXml(IAppDoc doc, string dest, bool useOldFormat)
        {
            var r = ((ResultsDocBase)doc).Results;
            var root = new XElement(useOldFormat ? "UNC" : "TA", new XAttribute("sample", r.Sample.Name));
            for (int z = 0; z < r.Count; z++)
            {
                var m = r[z].Matrix;
                var step = new XElement("Step", new XAttribute("name", r[z].Name));
                foreach (Guid id in m.GetVariables())
                    step.Add(new XElement("Column", new XAttribute("variable", VariablesManager.Instance.FindVariable(id)?.Name ?? id.ToString()),
                        string.Join(" ", m.GetDoubles(id, 0, m.PointCount, true).Select(d => d.ToString("R", CultureInfo.InvariantCulture)))));
                root.Add(step);
            }
            try
            {
                string file = destination(doc, dest, ".xml");
                new XDocument(root).Save(file);
                HostLog.Write("exported " + file);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public object LoadProcedureFromFile(string fileName)
        {
            try
            {
                return DocumentStore.ProcedureFromJson(JObject.Parse(File.ReadAllText(fileName)));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class ProcedureHelper : IProcedureHelper
    {
        readonly StandInApp app;

        public ProcedureHelper(StandInApp app) { this.app = app; }

        public void CreateNewExperiment()
        {
            var doc = new ResultsDocBase(app.NewDocumentName("Experiment"))
            {
                RunningState = RunningState.Ready,
                Instrument = app.Instrument,
            };
            doc.Results.Procedure = new Procedure();
            doc.Results.Geometry = app.Instrument.SelectedGeometryDoc?.Geometry;
            app.ExperimentDoc = doc;
            app.AddDocument(doc);
            HostLog.Write("new experiment " + doc.FileName);
        }

        ResultsDocBase experiment()
        {
            if (app.ExperimentDoc == null || app.ExperimentDoc.RunningState != RunningState.Ready) CreateNewExperiment();
            return app.ExperimentDoc;
        }

        public bool LoadProcedureFile(string fileName)
        {
            var proc = new DataHelper(app).LoadProcedureFromFile(fileName) as Procedure;
            if (proc == null) return false;
            experiment().Results.Procedure = proc;
            HostLog.Write("procedure loaded " + fileName + ": " + proc.Summary);
            return true;
        }

        public bool MakeExperimentActive()
        {
            if (app.ExperimentDoc == null) return false;
            app.ActiveDoc = app.ExperimentDoc;
            return true;
        }

        public object GetActiveDocProcedure() { return app.ActiveResultsDoc?.Results.Procedure; }

        public void SetFocusToExperiment() { app.ActiveDoc = experiment(); }

        public bool RunActiveDocument()
        {
            var doc = app.ActiveResultsDoc;
            return doc != null && doc == app.ExperimentDoc && app.Instrument.Run(doc);
        }

        public bool RunProcedure(Procedure procedure)
        {
            experiment().Results.Procedure = procedure;
            SetFocusToExperiment();
            return RunActiveDocument();
        }

        public bool SaveProcedure(Procedure procedure, string fileName)
        {
            try
            {
                File.WriteAllText(fileName, DocumentStore.ProcedureToJson(procedure).ToString());
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool EditProcedure(Procedure procedure)
        {
            for (int i = 0; i < procedure.StepCount; i++)
                if (!EditProcedureStep(procedure.GetStep(i))) return false;
            return true;
        }

        /// <summary>Asks for each value of the step on the console; the end of input cancels.</summary>
        public bool EditProcedureStep(Procedure step)
        {
            foreach (var s in step.ScalarPool.MainBucket)
            {
                string name = ScalarManager2.Instance.GetScalarDefinition(s.Id).Name;
                string answer = ConsoleDialog.Ask("Edit step " + step.ProcedureType, name, s.GetString());
                if (answer == null) return false;
                s.SetValue(answer);
            }
            return true;
        }

        public bool SetSampleInformation(string sampleName, string operatorName, string notes, string project)
        {
            var sample = experiment().Results.Sample;
            if (sampleName != null) sample.Name = sampleName;
            if (operatorName != null) sample.Operator = operatorName;
            if (notes != null) sample.Notes = notes;
            if (project != null) sample.Project = project;
            HostLog.Write("sample information " + sample.Name + ", " + sample.Operator);
            return true;
        }
    }

    /// <summary>Which transformations apply: zone ones need data in two columns or more, file ones a zone of the right kind.</summary>
    public class TransformationHelper : IScriptTransformation
    {
        static readonly string[] zoneTransforms = { "Derivative", "Smooth", "Interpolate" };

        public bool CanTransform(string transformName, ResultsZone zone)
        {
            return zoneTransforms.Contains(transformName) && zone.Matrix.PointCount > 0 && zone.Matrix.VariableCount >= 2;
        }

        public bool CanTransform(string transformName, IResultsFile results)
        {
            var r = results.Doc.Results;
            var zones = Enumerable.Range(0, r.Count).Select(i => r[i]).ToList();
            if (transformName == "TimeTemperatureSuperposition")
                return zones.Count(z => z.ProcedureType == ProcedureType.Oscillation) >= 2;
            return zones.Any(z => CanTransform(transformName, z));
        }
    }
}
