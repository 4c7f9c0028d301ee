/*
 * Tests the graph, report and transformation proxies against documents built by GraphData.Temps,
 * where each zone holds a time index column and a temp column. GraphProxy calls change a
 * GraphState held by the host's GraphHelper, which GraphData.Active reads so tests can check
 * annotations, axes, selections, stamps and plotted zones directly. Failing calls return false and
 * post PyNotifyId values, which an Aborts scope collects in its Ids array in posting order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalroVex.CommonComponents.ApplicationSupport.Results;
using CalroVex.CommonComponents.PyThunk;
using CalroVex.CommonComponents.PyThunk.Data;
using CalroVex.HostStandIn;
using CalroVex.Utils;
using CalroVex.Utils.PyThunk;
using TANotificationCenter;
using Xunit;

namespace PyThunk.Tests
{
    static class GraphData
    {
        /// <summary>A new active document (through src) with a zone per array: time 0, 1, 2... and temp the values.</summary>
        public static DataSet Temps(params double[][] zones)
        {
            var ds = new DataSet();
            for (int z = 0; z < zones.Length; z++)
            {
                // A new DataSet already has zone 0, and each further array adds another zone.
                var m = z == 0 ? ds.GetMatrix(0) : ds.AddMatrix();
                // time is the row index 0…n−1, so the time and temp columns always have equal
                // lengths.
                m.AddUserVector("time", "s").SetDoubleValues(Enumerable.Range(0, zones[z].Length).Select(i => (double)i).ToArray());
                m.AddUserVector("temp", "C").SetDoubleValues(zones[z]);
            }
            return ds;
        }

        /// <summary>
        /// Reads the active graph's state through the host's graph helper, cast to the concrete
        /// GraphHelper.
        /// </summary>
        public static GraphState Active(StandInApp app) { return ((GraphHelper)app.PyThunkInterfaceFactory.GraphHelper).Active; }

        public static ResultsDocBase Doc(DataSet ds) { return ds.Results.Doc; }
    }

    public class GraphJobsTests
    {
        /// <summary>
        /// Six temp values; rows 2 to 5 (31, 40, 38, 30) are the ones inside the 30–40 range used
        /// below.
        /// </summary>
        static readonly double[] rising = { 20, 25, 31, 40, 38, 30 };

        // J21
        [Fact]
        public void GraphJobPlotsAnnotatesScalesSelectsAndStamps()
        {
            var app = Host.Start();
            GraphData.Temps(rising);
            var g = new GraphProxy();
            Assert.True(g.IsGraphView);
            Assert.True(g.SetActiveGraphVariables("time", new List<object> { "temp" }, "None", "", new List<object>()));
            Assert.Equal(new[] { "temp vs time" }, g.ActiveGraphList);
            // Offsets are 0–100; the stored position multiplies x by 100 and flips y, so 12.5, 30
            // becomes 1250,7000.
            g.AddAnnotationToActiveGraph("peak", "Blue", 12.5, 30);
            g.SetAxisLog(AxisId.YLeft, true);
            g.SetAxisAutoScale(AxisId.X);
            g.SetAxisScale(AxisId.Y2Right, 0, 5);
            // The range includes both ends, selecting rows 2, 3, 4 and 5.
            Assert.True(g.SelectVariableRange("temp", 30, 40));
            Assert.True(g.StampSelectedData(StampType.RedVert));
            var s = GraphData.Active(app);
            Assert.Equal("peak (Blue) at 1250,7000", s.Annotations.Single());
            // Axes are recorded by name as 'log', 'auto' or an explicit 'min..max' range.
            Assert.Equal(new Dictionary<string, string> { { "YLeft", "log" }, { "X", "auto" }, { "Y2Right", "0..5" } }, s.Axes);
            Assert.Equal(new[] { 2, 3, 4, 5 }, s.Selection);
            Assert.Equal("RedVert", s.Stamps.Single());
        }

        [Fact]
        public void AnnotationNeedsAKnownColorNameOrNoneAndOffsetsFrom0To100()
        {
            var app = Host.Start();
            GraphData.Temps(rising);
            var g = new GraphProxy();
            using (var aborts = new Aborts())
            {
                // Colour names are matched case-sensitively, so 'blue' posts InvalidColor and adds
                // nothing, while an empty colour is accepted; offsets outside 0..100 post
                // InvalidCoordinates, and the bounds themselves are accepted.
                g.AddAnnotationToActiveGraph("a", "blue", 10, 10);
                g.AddAnnotationToActiveGraph("a", "", 10, 10);
                g.AddAnnotationToActiveGraph("a", "Red", -0.5, 10);
                g.AddAnnotationToActiveGraph("a", "Red", 10, 100.5);
                g.AddAnnotationToActiveGraph("a", "Red", 0, 100);
                g.AddAnnotationToActiveGraph("a", "Red", 100, 0);
                Assert.Equal(new[] { PyNotifyId.InvalidColor, PyNotifyId.InvalidCoordinates, PyNotifyId.InvalidCoordinates }, aborts.Ids);
            }
            // 10,10 maps to 1000,9000, 0,100 to 0,0 and 100,0 to 10000,10000, which matches x×100
            // and (100−y)×100.
            Assert.Equal(new[] { "a () at 1000,9000", "a (Red) at 0,0", "a (Red) at 10000,10000" }, GraphData.Active(app).Annotations);
        }

        [Fact]
        public void ViewKindsFollowTheActiveViewAndGraphVariablesNeedAGraphView()
        {
            var app = Host.Start();
            var doc = GraphData.Doc(GraphData.Temps(rising));
            var g = new GraphProxy();
            Assert.Equal(new[] { true, false, false }, new[] { g.IsGraphView, g.IsOverlay, g.IsSpreadsheetView });
            // An added view becomes the active one, and the three view-kind flags follow it.
            doc.AddView("Sheet", AppViewType.Spreadsheet);
            Assert.Equal(new[] { false, false, true }, new[] { g.IsGraphView, g.IsOverlay, g.IsSpreadsheetView });
            using (var aborts = new Aborts())
            {
                // In a spreadsheet view SetActiveGraphVariables returns false without posting
                // anything.
                Assert.False(g.SetActiveGraphVariables("time", "temp", "", "", ""));
                Assert.Empty(aborts.Ids);
            }
            doc.AddView("Overlay", AppViewType.Overlay);
            Assert.Equal(new[] { false, true, false }, new[] { g.IsGraphView, g.IsOverlay, g.IsSpreadsheetView });
            doc.AddView("Graph", AppViewType.Graph);
            // Lists may contain 'None'; this call yields three graph entries, the last one on the
            // Y2 axis.
            Assert.True(g.SetActiveGraphVariables("", new List<object> { "temp", "time" }, new List<object> { "None" }, "time", "None"));
            Assert.Equal(new[] { "temp vs time", "time vs time", "time vs time (Y2)" }, g.ActiveGraphList);
        }

        [Fact]
        public void GraphAndSpreadsheetFilesLoadOnlyWhenPresentAndTheViewTakesThem()
        {
            var app = Host.Start();
            var doc = GraphData.Doc(GraphData.Temps(rising));
            var g = new GraphProxy();
            string vars = Path.Combine(app.DataFolder, "vars.txt"), settings = Path.Combine(app.DataFolder, "graph.txt");
            File.WriteAllLines(vars, new[] { "time", "temp" });
            File.WriteAllLines(settings, new[] { "grid on" });
            using (var aborts = new Aborts())
            {
                // A missing file makes each of the three loaders post FileMissing.
                Assert.False(g.LoadGraphVariables(vars + ".no"));
                Assert.False(g.LoadGraphSettings(settings + ".no"));
                Assert.False(g.LoadSpreadsheetVariables(vars + ".no"));
                Assert.True(g.LoadGraphVariables(vars));
                Assert.True(g.LoadGraphSettings(settings));
                Assert.Equal(new[] { "temp vs time" }, g.ActiveGraphList);
                // Loading spreadsheet variables switches to a spreadsheet view through the
                // FileToNewSpreadsheet command; after that, both graph loaders post WrongViewType.
                Assert.True(g.LoadSpreadsheetVariables(vars));
                Assert.True(g.IsSpreadsheetView);
                Assert.Equal(new[] { "time", "temp" }, GraphData.Active(app).Y);
                Assert.False(g.LoadGraphVariables(vars));
                Assert.False(g.LoadGraphSettings(settings));
                Assert.Equal(new[] { PyNotifyId.FileMissing, PyNotifyId.FileMissing, PyNotifyId.FileMissing, PyNotifyId.WrongViewType, PyNotifyId.WrongViewType }, aborts.Ids);
            }
            Assert.Equal("FileToNewSpreadsheet", app.Commands.Handled.Single());
        }

        [Fact]
        public void RefusedSelectionsAndMissingSelectionsAbort()
        {
            var app = Host.Start();
            GraphData.Temps(rising);
            var g = new GraphProxy();
            using (var aborts = new Aborts())
            {
                // Five failing calls post five notifications: stamping without a selection posts
                // NoSelection, while annotating, an unknown variable, a range that no value falls
                // in and an unknown name for indices each post SelectFailed.
                Assert.False(g.StampSelectedData(StampType.DottedVert));
                Assert.False(g.AnnotateSelectedData("a"));
                Assert.False(g.SelectVariable("viscosity"));
                Assert.False(g.SelectVariableRange("temp", 100, 200));
                Assert.False(g.SelectVariableIndices("nope", 0, 1));
                Assert.Equal(new[] { PyNotifyId.NoSelection, PyNotifyId.SelectFailed, PyNotifyId.SelectFailed, PyNotifyId.SelectFailed, PyNotifyId.SelectFailed }, aborts.Ids);
                // The first and last indices are both included, so rows 1 and 2 are selected.
                Assert.True(g.SelectVariableIndices("temp", 1, 2));
                Assert.Equal(new[] { 1, 2 }, GraphData.Active(app).Selection);
                Assert.True(g.SelectVariable("time"));
                // The escaped '\n' in the text is stored as a real CRLF line break; selecting a
                // whole variable selects all six rows.
                Assert.True(g.AnnotateSelectedData("hot\\nzone"));
                Assert.Equal(5, aborts.Ids.Length);
            }
            Assert.Equal(6, GraphData.Active(app).Selection.Count);
            Assert.Equal("hot\r\nzone", GraphData.Active(app).Stamps.Single());
        }

        [Fact]
        public void OverlaysAndControlChartsGetUniqueTriNamesInTheDataFolder()
        {
            var app = Host.Start();
            // Three zones across two documents, all of them sent to one new overlay.
            var first = GraphData.Temps(rising, rising);
            var second = GraphData.Temps(rising);
            var g = new GraphProxy();
            Assert.True(g.SendAllFilesToNewOverlay());
            Assert.True(g.IsOverlay);
            Assert.Equal(3, GraphData.Active(app).ZoneIds.Count);
            // New overlay and control-chart documents are created in the data folder, with a -1
            // suffix when a name is already taken, as the names after the first three documents
            // show.
            g.CreateNewOverlay();
            g.CreateNewOverlay();
            g.CreateNewControlChart();
            Assert.Equal(3, g.OverlayCount);
            var names = DataProxy.DocFilenames.Skip(3).Select(Path.GetFileName);
            Assert.Equal(new[] { "Overlay.tri", "Overlay-1.tri", "Control chart.tri" }, names);
            Assert.All(DataProxy.DocFilenames, n => Assert.Equal(app.DataFolder, Path.GetDirectoryName(n)));
        }

        [Fact]
        public void StepIndexGraphingTakesZonesFrom0ToZoneCountLess1()
        {
            var app = Host.Start();
            var doc = GraphData.Doc(GraphData.Temps(rising, rising));
            var g = new GraphProxy();
            // Each call takes a zone index; with two zones only 0 and 1 are valid, so -1 and 2
            // post InvalidZone twice per call, eight times in all.
            var calls = new Func<int, bool>[] { g.GraphStepIndex, g.GraphRemoveStepIndex, g.NewGraphStepIndex, g.NewSpreadSheetStepIndex };
            using (var aborts = new Aborts())
            {
                Assert.All(calls, call => Assert.True(call(1)));
                Assert.Equal(3, doc.Views.Count);
                Assert.True(g.IsSpreadsheetView);
                foreach (var call in calls)
                    Assert.False(call(-1) || call(2));
                Assert.Equal(Enumerable.Repeat(PyNotifyId.InvalidZone, 8).ToArray(), aborts.Ids);
            }
            // After all the calls, the active graph plots zone 1 only.
            Assert.Equal(new[] { 1 }, GraphData.Active(app).Zones);
        }

        [Fact]
        public void DerivativesAndSmoothingUseTheVariableOrTheDefaultAndTheirWindows()
        {
            var app = Host.Start();
            GraphData.Temps(rising);
            var g = new GraphProxy();
            g.SetActiveGraphVariables("time", "temp", "", "", "");
            // The windows set here are the ones that appear in the labels of the curves added
            // below.
            g.DerivativeWindow = 5;
            g.SecondDerivativeWindow = 4;
            g.SetSmoothingWindow(2);
            Assert.Equal(new[] { 5.0, 4, 2 }, new[] { g.DerivativeWindow, g.SecondDerivativeWindow, g.SmoothWindow });
            // A named variable is used as given and appears under its display name Time; 'None' or
            // null falls back to the graph's Y variable, temp.
            g.AddDerivative("time");
            g.AddSecondDerivative("None");
            g.SmoothSignal(null);
            Assert.Equal(new[] { "temp vs time", "derivative(Time, window 5)", "second derivative(temp, window 4)", "smoothed(temp, window 2)" }, g.ActiveGraphList);
        }

        [Fact]
        public void SendStepToActiveGraphFindsTheFileAndItsStep()
        {
            var app = Host.Start();
            var ds = GraphData.Temps(rising, rising);
            // empty.tri has no zones, so asking it for step 1 returns false without posting.
            app.AddDocument(new ResultsDocBase(Path.Combine(app.DataFolder, "empty.tri")), false);
            var g = new GraphProxy();
            using (var aborts = new Aborts())
            {
                // Steps count from 1, so step 2 is zone index 1; step 3 of a two-zone document
                // posts InvalidZone, and an unknown file posts FileNotFound.
                Assert.False(g.SendStepToActiveGraph(1, "empty"));
                Assert.Empty(aborts.Ids);
                Assert.False(g.SendStepToActiveGraph(1, "nowhere.tri"));
                Assert.False(g.SendStepToActiveGraph(3, ds.FileName));
                Assert.True(g.SendStepToActiveGraph(2, ds.FileName));
                Assert.Equal(new[] { PyNotifyId.FileNotFound, PyNotifyId.InvalidZone }, aborts.Ids);
            }
            Assert.Equal(GraphData.Doc(ds).Results[1].Id, GraphData.Active(app).ZoneIds.Single());
        }

        [Fact]
        public void SetGraphVariablesHandsOffToTheGraphVariablesForm()
        {
            var app = Host.Start();
            GraphData.Temps(rising);
            // The graph variables form, answered with 'time, temp', sets the variables; the string
            // passed to SetGraphVariables does not.
            Assert.True(Host.Answering("time, temp\n", () => new GraphProxy().SetGraphVariables("ignored")));
            Assert.Equal(new[] { "temp vs time" }, new GraphProxy().ActiveGraphList);
        }

        // J22
        [Fact]
        public void ReportJobAppendsTextAndTokensAndSavesThePdfFromTheReportLayout()
        {
            var app = Host.Start();
            var ds = GraphData.Temps(rising);
            // Text and tokens are appended before any report view exists, and saving the PDF fails
            // until the Report view is activated.
            Assert.True(ReportProxy.AppendTextToReport("File: "));
            Assert.True(new ReportProxy().AddToken(ReportToken.FileName));
            string pdf = Path.Combine(app.DataFolder, "report.pdf");
            Assert.False(ReportProxy.SavePDF(pdf));
            Assert.False(File.Exists(pdf));
            Assert.True(new DataProxy().ActivateGraphView("Report"));
            Assert.True(ReportProxy.SavePDF(pdf));
            string text = File.ReadAllText(pdf);
            Assert.StartsWith("%PDF-", text);
            // The FileName token is expanded to the document's path inside the PDF text.
            Assert.Contains("(File: " + ds.FileName + ")", text);
        }

        [Fact]
        public void ReportsNeedADocumentAndBuildNeedsAnExistingReportFile()
        {
            var app = Host.Start();
            string template = Path.Combine(app.DataFolder, "template.txt");
            File.WriteAllText(template, "Report of {FileName}");
            using (var aborts = new Aborts())
            {
                // The four calls made before any document exists all return false, yet between
                // them they post only Failed and NoActiveDoc.
                Assert.False(ReportProxy.AppendTextToReport("x"));
                Assert.False(new ReportProxy().AddToken(ReportToken.Date));
                Assert.False(ReportProxy.BuildReport(template));
                Assert.False(ReportProxy.SavePDF(Path.Combine(app.DataFolder, "none.pdf")));
                var ds = GraphData.Temps(rising);
                Assert.False(ReportProxy.BuildReport(template + ".no"));
                // BuildReport fills in the template's {FileName} token and writes .htm and .pdf
                // files next to the template.
                Assert.True(ReportProxy.BuildReport(template));
                Assert.Equal(new[] { PyNotifyId.Failed, PyNotifyId.NoActiveDoc, PyNotifyId.FileNotFound }, aborts.Ids);
                Assert.Contains("Report of " + ds.FileName, File.ReadAllText(Path.ChangeExtension(template, ".htm")));
                Assert.True(File.Exists(Path.ChangeExtension(template, ".pdf")));
            }
        }

        // J23
        [Fact]
        public void CanTransformAsksTheHelperForTheMatrixZoneAndTheDataSetResults()
        {
            Host.Start();
            var ds = GraphData.Temps(rising);
            var empty = ds.AddMatrix();
            var t = new TransformationProxy();
            // Transform names are matched case-sensitively; a matrix without columns, an empty
            // data set or an unsupported transform makes CanTransform return false.
            Assert.True(t.CanTransform("Smooth", ds.GetMatrix(0)));
            Assert.False(t.CanTransform("Smooth", empty));
            Assert.False(t.CanTransform("smooth", ds.GetMatrix(0)));
            Assert.True(t.CanTransform("Derivative", ds));
            Assert.False(t.CanTransform("TimeTemperatureSuperposition", ds));
            Assert.False(t.CanTransform("Derivative", GraphData.Temps(new double[0])));
        }
    }
}
