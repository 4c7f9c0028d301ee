using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CalroVex.CommonComponents.PyThunk;
using CalroVex.HostStandIn;
using Xunit;

namespace PyThunk.Tests
{
    public class AnalysisJobsTests
    {
        /// <summary>
        /// Peaks at 40 on the fourth sample (index 3) and sums to 184, so the mean is 184 / 6 =
        /// 30.666…. The Peak, Mean and LineFit outputs expected below are worked from these six
        /// values.
        /// </summary>
        static readonly double[] rising = { 20, 25, 31, 40, 38, 30 };

        /// <summary>
        /// Reads how many model applications the host's helper has recorded. The cast throws unless
        /// the factory's helper is an AnalysisHelper.
        /// </summary>
        static int applied(StandInApp app) { return ((AnalysisHelper)app.PyThunkInterfaceFactory.AnalysisHelper).Applied.Count; }

        /// <summary>
        /// Each result row is one line of the file, so line counts are row counts.
        /// </summary>
        static string[] rows(string file) { return File.ReadAllLines(file); }

        // J24
        [Fact]
        public void AnalysisJobAppliesAndCreatesModelsComputedFromTheData()
        {
            Host.Start();
            var ds = GraphData.Temps(rising);
            var a = new AnalysisProxy();
            Assert.True(a.ApplyLibraryModel("Peak"));
            // Peak reports x, y and height. With samples at times 0 to 5 and no baseline, the
            // maximum 40 sits at x = 3 and its height equals y.
            Assert.Equal(new object[] { 3.0, 40.0, 40.0 }, a.OutputParameters.Select(a.GetOutputParameter));
            // LineFit needs to be created, started and accepted before its slope is read.
            Assert.True(a.CreateModel("LineFit", ds.GetMatrix(0), "time", "temp"));
            Assert.True(a.StartModel());
            Assert.True(a.AcceptModel());
            // The least-squares slope of the six values over times 0 to 5 is 49 / 17.5 = 2.8,
            // compared to nine decimals.
            Assert.Equal(2.8, (double)a.GetOutputParameter("slope"), 9);
        }

        [Fact]
        public void ModelNamesAreCheckedAndChosenByTheVariablesGiven()
        {
            Host.Start();
            var a = new AnalysisProxy();
            // CanUseModel matches case-sensitively: Mean is accepted, mean is not.
            Assert.True(a.CanUseModel("Mean"));
            Assert.False(a.CanUseModel("mean"));
            // The list is filtered by the variables given. Time and temp together allow all three
            // models; temp with an unknown name leaves only Mean; no known variable leaves none.
            Assert.Equal(new[] { "Peak", "LineFit", "Mean" }, a.ValidModelNames(new[] { "time", "temp" }));
            Assert.Equal(new[] { "Mean" }, a.ValidModelNames(new[] { "temp", "nope" }));
            Assert.Empty(a.ValidModelNames(new[] { "nope" }));
        }

        [Fact]
        public void ApplyLibraryModelRecordsOnlyWhatItWaitedForAndReportsTimeoutAndFailure()
        {
            var app = Host.Start();
            var ds = GraphData.Temps(rising);
            var a = new AnalysisProxy();
            string file = Path.Combine(app.DataFolder, "a.json");
            // Loading only names the file. It is still absent at the end because none of the
            // failed applications below writes a row.
            a.LoadAnalysisDocument(file);
            using (var aborts = new Aborts())
            {
                // An unknown model fails without posting an abort, which is why only two ids are
                // collected.
                Assert.False(a.ApplyLibraryModel("Bogus"));
                // Switching to a newly added zone makes Peak fail by timing out, which posts
                // AnalysisTimeOut.
                ds.AddMatrix();
                GraphData.Doc(ds).ActiveZone = 1;
                Assert.False(a.ApplyLibraryModel("Peak"));
                // With no helper the application fails outright and posts AnalysisFailed.
                app.PyThunkInterfaceFactory.AnalysisHelper = null;
                Assert.False(a.ApplyLibraryModel("Peak"));
                Assert.Equal(new[] { PyNotifyId.AnalysisTimeOut, PyNotifyId.AnalysisFailed }, aborts.Ids);
            }
            Assert.False(File.Exists(file));
            // Appending with nothing recorded still reports success and creates no file.
            Assert.True(a.AppendAnalysisResults(file));
            Assert.False(File.Exists(file));
        }

        [Fact]
        public void ApplyLibraryModelToOverlayAppliesToEveryOverlayZoneInAnOverlayViewOnly()
        {
            var app = Host.Start();
            GraphData.Temps(rising, rising);
            var a = new AnalysisProxy();
            // Outside an overlay view the call succeeds but applies nothing. After both files are
            // sent to a new overlay, it applies once per overlay zone, giving 2.
            Assert.True(a.ApplyLibraryModelToOverlay("Mean"));
            Assert.Equal(0, applied(app));
            new GraphProxy().SendAllFilesToNewOverlay();
            Assert.True(a.ApplyLibraryModelToOverlay("Mean"));
            Assert.Equal(2, applied(app));
        }

