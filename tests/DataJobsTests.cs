using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CalroVex.CommonComponents.PyThunk;
using CalroVex.CommonComponents.PyThunk.Data;
using CalroVex.CommonComponents.PyThunk.Instrument.RheologyProcedure;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.Variables;
using CalroVex.HostStandIn;
using Xunit;

namespace PyThunk.Tests
{
    public class DataJobsTests
    {
        /// <summary>The active zone's matrix of a new document with Time 0, 60, 120 and Temperature 20, 25, 30.</summary>
        static DataMatrix matrix()
        {
            // The DataSet is not kept: constructing it makes its document the active one, and the
            // next line reaches that document's zone through DataProxy.
            new DataSet();
            var m = DataProxy.GetActiveDataMatrix();
            // Both columns get three rows, so PointCount starts at 3 in every test that uses this
            // helper.
            m.AddUserVector("Time", "s").SetDoubleValues(new[] { 0.0, 60, 120 });
            m.AddUserVector("Temperature", "C").SetDoubleValues(new[] { 20.0, 25, 30 });
            return m;
        }

        [Fact]
        public void J16_MatrixColumnsAreReadAndWrittenByName()
        {
            Host.Start();
            var m = matrix();
            // 'TEMP' finds the Temperature column: lookups ignore case, and the column's short
            // name is 'temp', as GetVariables shows below.
            var temp = m.GetVector("TEMP");
            // Writing two values from index 3 extends the column past its three rows, so the
            // matrix grows to 5 points.
            Assert.True(temp.SetDoubleValues(new[] { 40.0, 50 }, 3));
            Assert.Equal(5, m.PointCount);
            Assert.True(temp.SetDoubleValue(21, 0));
            Assert.Equal(new[] { 21.0, 25, 30, 40, 50 }, m.GetVector("temperature").GetDoubleValues());
            Assert.Equal(new[] { "21", "25", "30", "40", "50" }, temp.GetStringValues());
            Assert.Equal(50, temp.GetDoubleValue(4));
            // Index 5 is one past the last row; reading it returns NaN instead of throwing.
            Assert.True(double.IsNaN(temp.GetDoubleValue(5)));
            // GetVariables lists lower-case short names sorted alphabetically, not in the order
            // the columns were added.
            Assert.Equal(new[] { "temp", "time" }, m.GetVariables());
            // GetMatrix returns a rows-by-columns array with columns in the order the names are
            // given, so row 2 holds Temperature 30 then Time 120.
            var grid = m.GetMatrix(new[] { "temp", "Time" });
            Assert.Equal(new[] { 5, 2 }, new[] { grid.GetLength(0), grid.GetLength(1) });
            Assert.Equal(new[] { 30.0, 120 }, new[] { grid[2, 0], grid[2, 1] });
        }

        [Fact]
        public void J16_DisplayUnitsFollowTheUserPreference()
        {
            var app = Host.Start();
            var m = matrix();
            var time = m.GetVector("time");
            // The id at index 0 belongs to Time, as the display unit 's' and the display name
            // 'Time' asserted below show.
            Guid id = m.GetVariableIds()[0];
            Assert.Equal(new[] { 0.0, 60, 120 }, time.GetDoubleValues(DataUnits.Display));
            Assert.Equal("s", m.GetVectorDisplayUnit(id));
            // Setting the 'time' preference to minutes converts display values only: 60 s reads as
            // 1 and 120 s as 2, Internal values stay in seconds, and the display unit becomes
            // 'min'.
            app.UnitPreferences.Values["time"] = "minutes";
            Assert.Equal(new[] { 0.0, 1, 2 }, time.GetDoubleValues(DataUnits.Display));
            Assert.Equal(new[] { 0.0, 60, 120 }, time.GetDoubleValues(DataUnits.Internal));
            Assert.Equal("min", m.GetVectorDisplayUnit(id));
            Assert.Equal("Time", m.GetVectorDisplayName(id));
            // SI and cgs conversions are not supported; each call posts NotImplemented instead of
            // throwing, so two posts are expected.
            using (var aborts = new Aborts())
            {
                time.GetDoubleValues(DataUnits.SI);
                time.GetDoubleValues(DataUnits.cgs);
                Assert.Equal(new[] { "NotImplemented", "NotImplemented" }, aborts.Posts);
            }
        }

