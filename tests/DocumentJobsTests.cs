/*
 * Covers loading, activating, saving, closing and querying documents through DataProxy and
 * DataSet, along with the scalar, metadata, attachment and file-list helpers. Docs provides
 * fixtures: Saved writes a one-column document into the data folder and returns its path, and
 * AnswerSaveDialog fills in a save dialog from a background thread so a Prompt-mode close can
 * complete. Each test starts the host, builds documents, calls the API, then checks DataProxy
 * state, file contents, HostLog lines or the notification names an Aborts scope collected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CalroVex.CommonComponents.ApplicationSupport.Results;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.PyThunk;
using CalroVex.CommonComponents.PyThunk.Data;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.HostStandIn;
using CalroVex.Utils;
using TANotificationCenter;
using Xunit;

namespace PyThunk.Tests
{
    static class Docs
    {
        /// <summary>A new document (through src) with a Time column of the values, saved under the name in the data folder.</summary>
        public static string Saved(StandInApp app, string name, params double[] times)
        {
            // Creating the DataSet makes it the active document, so the most recently saved file
            // is also the active one, which several tests rely on.
            var ds = new DataSet();
            ds.GetMatrix(0).AddUserVector("Time", "s").SetDoubleValues(times);
            string path = Path.Combine(app.DataFolder, name);
            // SaveAs is asserted here so that a failed save stops the calling test at once.
            Assert.True(ds.SaveAs(path));
            return path;
        }

        /// <summary>Answers src's save dialog with the file name once it shows.</summary>
        public static void AnswerSaveDialog(string fileName)
        {
            // The dialog is answered from a background thread that polls while the test thread is
            // inside the call that shows it; IsBackground keeps this thread from holding the
            // process open.
            new Thread(() =>
            {
                Form f = null;
                // Polls every 100 ms for at most 100 tries, about ten seconds; if no form titled
                // 'Save … File' appears, the thread ends without answering.
                for (int i = 0; f == null && i < 100; i++)
                {
                    Thread.Sleep(100);
                    f = Application.OpenForms.Cast<Form>().FirstOrDefault(x => x.Text.StartsWith("Save ") && x.Text.EndsWith(" File"));
                }
                if (f == null) return;
                // The controls are changed through Invoke so that the work runs on the dialog's
                // own UI thread.
                f.Invoke(new Action(() =>
                {
                    // The second ComboBox in depth-first order is taken as the file-name box, and
                    // the Save button is found by its caption.
                    all(f).OfType<ComboBox>().ElementAt(1).Text = fileName;
                    all(f).OfType<Button>().First(b => b.Text == "Save").PerformClick();
                }));
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Yields every descendant depth-first, each control before its children; the ElementAt
        /// index above depends on this order.
        /// </summary>
        static IEnumerable<Control> all(Control c)
        {
            foreach (Control x in c.Controls) { yield return x; foreach (var y in all(x)) yield return y; }
        }
    }

    public class DocumentJobsTests
    {
        [Fact]
        public void J14_ADocumentSavedInOneSessionLoadsBackInAnother()
        {
            // The second Host.Start begins a new session, and the file saved in the first one is
            // loaded back from disk as the only and active document.
            var first = Host.Start();
            string path = Docs.Saved(first, "run.tri", 1, 2, 3);
            Host.Start();
            var ds = DataProxy.LoadDocument(path);
            Assert.Equal(1, DataProxy.DocCount);
            Assert.Equal(path, DataProxy.GetActiveDoc().FileName);
            Assert.Equal(new[] { 1.0, 2, 3 }, ds.GetMatrix(0).GetVector("time").GetDoubleValues());
        }

        [Fact]
        public void J14_ActiveDocumentLookupsPostNoActiveDocWithoutOne()
        {
            Host.Start();
            using (var aborts = new Aborts())
            {
                // The three calls post four notifications in all: NoActiveDoc three times, then
                // NoActiveZone last; the matrix lookup returns null.
                Assert.False(DataProxy.GetActiveDoc().IsValid);
                Assert.False(DataProxy.GetActiveResultsDoc().IsValid);
                Assert.Null(DataProxy.GetActiveDataMatrix());
                Assert.Equal(new[] { "NoActiveDoc", "NoActiveDoc", "NoActiveDoc", "NoActiveZone" }, aborts.Posts);
            }
        }

        [Fact]
        public void J14_LoadDocumentRejectsBadNamesReactivatesLoadedOnesAndReportsMissingFiles()
        {
            var app = Host.Start();
            string run = Docs.Saved(app, "run.tri", 1);
            // Opening a new document leaves run.tri inactive, so the load below has to reactivate
            // it.
            new DataSet();
            using (var aborts = new Aborts())
            {
                // Loading an already open file through a path that differs only in case returns
                // the open document and activates it, without posting.
                Assert.Equal(run, DataProxy.LoadDocument(run.ToUpper()).FileName);
                Assert.Equal(run, app.ActiveResultsDoc.FileName);
                Assert.Empty(aborts.Posts);
                // A name containing '|' posts InvalidFileName; a well-formed path to an absent
                // file posts FileMissing followed by ':' and the path.
                Assert.False(DataProxy.LoadDocument("bad|name.tri").IsValid);
                Assert.Equal("InvalidFileName", aborts.Posts[0]);
                aborts.Posts.Clear();
                string missing = Path.Combine(app.DataFolder, "missing.tri");
                Assert.False(DataProxy.LoadDocument(missing).IsValid);
                Assert.Equal(new[] { "FileMissing:" + missing }, aborts.Posts);
            }
        }

        [Fact]
        public void J14_HiddenDocumentsStayOutOfTheListUntilUnhidden()
        {
            var app = Host.Start();
            string run = Docs.Saved(app, "run.tri", 1);
            // The saved document is removed so that the same file can be reopened hidden.
            app.RemoveDocument(app.ActiveResultsDoc);
            // The true flag opens documents hidden: both are valid and the new one already has one
            // zone, yet DocCount stays 0 until UnHide adds the file to DocFilenames.
            var hidden = new DataSet(run, true);
            var hiddenNew = new DataSet(true);
            Assert.True(hidden.IsValid && hiddenNew.IsValid);
            Assert.Equal(1, hiddenNew.ZoneCount);
            Assert.Equal(0, DataProxy.DocCount);
            hidden.UnHide();
            Assert.Equal(new[] { run }, DataProxy.DocFilenames);
        }

        /// <summary>
        /// Each row gives the name passed to SetActiveDocument and the bare name expected to become
        /// active, or null when the lookup must fail; '{0}' is replaced by the data folder in upper
        /// case.
        /// </summary>
        [Theory]
        [InlineData("RUN", "run")]
        [InlineData("Run.xyz", "run")]
        [InlineData("{0}/RUN.TRI", "run")]
        [InlineData("{0}/run", null)]
        [InlineData("nothing", null)]
        public void J14_SetActiveDocumentMatchesBareNamesThenPathsCaseInsensitively(string given, string expected)
        {
            var app = Host.Start();
            Docs.Saved(app, "run.tri", 1);
            string other = Docs.Saved(app, "other.tri", 1);
            using (var aborts = new Aborts())
            {
                // Bare names match ignoring case and extension, so 'Run.xyz' finds run.tri; a full
                // path must carry .tri, so '{0}/run' fails just like 'nothing'.
                DataProxy.SetActiveDocument(string.Format(given, app.DataFolder.ToUpper()));
                // On failure other.tri, saved last, stays active and exactly one FileMissing is
                // posted.
                Assert.Equal(expected == null ? other : Path.Combine(app.DataFolder, expected + ".tri"), app.ActiveResultsDoc.FileName);
                Assert.Equal(expected == null ? 1 : 0, aborts.Posts.Count(p => p.StartsWith("FileMissing")));
            }
        }

        [Fact]
        public void J14_DocumentIndexZoneCountsExperimentAndOnlineDocs()
        {
            var app = Host.Start();
            string run = Docs.Saved(app, "run.tri", 1);
            // Wrapping the active results doc adds a second zone to run.tri; GetZoneCount finds
            // documents by bare name and returns -1 when none matches.
            new DataSet(app.ActiveResultsDoc).AddMatrix();
            Assert.Equal(2, DataProxy.GetZoneCount("run"));
            Assert.Equal(-1, DataProxy.GetZoneCount("elsewhere"));
            // The document list holds run.tri at index 0 and a different document at index 1.
            Assert.Equal(run, DataProxy.GetDocument(0).FileName);
            Assert.NotEqual(run, DataProxy.GetDocument(1).FileName);
            Assert.Equal(2, DataProxy.DocCount);

            // The experiment doc is reported only once the instrument runs it; creating the
            // experiment is not enough, and while running it is also the online doc.
            Assert.Null(DataProxy.GetExperimentDoc());
            Assert.False(DataProxy.GetOnlineDoc().IsValid);
            app.PyThunkInterfaceFactory.ProcHelper.CreateNewExperiment();
            Assert.Null(DataProxy.GetExperimentDoc());
            app.Instrument.Run(app.ExperimentDoc);
            Assert.Equal(app.ExperimentDoc.FileName, DataProxy.GetExperimentDoc().FileName);
            Assert.Equal(app.ExperimentDoc.FileName, DataProxy.GetOnlineDoc().FileName);
            app.Instrument.StopTest(true);
        }

        [Fact]
        public void J15_SaveAndCloseAllInSaveModeSavesOnlyDirtyDocuments()
        {
            var app = Host.Start();
            string dirty = Docs.Saved(app, "dirty.tri", 1);
            string clean = Docs.Saved(app, "clean.tri", 1);
            // app.Documents[0] is dirty.tri, saved first; editing one of its values marks only
            // that document as changed.
            new DataSet(app.Documents[0]).GetMatrix(0).GetVector("time").SetDoubleValue(5, 0);
            // The log length is recorded so that only lines written by the close call are checked.
            int before = HostLog.Lines.Count;
            DataProxy.SaveAndCloseAllDocuments(CloseMode.Save);
            var log = HostLog.Lines.Skip(before).ToList();
            Assert.Contains("document saved " + dirty, log);
            Assert.DoesNotContain("document saved " + clean, log);
            Assert.Equal(0, DataProxy.DocCount);
            // The saved file contains the edited value written as 5.0.
            Assert.Contains("5.0", File.ReadAllText(dirty));
        }

        [Fact]
        public void J15_SaveAsForcesTriAndSaveAsTextForcesTxtOrPostsFileSaveFailed()
        {
            var app = Host.Start();
            var ds = DataProxy.GetDocument(0);
            string dir = app.DataFolder + "/";
            using (var aborts = new Aborts())
            {
                // SaveAs replaces any extension with .tri and renames the document; SaveAsText
                // writes a .txt file, adding the extension when it is missing.
                DataProxy.SaveAsActiveDocument(dir + "a.dat");
                Assert.Equal(dir + "a.tri", ds.FileName);
                Assert.True(File.Exists(dir + "a.tri"));
                DataProxy.SaveAsTextActiveDocument(dir + "b");
                Assert.True(File.Exists(dir + "b.txt"));
                // The folder 'no' does not exist, so the text save fails, and the post carries the
                // path already changed to .txt.
                DataProxy.SaveAsTextActiveDocument(dir + "no/c.csv");
                Assert.Equal(new[] { "FileSaveFailed:" + dir + "no/c.txt" }, aborts.Posts);
            }
            // The document is still valid after the failed text save, and Close invalidates it.
            Assert.True(ds.Save());
            Assert.True(ds.Close());
            Assert.False(ds.IsValid);
        }

        [Fact]
        public void J15_SaveAndCloseActiveInPromptModeAsksWithTheSaveDialogThenCloses()
        {
            var app = Host.Start();
            new DataSet();
            // The answering thread is started before the Prompt-mode close that shows the dialog;
            // the .dat name typed into it is saved as asked.tri.
            Docs.AnswerSaveDialog(app.DataFolder + "/asked.dat");
            DataProxy.SaveAndCloseActiveDocument(CloseMode.Prompt);
            Assert.True(File.Exists(app.DataFolder + "/asked.tri"));
            Assert.Equal(0, DataProxy.DocCount);
        }

        [Fact]
        public void J15_SaveAndCloseActiveInNoSaveAndSaveModes()
        {
            var app = Host.Start();
            string a = Docs.Saved(app, "a.tri", 1);
            string b = Docs.Saved(app, "b.tri", 1);
            // b.tri, saved last, is active: NoSave closes it without writing 7, which leaves a.tri
            // active for the Save-mode close.
            DataProxy.GetActiveDataMatrix().GetVector("time").SetDoubleValue(7, 0);
            DataProxy.SaveAndCloseActiveDocument(CloseMode.NoSave);
            Assert.DoesNotContain("7.0", File.ReadAllText(b));
            DataProxy.GetActiveDataMatrix().GetVector("time").SetDoubleValue(8, 0);
            DataProxy.SaveAndCloseActiveDocument(CloseMode.Save);
            Assert.Contains("8.0", File.ReadAllText(a));
            Assert.Equal(0, DataProxy.DocCount);
        }

        /// <summary>
        /// Each row lists the answers to the per-document prompts in turn and the expected saved
        /// flags for a, b and c; a ToAll answer covers every remaining document, so Yes then
        /// NoToAll saves only a.
        /// </summary>
        [Theory]
        [InlineData("YesToAll\n", "111")]
        [InlineData("Yes\nNoToAll\n", "100")]
        [InlineData("No\nYes\nNo\n", "010")]
        public void J15_PromptedCloseAllHoldsAToAllAnswerForTheRemainingDocuments(string answers, string saved)
        {
            var app = Host.Start();
            var paths = new[] { "a.tri", "b.tri", "c.tri" }.Select(n => Docs.Saved(app, n, 1)).ToList();
            // Every open document gets an edit so that each one is prompted for.
            foreach (var doc in app.Documents) new DataSet(doc).GetMatrix(0).GetVector("time").SetDoubleValue(9, 0);
            Host.Answering(answers, () => { DataProxy.SaveAndCloseAllDocuments(CloseMode.Prompt); return 0; });
            Assert.Equal(saved, string.Concat(paths.Select(p => File.ReadAllText(p).Contains("9.0") ? "1" : "0")));
            Assert.Equal(0, DataProxy.DocCount);
        }

        [Fact]
        public void J18_SampleInformationMetadataAndScalarsOfADocument()
        {
            var app = Host.Start();
            // A results document is built directly with sample fields, four typed scalars and one
            // metadata entry, then added so DataProxy sees it as the active document.
            var doc = new ResultsDocBase(Path.Combine(app.DataFolder, "r.tri"));
            var r = doc.Results;
            r.Sample.Name = "PS-1"; r.Sample.Notes = "dried"; r.Sample.Operator = "ann"; r.Sample.Project = "P7";
            var when = new DateTime(2024, 5, 6, 7, 8, 9);
            r.ScalarPool.MainBucket.Add(new Scalar(ScalarManager2.Instance.Define("Doc run count", ValueStorageType.Int32), 4));
            r.ScalarPool.MainBucket.Add(new Scalar(ScalarManager2.Instance.Define("Doc run date", ValueStorageType.DateTime), when));
            r.ScalarPool.MainBucket.Add(new Scalar(ScalarManager2.Instance.Define("Doc mass", ValueStorageType.Double), 1.5));
            r.ScalarPool.MainBucket.Add(new Scalar(ScalarManager2.Instance.Define("Doc pan", ValueStorageType.String), "Tzero"));
            doc.Metadata["batch"] = "B1";
            app.AddDocument(doc);

            var ds = DataProxy.GetActiveDoc();
            Assert.Equal(new[] { "PS-1", "dried", "ann", "P7" }, new[] { ds.Name, ds.Notes, ds.Operator, ds.Project });
            // GetScalarValue returns each value in its stored type and null for an unknown name.
            Assert.Equal(new object[] { 4, when, 1.5, "Tzero", null },
                new[] { "Doc run count", "Doc run date", "Doc mass", "Doc pan", "None" }.Select(ds.GetScalarValue).ToArray());
            Assert.True(ds.SetScalarValue("Doc mass", 2.5) && ds.SetScalarValue("Doc pan", "Al"));
            // SetScalarValue rejects any value whose type differs from the scalar's storage type,
            // and any unknown name.
            Assert.False(ds.SetScalarValue("Doc mass", "3") || ds.SetScalarValue("Doc pan", 3.0) || ds.SetScalarValue("None", 1.0));
            Assert.Equal(new object[] { 2.5, "Al" }, new[] { ds.GetScalarValue("Doc mass"), ds.GetScalarValue("Doc pan") });
            Assert.True(ds.AddUserScalar("Target", 12.5));
            // AddUserScalar fails for a name already in use, whether by a user scalar or a defined
            // one; GetScalars lists the defined scalars in insertion order and user scalars after
            // them.
            Assert.False(ds.AddUserScalar("Target", 1) || ds.AddUserScalar("Doc mass", 1));
            Assert.Equal(new[] { "Doc run count", "Doc run date", "Doc mass", "Doc pan", "Target" }, ds.GetScalars());
            Assert.Equal(12.5, ds.GetScalarValue("Target"));

            // Setting a key again replaces its value; keys come back as batch then lab, and an
            // absent key returns an empty string rather than null.
            ds.SetMetaData("lab", "south");
            ds.SetMetaData("lab", "north");
            Assert.Equal(new[] { "batch", "lab" }, ds.MetaDataKeys);
            Assert.Equal("north", ds.GetMetaData("lab"));
            Assert.Equal("", ds.GetMetaData("none"));
            Assert.Equal(2, ds.GetMetaData().Count);
        }

        [Fact]
        public void J18_ProcedureGeometryAndAttachmentsOfADocument()
        {
            var app = Host.Start();
            // The blank DataSet wraps the active results doc, so Procedure and Geometry set on
            // that doc's Results afterwards are seen through it.
            var blank = new DataSet();
            Assert.Null(blank.GetProcedure());
            Assert.Null(blank.GetGeometry());
            var r = app.ActiveResultsDoc.Results;
            r.Procedure = new Procedure();
            // One Oscillation step is added, so step_count reads 1.
            r.Procedure.AddStep(new Procedure { ProcedureType = ProcedureType.Oscillation });
            r.Geometry = new StandInGeometry("40 mm plate", GeometryType.ParallelPlate, "plate.tgeo");
            Assert.Equal(1, blank.GetProcedure().step_count);
            Assert.Equal("40 mm plate", blank.GetGeometry().Name);

            var m = r[0].Matrix;
            // PointCount is set to 2 so that row 1 exists to hold attachments.
            m.PointCount = 2;
            m.AddAttachment(1, new Attachment(AttachmentType.Text, "note"));
            m.AddAttachment(1, new Attachment(AttachmentType.Image, "picture"));
            var dm = blank.GetMatrix(0);
            Assert.False(dm.HasAttachment(0));
            Assert.True(dm.HasAttachment(1));
            // Attachments come back in the order they were added; a type filter keeps only
            // matching ones and may return none.
            Assert.Equal(new object[] { "note", "picture" }, dm.GetAttachments(1));
            Assert.Equal(new object[] { "picture" }, dm.GetAttachments(1, AttachmentType.Image));
            Assert.Empty(dm.GetAttachments(1, AttachmentType.Spectrum));
        }

        [Fact]
        public void J19_FileListsAndUniqueNames()
        {
            var app = Host.Start();
            string dir = app.DataFolder;
            // The folder holds a .tri at the top, one in a subfolder and a .txt file; run-1.tri is
            // saved and then deleted, so it no longer exists on disk.
            Directory.CreateDirectory(dir + "/sub");
            File.WriteAllText(dir + "/run.tri", "");
            File.WriteAllText(dir + "/sub/deep.tri", "");
            File.WriteAllText(dir + "/notes.txt", "");
            new DataSet().SaveAs(dir + "/run-1.tri");
            File.Delete(dir + "/run-1.tri");
            using (var aborts = new Aborts())
            {
                // The bool selects recursion: false finds only run.tri, true adds deep.tri; an
                // empty folder name returns nothing without posting, while a missing folder posts
                // InvalidDir.
                Assert.Equal(new[] { "run.tri" }, DataProxy.GetTriFileNames(dir, false).Select(Path.GetFileName));
                Assert.Equal(new[] { "deep.tri", "run.tri" }, DataProxy.GetTriFileNamesList(dir, true).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Empty(DataProxy.GetTriFileNames("", true));
                Assert.Empty(aborts.Posts);
                Assert.Empty(DataProxy.GetTriFileNames(dir + "/none", true));
                Assert.Equal(new[] { "InvalidDir" }, aborts.Posts);
            }
            Assert.Equal(new[] { dir + "/notes.txt" }, DataProxy.GetFileNames(dir, "*.txt"));
            // MakeUniqueFile returns run-2.tri even though run-1.tri was deleted, and returns the
            // bare name when no file uses it.
            Assert.Equal(dir + "/run-2.tri", DataProxy.MakeUniqueFile(dir, "run"));
            Assert.Equal(dir + "/new.tri", DataProxy.MakeUniqueFile(dir, "new"));
        }

        [Fact]
        public void J19_SaveArrayToFileWritesOrAppendsLinesIntoNewFolders()
        {
            var app = Host.Start();
            // The folders a/b do not exist yet, and SaveArrayToFile creates them.
            string file = app.DataFolder + "/a/b/rows.txt";
            var dp = new DataProxy();
            Assert.True(dp.SaveArrayToFile(file, new[] { "x,y", "1,2" }, true));
            // With false the call appends, writing each element on its own line as text (3, 4.5);
            // with true it replaces the file's contents.
            Assert.True(dp.SaveArrayToFile(file, new object[] { 3, 4.5 }, false));
            Assert.Equal(new[] { "x,y", "1,2", "3", "4.5" }, File.ReadAllLines(file));
            Assert.True(dp.SaveArrayToFile(file, new[] { "only" }, true));
            Assert.Equal(new[] { "only" }, File.ReadAllLines(file));
        }
    }
}