        [Fact]
        public void WithoutAValidModelParametersAreEmptyNoneNanOrFalse()
        {
            Host.Start();
            var ds = GraphData.Temps(rising);
            var a = new AnalysisProxy();
            // With no model, output lookups give 0 by name and NaN by index, and input lookups
            // give 0.
            Assert.Equal(0d, a.GetOutputParam("x"));
            Assert.Equal(double.NaN, a.GetOutputParam(0));
            Assert.Equal(0d, a.GetInputParam("baseline"));
            Assert.Equal(0, a.ParamCount);
            Assert.Empty(a.OutputParam);
            // Creating a model with an unknown y variable fails and leaves the proxy invalid.
            Assert.False(a.CreateModel("Peak", ds.GetMatrix(0), "time", "nope"));
            Assert.False(a.IsValid);
            // Every parameter-name list is empty and every object getter returns null. The
            // calculated value is NaN and the label getter falls back to the string None.
            foreach (var names in new[] { a.ModelParameters, a.LimitParameters, a.InputParameters, a.OutputParameters, a.CalculatedParameters })
                Assert.Empty(names);
            Assert.All(new[] { a.GetModelParameter("x"), a.GetModelOutputParameter("x"), a.GetLimitParameter("end"), a.GetLimitParameter(0),
                a.GetInputParameter("baseline"), a.GetOutputParameter("x") }, Assert.Null);
            Assert.Equal(double.NaN, a.GetCalculatedParameter("n"));
            Assert.Equal("None", a.GetModelLabelParameter("passfail"));
            // The || chain stops at the first true result, so the assertion passes only if every
            // call returns false.
            Assert.False(a.StartModel() || a.AcceptModel() || a.SetModelParameter("x", "time") || a.SetLimitParameter("end", 1)
                || a.SetLimitParameter(1, 1) || a.SetInputParameter("baseline", 1) || a.AddLastAnalysis());
        }

        [Fact]
        public void ParametersOfEveryKindAnswerFromTheLastModelByNameOrIndex()
        {
            Host.Start();
            GraphData.Temps(rising);
            var a = new AnalysisProxy();
            // Peak runs on the full range first. Later steps set a baseline and narrow the limits,
            // and each output is read after the change it depends on.
            a.ApplyLibraryModel("Peak");
            Assert.Equal(new[] { "x", "y" }, a.ModelParameters);
            Assert.Equal(2, a.ParamCount);
            Assert.Equal("Time", a.GetModelParameter("x"));
            Assert.True(a.SetInputParameter("baseline", 15));
            // These getters match parameter names regardless of case.
            Assert.Equal(15.0, a.GetInputParam("BASELINE"));
            // Height is the peak y minus the baseline: 40 − 15 = 25.
            Assert.Equal(25.0, a.GetOutputParam("HEIGHT"));
            Assert.True(a.SetLimitParameter("end", 2));
            // The end limit sits at limit index 1. Within samples 0 to 2 the peak is 31, read
            // below through output index 1.
            Assert.Equal(2.0, a.GetLimitParameter(1));
            Assert.Equal(31.0, a.GetOutputParam(1));
            // Limit index 0 is start. With start 1 and end 2, the calculated n is 2.
            Assert.True(a.SetLimitParameter(0, 1));
            Assert.Equal(1.0, a.GetLimitParameter("start"));
            Assert.Equal(2.0, a.GetCalculatedParameter("n"));
            Assert.Equal(new[] { "x", "y", "height" }, a.OutputParam);
            Assert.True(a.SetLimitParameter("passmin", 35));
            // With passmin 35 and a peak of 31, PassFail yields a one-item list holding Fail. An
            // unknown label name gives None, and y gives the text y = 31.
            Assert.Equal(new List<string> { "Fail" }, a.GetModelLabelParameter("PassFail"));
            Assert.Equal("None", a.GetModelLabelParameter("none"));
            Assert.Equal("y = 31", a.GetModelLabelParameter("y"));
            // Once model parameter y takes time values, output y reads 2.0 instead of 31.
            Assert.True(a.SetModelParameter("y", "time"));
            Assert.Equal(2.0, a.GetOutputParameter("y"));
        }