        [Fact]
        public void J16_NamesMatchShortNamesFirstAndUnknownNamesFail()
        {
            Host.Start();
            var m = matrix();
            // The registered variable pairs step_time with j16_st, setting up a clash with the
            // 'Step time' column added next; a column's own short name wins, so STEP_TIME reads 4
            // and J16_ST reads 3.
            VariablesManager.Instance.AddVariable(new Variable("step_time", "j16_st"));
            // A numeric third argument fills every row with that constant, which is what row 0
            // reads back below.
            m.AddUserVector("j16_st", "", 3);
            m.AddUserVector("Step time", "s", 4);
            m.AddUserVector("Raw phase (engineering)", "rad", 5);
            Assert.Equal(4, m.GetVector("STEP_TIME").GetDoubleValue(0));
            Assert.Equal(3, m.GetVector("J16_ST").GetDoubleValue(0));
            // Spaces and parentheses become underscores in short names, so 'Raw phase
            // (engineering)' turns into Raw_phase__engineering_; the list is sorted ignoring case,
            // which puts it between j16_st and step_time.
            Assert.Equal(new[] { "j16_st", "Raw_phase__engineering_", "step_time", "temp", "time" }, m.GetVariables());
            // Only the parenthesised column is reported as extended, although 'Step time' also
            // contains a space.
            Assert.Equal(new[] { "Raw phase (engineering)" }, m.GetExtendedVariables());
            using (var aborts = new Aborts())
            {
                // HasVariable returns false without posting; GetVector with the unknown name
                // returns an invalid vector and posts InvalidVarName, so exactly one post is
                // expected.
                Assert.False(m.HasVariable("nothing"));
                Assert.False(m.GetVector("nothing").IsValid);
                Assert.Equal(new[] { "InvalidVarName" }, aborts.Posts);
            }
            // A single unknown name makes GetMatrix return an empty array rather than a partial
            // one.
            Assert.Empty(m.GetMatrix(new[] { "time", "nothing" }));
        }

        [Fact]
        public void J16_RowsAndStepType()
        {
            var app = Host.Start();
            var m = matrix();
            // Truncating to 2 rows drops the third row; AddRow returns the new row's index, 2, and
            // that row reads NaN.
            m.SetRowCount(2);
            Assert.Equal(2, m.AddRow());
            Assert.Equal(new[] { 0.0, 60 }, m.GetVector("time").GetDoubleValues().Take(2));
            Assert.True(double.IsNaN(m.GetVector("time").GetDoubleValue(2)));
            // StepType stays None until the zone's procedure and ramp types are set; Oscillation
            // with an AmplitudeSweep ramp maps to Amplitude.
            Assert.Equal(RheologyStepType.None, m.StepType);
            var zone = app.ActiveResultsDoc.Results[0];
            zone.ProcedureType = ProcedureType.Oscillation;
            zone.RampType = (int)OscillationRampType.AmplitudeSweep;
            Assert.Equal(RheologyStepType.Amplitude, m.StepType);
            // A DataMatrix built straight from the zone's matrix reports the same procedure and
            // ramp types as integers.
            var bare = new DataMatrix(zone.Matrix);
            Assert.Equal(((int)ProcedureType.Oscillation, (int)OscillationRampType.AmplitudeSweep), (bare.ProcedureType, bare.RampType));
        }