        [Fact]
        public void EditAndSelectModelGoThroughTheAnalysisForms()
        {
            Host.Start();
            var ds = GraphData.Temps(rising);
            var a = new AnalysisProxy();
            a.CreateModel("Peak", ds.GetMatrix(0), "time", "temp");
            // EditModel takes its form answer from the queued input. The resulting height of 35 is
            // consistent with a baseline of 5 (40 − 5).
            Assert.True(Host.Answering("5\n", a.EditModel));
            Assert.Equal(35.0, a.GetOutputParameter("height"));
            // SelectModel returns the model name LineFit for the typed answer linefit.
            Assert.Equal("LineFit", Host.Answering("linefit\n", () => a.SelectModel(ds.GetMatrix(0))));
        }

        [Fact]
        public void TemplatesApplyToTheActiveDocumentAndModelVariablesNeedKnownNamesAndAView()
        {
            var app = Host.Start();
            var a = new AnalysisProxy();
            string template = Path.Combine(app.DataFolder, "template.txt");
            File.WriteAllLines(template, new[] { "Peak", "Mean" });
            // With no document open, both applying the template and setting variables fail.
            Assert.False(a.ApplyAnalysisTemplate(template));
            Assert.False(a.SetModelVariables("time", "temp"));
            GraphData.Temps(rising, rising);
            Assert.True(a.ApplyAnalysisTemplate(template));
            // The two template lines, applied to the two-file data, add four applications to the
            // helper's count.
            Assert.Equal(4, applied(app));
            // A template path that does not exist fails.
            Assert.False(a.ApplyAnalysisTemplate(template + ".no"));
            Assert.True(a.SetModelVariables("time", "temp"));
            // An unknown name for either variable makes the call fail.
            Assert.False(a.SetModelVariables("time", "nope"));
            Assert.False(a.SetModelVariables("nope", "temp"));
        }

        // J25
        [Fact]
        public void AnalysisFileJobAppendsEachModelOnceAndKeepsEarlierRows()
        {
            var app = Host.Start();
            GraphData.Temps(rising);
            string file = Path.Combine(app.DataFolder, "results.json");
            var a = new AnalysisProxy();
            // Loading a file that does not yet exist succeeds. From then on each successful
            // application writes one row, so Peak and Mean give two rows and the failed model
            // gives none.
            Assert.True(a.LoadAnalysisDocument(file));
            Assert.True(a.ApplyLibraryModel("Peak"));
            Assert.True(a.ApplyAnalysisModel("Mean"));
            Assert.False(a.ApplyAnalysisModel("NoSuchModel"));
            Assert.Equal(2, rows(file).Length);
            Assert.True(a.AppendAnalysisResults(file));
            Assert.True(a.AppendAnalysisResults(file));
            // After both appends the file holds exactly four rows, the last two repeating the
            // first two. Numbers keep a decimal point, as in 3.0.
            Assert.Equal("{\"x\":3.0,\"y\":40.0,\"height\":40.0}", rows(file)[0]);
            // The std is the population value: squared deviations from 30.667 sum to 287.33, and
            // sqrt(287.33 / 6) ≈ 6.920.
            Assert.StartsWith("{\"mean\":30.666666666666668,\"std\":6.92017983067", rows(file)[1]);
            Assert.Equal(rows(file).Take(2), rows(file).Skip(2));
            // A fresh proxy loading the same file keeps the four earlier rows and adds its own as
            // the fifth.
            var next = new AnalysisProxy();
            Assert.True(next.LoadAnalysisDocument(file));
            Assert.True(next.ApplyLibraryModel("Mean"));
            Assert.Equal(5, rows(file).Length);
        }

        [Fact]
        public void AddAllWritesEveryRecordedModelUntilFlushedAndNeedsAFile()
        {
            var app = Host.Start();
            GraphData.Temps(rising);
            string file = Path.Combine(app.DataFolder, "all.json");
            var a = new AnalysisProxy();
            a.ApplyLibraryModel("Peak");
            a.ApplyLibraryModel("Mean");
            // Without a loaded file neither add writes anything, and both return false.
            Assert.False(a.AddLastAnalysis());
            Assert.False(a.AddAllAnalysis());
            a.LoadAnalysisDocument(file);
            // Each AddAll writes both recorded models, so two calls give four rows.
            Assert.True(a.AddAllAnalysis());
            Assert.True(a.AddAllAnalysis());
            Assert.Equal(4, rows(file).Length);
            // After flushing, AddAll and AddLast together add only one row, taking the count from
            // 4 to 5.
            a.FlushAnalysis();
            Assert.True(a.AddAllAnalysis());
            Assert.True(a.AddLastAnalysis());
            Assert.Equal(5, rows(file).Length);
            // A file that is not JSON cannot be loaded, and AddLast then fails too.
            File.WriteAllText(file, "not json\n");
            Assert.False(a.LoadAnalysisDocument(file));
            Assert.False(a.AddLastAnalysis());
        }
    }
}