        [Fact]
        public void J17_UserVectorsAndEquationsFollowTheZonesColumns()
        {
            Host.Start();
            var m = matrix();
            Assert.Equal(new[] { 2.5, 2.5, 2.5 }, m.AddUserVector("j17_const", "", 2.5).GetDoubleValues());
            // xAddUserVector accepts a number, a numeric string or an expression over column
            // names, evaluated per row: 20+0/60, 25+60/60 and 30+120/60 give 20, 26 and 32.
            Assert.Equal(new[] { 7.0, 7, 7 }, m.xAddUserVector("j17_num", "", 7.0).GetDoubleValues());
            Assert.Equal(new[] { 1.5, 1.5, 1.5 }, m.xAddUserVector("j17_str", "", "1.5").GetDoubleValues());
            Assert.Equal(new[] { 20.0, 26, 32 }, m.xAddUserVector("j17_x", "C", "Temperature + Time / 60").GetDoubleValues());
            // Equations may use user vectors as well: Temperature*2 − 2.5 gives 37.5, 47.5 and
            // 57.5.
            var eq = m.AddUserEquation("j17_eq", "C", "Temperature * 2 - j17_const");
            Assert.Equal(new[] { 37.5, 47.5, 57.5 }, eq.GetDoubleValues());
            // After row 0 of Temperature becomes 10, reading the equation gives the recomputed
            // 10*2 − 2.5 = 17.5.
            m.GetVector("temp").SetDoubleValue(10, 0);
            Assert.Equal(17.5, eq.GetDoubleValue(0));
            // a constant vector that is the zone's first column (index 0) is filled too
            var first = new DataSet().GetMatrix(0);
            // The row count is set before the constant is added so that there are three rows to
            // fill.
            first.SetRowCount(3);
            Assert.Equal(new[] { 5.0, 5, 5 }, first.AddUserVector("j17_first", "", 5).GetDoubleValues());
            var xfirst = new DataSet().GetMatrix(0);
            xfirst.SetRowCount(3);
            Assert.Equal(new[] { 5.0, 5, 5 }, xfirst.xAddUserVector("j17_xfirst", "", "5").GetDoubleValues());
        }

        [Fact]
        public void J17_ABadEquationPostsUserVarParseAndAnExistingNameIsReused()
        {
            Host.Start();
            var m = matrix();
            using (var aborts = new Aborts())
            {
                // An unbalanced expression and an unknown column name both fail parsing; each call
                // returns an invalid vector and posts UserVarParse.
                Assert.False(m.AddUserEquation("j17_bad", "", "Temperature * (").IsValid);
                Assert.False(m.xAddUserVector("j17_bad2", "", "Nowhere + 1").IsValid);
                Assert.Equal(new[] { "UserVarParse", "UserVarParse" }, aborts.Posts);
            }
            var first = m.AddUserEquation("j17_twice", "", "Time + 1");
            // Adding an equation under an existing name reuses the first column, so values still
            // follow Time + 1; VariableCount stays 3 (Time, Temperature, j17_twice), showing
            // neither failed equation was added.
            var again = m.AddUserEquation("j17_twice", "", "Time + 2");
            Assert.Equal(first.GetDoubleValues(), again.GetDoubleValues());
            Assert.Equal(3, m.VariableCount);
        }

        [Fact]
        public void J20_DataExportWritesTheActiveDocumentAsExcelAndText()
        {
            var app = Host.Start();
            matrix();
            string dir = app.DataFolder + "/";
            // The Excel export is checked as tab-separated text: one line holds the column names
            // and another the 'Sheet' and 'Step 1' cells.
            Assert.True(DataExport.ExportToExcel(dir + "d.xls", true, false));
            Assert.True(DataExport.ExportToText(dir + "d.csv", false, false));
            Assert.True(DataExport.ExportToText(DataProxy.GetActiveDoc(), dir + "d.txt", true, false));
            Assert.Contains("Time\tTemperature", File.ReadAllLines(dir + "d.xls"));
            Assert.Contains("Sheet\tStep 1", File.ReadAllLines(dir + "d.xls"));
            // The .csv file is expected to hold row 1 comma-separated and the .txt file row 2
            // tab-separated.
            Assert.Contains("60,25", File.ReadAllLines(dir + "d.csv"));
            Assert.Contains("120\t30", File.ReadAllLines(dir + "d.txt"));
        }

        [Fact]
        public void J20_ExportsWithoutAnActiveDocumentPostNoActiveDoc()
        {
            var app = Host.Start();
            using (var aborts = new Aborts())
            {
                // No document is open, so both exports post NoActiveDoc and return false before
                // writing anything, leaving the data folder empty.
                Assert.False(DataExport.ExportToExcel(app.DataFolder + "/d.xls", true, true));
                Assert.False(DataExport.ExportToText(app.DataFolder + "/d.txt", true, true));
                Assert.Equal(new[] { "NoActiveDoc", "NoActiveDoc" }, aborts.Posts);
            }
            Assert.Empty(Directory.GetFiles(app.DataFolder));
        }

        [Fact]
        public void J20_BlocklyExportsWriteIntoAnExistingFolderOnly()
        {
            var app = Host.Start();
            matrix();
            // Blockly exports take only a folder; the file name is the active document's file name
            // without its extension, plus .txt, .xls or .xml.
            string dir = app.DataFolder + "/out/", name = Path.GetFileNameWithoutExtension(app.ActiveResultsDoc.FileName);
            Directory.CreateDirectory(dir);
            var b = new BlocklyHelper();
            Assert.True(b.ExportToText(",", false, dir));
            Assert.Contains("60,25", File.ReadAllLines(dir + name + ".txt"));
            // A second text export with a tab separator overwrites the same .txt file.
            Assert.True(b.ExportToText("\t", false, dir));
            Assert.Contains("60\t25", File.ReadAllLines(dir + name + ".txt"));
            Assert.True(b.ExportToExcel(false, false, dir));
            Assert.Contains("Time\tTemperature", File.ReadAllLines(dir + name + ".xls"));
            // The XML root element is TA for 'ta' and UNC for 'other'.
            Assert.True(b.ExportToXml("ta", dir));
            Assert.Equal("TA", XDocument.Load(dir + name + ".xml").Root.Name.LocalName);
            Assert.True(b.ExportToXml("other", dir));
            Assert.Equal("UNC", XDocument.Load(dir + name + ".xml").Root.Name.LocalName);
            // Exporting into a folder that does not exist posts InvalidDir once for each of the
            // three calls and does not create that folder.
            using (var aborts = new Aborts())
            {
                Assert.False(b.ExportToText(",", false, dir + "none"));
                b.ExportToExcel(false, false, dir + "none");
                b.ExportToXml("TA", dir + "none");
                Assert.Equal(3, aborts.Posts.Count(p => p == "InvalidDir"));
            }
            Assert.False(Directory.Exists(dir + "none"));
        }

        [Fact]
        public void J20_SendAnalysisAppliesAFileOrPostsWhatFailed()
        {
            var app = Host.Start();
            // chart.tri, holding one Time value, is saved before matrix() opens the active
            // document, so it stays open but inactive.
            string chart = Docs.Saved(app, "chart.tri", 1);
            matrix();
            // The batch analysis handler is cast to AnalysisHelper so the test can read the
            // analyses it applied.
            var analysis = (AnalysisHelper)app.PyThunkInterfaceFactory.BatchAnalysisHandler;
            File.WriteAllLines(app.DataFolder + "/good.txt", new[] { "Peak", "LineFit" });
            File.WriteAllLines(app.DataFolder + "/bad.txt", new[] { "Peak", "Bogus" });
            var b = new BlocklyHelper();
            using (var aborts = new Aborts())
            {
                // An empty file name makes both calls return false without posting anything.
                Assert.False(b.SendAllAnalysis("") || b.SendStepAnalysis(""));
                Assert.Empty(aborts.Posts);
                // Each line of the file names one analysis, and the analyses are applied in file
                // order.
                Assert.True(b.SendAllAnalysis(app.DataFolder + "/good.txt"));
                Assert.Equal(new[] { "Peak", "LineFit" }, analysis.Applied.Select(a => a.Name));
                // A file with an unknown analysis name posts Failed, and a chart name matching no
                // open document posts FileMissing.
                Assert.False(b.SendAllAnalysis(app.DataFolder + "/bad.txt"));
                Assert.False(b.SendStepAnalysis("nochart"));
                Assert.Equal(new[] { "Failed", "FileMissing" }, aborts.Posts);
                // The name lookup ignores case and extension, so 'CHART' finds chart.tri, and the
                // step analysis leaves that document with two results.
                Assert.True(b.SendStepAnalysis("CHART"));
                Assert.Equal(2, app.Documents.First(d => d.FileName == chart).Results.Count);
            }
        }
    }
}
