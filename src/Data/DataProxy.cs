/*
 * Static entry points let scripts find, load, activate, save and close results documents, list
 * files and build unique file names. Most methods fetch the application's document list or active
 * document, wrap a document in a DataSet, and hand the work to the DataHelper taken from the
 * application's interface factory. Lookups that find nothing return -1, null or an empty result,
 * or post an abort notification through PyNotify. A few instance methods cover signal lists, graph
 * view activation and writing rows of text to a file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalroVex.Utils;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.General;

using System.IO;


using CalroVex.CommonComponents.Variables;
using CalroVex.Utils.PyThunk;

namespace CalroVex.CommonComponents.PyThunk.Data
{
    public class DataProxy
    {

        public DataProxy()
        { }

        #region Doc/Results paths
        /// <summary>Check if a valid active doc exists</summary>
        public static Boolean HasActiveDoc
        {
            get
            {
                // True for any active document, whereas GetActiveDoc also requires it to be a
                // results document.
                return AppProxy.ActiveDoc != null;
            }
        }

        /// <summary>Returns the active Results document</summary>
        public static DataSet GetActiveDoc()
        {  
            IAppDoc doc = AppProxy.ActiveDoc;
            // A missing or non-results document posts NoActiveDoc; if control comes back, the
            // DataSet built below from a non-results document has no results and reports IsValid
            // false.
            if (doc == null || doc is IResultsDoc == false)
            {
                PyNotify.PostErrorAbort(PyNotifyId.NoActiveDoc, null);
            }
            return new DataSet(doc);
        }

        /// <summary>
        /// Return the active Results doc even if there is a docview with instrument settings
        /// </summary>
        /// <returns></returns>
        public static DataSet GetActiveResultsDoc()
        {  
            // Differs from GetActiveDoc only in where the document comes from; the same
            // NoActiveDoc check follows.
            IAppDoc doc = dataHelper.ActiveResultsDoc;
            if (doc == null || doc is IResultsDoc == false)
            {
                PyNotify.PostErrorAbort(PyNotifyId.NoActiveDoc, null);
            }
            return new DataSet(doc);
        }

        /// <summary>Returns the DataMatrix of the Active Doc's active zone.</summary>
        public static DataMatrix GetActiveDataMatrix()
        {
            DataSet activeDoc = GetActiveDoc();
            // ActiveZone is -1 when the document has no active zone; that case and an invalid
            // DataSet both post NoActiveZone.
            if (activeDoc != null && activeDoc.IsValid && activeDoc.ActiveZone != -1)
            {
                return activeDoc.GetMatrix(activeDoc.ActiveZone);
            }
            PyNotify.PostErrorAbort(PyNotifyId.NoActiveZone, null);
            return null;
        }

        // Loads a document by filename. Does not make it active.
        public static DataSet LoadDocument(String fileName)
        {
            PyNotify.AbortIfBadFilename(fileName);
            // An already-loaded document is only made active; a new one is loaded by the DataSet
            // constructor below but not activated. Either way the returned DataSet wraps whatever
            // the helper's LoadDocument gives for this name.
            if (dataHelper.IsDocumentLoaded(fileName))
            {
                SetActiveDocument(fileName);  // Reload just means make it active
            }
            return new DataSet(fileName);
        }
        public static void LoadDocumentMulti(string[] fileNames)
        {
            // Loads each name in order through LoadDocument, so already-loaded names are activated
            // one after another, and the DataSets built along the way are discarded.
            foreach (string filename in fileNames)
            {
                LoadDocument(filename);
            }
        }

        public static int GetZoneCount(String fileName)
        {
            string actualFilename;
            // IsDocumentLoadedEx resolves the given name to the name the document was loaded
            // under, which is then used to reach it; names that are not loaded return -1. The
            // count is the number of entries in the document's results, one per zone.
            if (dataHelper.IsDocumentLoadedEx(fileName, out actualFilename))
            {
                return ((dataHelper.LoadDocument(actualFilename) as IResultsDoc) as IResults).Results.Count;
            }
            return -1;
        }
        public static int GetZoneCount()
        {
            IAppDoc activeDoc = AppProxy.ActiveDoc;
            // Returns -1 rather than aborting when there is no active results document.
            if (activeDoc == null || activeDoc is IResultsDoc == false)
            {
                return -1;
            }
            return ((activeDoc as IResultsDoc) as IResults).Results.Count;
        }

        /// <summary>Close all loaded documents, saving or prompting according to the close mode.</summary>
        public static void SaveAndCloseAllDocuments(CloseMode closeMode = CloseMode.Save)
        {
            // Works over the document list read here at the start of the method.
            List<IAppDoc> allDocuments = (MainApp.App as IDocViewApp).DocumentManager.GetDocuments();
            // The YesToAll and NoToAll flags are cleared first so answers from an earlier prompt
            // run do not carry over; the prompting close below is what can set them.
            dataHelper.YesToAll = false;
            dataHelper.NoToAll = false;
            foreach (var doc in allDocuments)
            {
                DataSet ds = new DataSet(doc);
                switch (closeMode)
                {
                    case CloseMode.NoSave:
                        ds.Close();
                        break;
                    case CloseMode.Prompt:
                        ds.Close(promptForSave : true);
                        // After a prompt, Yes to all switches the rest of the loop to Save and No
                        // to all switches it to NoSave; e.g. with three documents and Yes to all
                        // on the first, the second and third are saved if dirty and closed without
                        // further prompts.
                        if (dataHelper.YesToAll) closeMode = CloseMode.Save;
                        if (dataHelper.NoToAll) closeMode = CloseMode.NoSave;
                        break;
                    case CloseMode.Save:
                        // Only dirty documents are saved before closing.
                        if (ds.Results.Doc.Dirty)
                        {
                            ds.Save();
                        }
                        ds.Close();
                        break;
                }
            }
        }

        public static void SaveAndCloseActiveDocument(CloseMode closeMode = CloseMode.Save)
        {
            // GetActiveDoc handles the missing-document case; the IsValid check skips all work
            // when the wrapped document has no results.
            var activeDoc = GetActiveDoc();
            if (activeDoc.IsValid)
            {
                switch (closeMode)
                {
                    case CloseMode.NoSave:
                        activeDoc.Close();
                        break;
                    case CloseMode.Prompt:
                        // Prompt mode shows a Save As dialog and saves, then closes; a document
                        // still unsaved (the dialog cancelled) asks before it is closed.
                        SaveAsActiveDocument();
                        activeDoc.Close(promptForSave: true);
                        break;
                    case CloseMode.Save:
                        // Clean documents skip both the save and the one-second pause and are
                        // closed at once.
                        if (activeDoc.Results.Doc.Dirty)
                        {
                            activeDoc.Save();

                            System.Threading.Thread.Sleep(1000);
                        }
                        activeDoc.Close();
                        break;
                }
            }
        }

        public static void SaveAsActiveDocument(string fileName = null)
        {
            var activeDoc = GetActiveDoc();

            // With no name given, a save dialog opens seeded with the document's current file
            // name; a null result from the dialog leaves fileName null and the save below is
            // skipped.
            if (fileName == null)
            {
                fileName = activeDoc.FileName;
                fileName = FileProxy.ShowTriosFileSave(null, fileName);
            }

            // Any other extension is replaced with .tri, e.g. C:\data\run1.txt becomes
            // C:\data\run1.tri and run1 becomes run1.tri; names already ending in .tri in any
            // letter case are kept.
            if (fileName != null && !fileName.EndsWith(".tri", StringComparison.OrdinalIgnoreCase))
            {
                fileName = Path.ChangeExtension(fileName, "tri");
            }
            if (activeDoc != null && activeDoc.IsValid && !string.IsNullOrEmpty(fileName))
            {
                activeDoc.SaveAs(fileName);
            }
        }
        public static void SaveAsTextActiveDocument(string fileName = null)
        {
            var activeDoc = GetActiveDoc();

            // Same dialog handling as SaveAsActiveDocument, but the name is then forced to a .txt
            // extension, e.g. run1.tri becomes run1.txt.
            if (fileName == null)
            {
                fileName = activeDoc.FileName;
                fileName = FileProxy.ShowTriosFileSave(null, fileName);
            }

            if (fileName != null && !fileName.EndsWith(".txt", StringComparison.OrdinalIgnoreCase))
            {
                fileName = Path.ChangeExtension(fileName, "txt");
            }

            var rtn = false;
            if (activeDoc != null && activeDoc.IsValid && !string.IsNullOrEmpty(fileName))
            {
                rtn = dataHelper.ExportFileToText(activeDoc.Results.Doc, fileName);
            }

            // rtn stays false when the name is null or empty, the document is invalid or the
            // export fails, and each of these posts FileSaveFailed with the name as the hint.
            if (!rtn)
            {
                PyNotify.PostErrorAbortHint(PyNotifyId.FileSaveFailed, fileName);
            }
        }

        public static void SaveActiveDocument()
        {
            DataSet ds = GetActiveDoc();
            // Saves under the current name; an invalid DataSet is skipped without notice.
            if (ds != null && ds.IsValid)
            {
                ds.Save();
            }
        }

        #endregion

        #region DataSet Retrieval
        public static void SetActiveDocument(String fileName)
        {
            // The requested name is lowercased and normalized once, and each loaded document's
            // name gets the same treatment below, so matching ignores letter case.
            fileName = FileProxy.pythonicFileString(fileName.ToLower());

            List<IAppDoc> allDocuments = (MainApp.App as IDocViewApp).DocumentManager.GetDocuments();
            // See if we just received a filename (no path) and compare
            // that to all loaded document names. Otherwise compare with
            // the entire path
            string path = System.IO.Path.GetDirectoryName(fileName);
            IAppDoc userDoc = null;
            // With no directory part, e.g. Sample1 or sample1.tri, the file name without extension
            // is compared against every results document, so either form finds
            // C:\data\sample1.tri; the first match wins.
            if (path == null || path.Length == 0)
            {
                string fileNameOnly = System.IO.Path.GetFileNameWithoutExtension(fileName);
                foreach (var doc in allDocuments)
                {
                    if (doc is IResultsDoc && System.IO.Path.GetFileNameWithoutExtension(doc.FileName.ToLower()) == fileNameOnly)
                    {
                        userDoc = doc;
                        break;
                    }
                }
            }
            // Runs when the name had a directory or the short match failed, comparing the whole
            // normalized lowercase path of each results document.
            if(userDoc == null)
            {
                foreach (var doc in allDocuments)
                {
                    if (doc is IResultsDoc && FileProxy.pythonicFileString(doc.FileName.ToLower()) == fileName)
                    {
                        userDoc = doc;
                        break;
                    }
                }
            }

            if (userDoc != null)
            {
                SetActiveDataSet(new DataSet(userDoc));
            }
            else
            {
                // The hint carries the normalized lowercase name, not the caller's original
                // spelling.
                PyNotify.PostErrorAbortHint(PyNotifyId.FileMissing, fileName);
            }
        }

        public static void SetActiveDataSet(DataSet ds)
        {
            // Activation is done by asking the helper to display the document.
            dataHelper.DisplayDocument(ds.Results.Doc);
        }

        public static DataSet GetOnlineDoc()
        {
            // Wraps whatever AppProxy reports as the online document; a null or non-results
            // document gives an invalid DataSet.
            return new DataSet(AppProxy.OnlineDoc);
        }

        public static DataSet GetExperimentDoc()
        {
            var docs = (MainApp.App as IDocViewApp).DocumentManager.GetDocuments();

            // Returns the first document, in document-manager order, that IsExperimentDoc accepts,
            // or null when none qualifies.
            for (int i = 0; i < docs.Count; i++)
            {
                if (IsExperimentDoc(docs[i]))
                {
                    return new DataSet(docs[i]);
                }
            }

            return null;
        }

        public static DataSet GetDocument(int index)
        {
            List<IAppDoc> allDocuments = (MainApp.App as IDocViewApp).DocumentManager.GetDocuments();
            // index counts every document in the manager, not only results documents, so its range
            // can exceed DocCount. An out-of-range index reaches the Boolean constructor, which
            // creates and registers a new results document.
            if (index >= 0 && index < allDocuments.Count)
            {
                return new DataSet(allDocuments[index]);
            }
            return new DataSet(false);
        }

        #endregion

        public static int DocCount
        {
            get
            {
                // Counts only results documents among all documents the manager holds.
                int count = 0;
                List<IAppDoc> allDocuments = (MainApp.App as IDocViewApp).DocumentManager.GetDocuments();
                foreach (var doc in allDocuments)
                {
                    if (doc is IResultsDoc)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        static public List<String> DocFilenames
        {
            get
            {
                List<String> docFilenames = new List<string>();
                List<IAppDoc> allDocuments = (MainApp.App as IDocViewApp).DocumentManager.GetDocuments();
                foreach (var doc in allDocuments)
                {
                    if (doc is IResultsDoc)
                    {
                        // Names are normalized but keep their letter case, unlike the lowercase
                        // comparison in SetActiveDocument.
                        docFilenames.Add(FileProxy.pythonicFileString(doc.FileName));
                    }
                }
                return docFilenames;
            }
        }

        public List<Guid> GetAbstractSignalIds(String instrumentTypeName, String procedureTypeString, Boolean bExtended = false)
        {
            // The list comes straight from the helper for the given instrument type name and
            // procedure type string.
            return dataHelper.BuildAbstractSignalList(instrumentTypeName, procedureTypeString, bExtended);
        }
        public List<String> GetAbstractSignalNames(String instrumentTypeName, String procedureTypeString, Boolean bExtended = false)
        {
            List<Guid> rawList = dataHelper.BuildAbstractSignalList(instrumentTypeName, procedureTypeString, bExtended);
            List<String> nameList = new List<string>();
            // Names come out in the same order as the IDs from BuildAbstractSignalList, one per
            // ID.
            foreach (Guid id in rawList)
            {
                nameList.Add(dataHelper.VariableIdToName(id));
            }
            return nameList;
        }
        public static String[] GetTriFileNames(String pathName, Boolean recursive)
        {
            // A null or empty path returns an empty array without notice; a path that is not an
            // existing directory posts InvalidDir.
            if (pathName != null && pathName.Length > 0)
            {
                if (!System.IO.Directory.Exists(pathName))
                {
                    PyNotify.PostErrorAbort(PyNotifyId.InvalidDir, null);
                    return new string[0];
                }
                // Only files matching *.tri are returned, searched in subfolders too when
                // recursive is true.
                SearchOption opt = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
                return FileProxy.pythonicFileArray(System.IO.Directory.GetFiles(pathName, "*.tri", opt));
            }
            return new string[0];
        }

        public static List<String> GetTriFileNamesList(String pathName, Boolean recursive)
        {
            return new List<string>(GetTriFileNames(pathName, recursive));
        }

        public static String[] GetFileNames(String pathName, String filter = "*.*", Boolean recursive = false)
        {
            // Unlike GetTriFileNames, the path is not checked first, so a missing directory
            // reaches Directory.GetFiles, which throws.
            SearchOption opt = recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly;
            return FileProxy.pythonicFileArray(System.IO.Directory.GetFiles(pathName, filter, opt));
        }

        public static string MakeUniqueFile(string dataPath, string fileRoot, string extension = ".tri")
        {
            // A candidate must be absent both from the loaded results documents and from disk.
            List<string> docFilenames = DataProxy.DocFilenames;

            // The extension of fileRoot is replaced, e.g. dataPath C:\data, fileRoot run and .tri
            // give C:\data\run.tri when that is free.
            string testName = Path.ChangeExtension(fileRoot, extension);
            string fullFile = Path.Combine(dataPath, testName);
            if (!docFilenames.Contains(fullFile) && !File.Exists(fullFile))
            {
                return fullFile;
            }

            int count = 1;
            // On a clash, numbered suffixes are tried from 1 upward: run-1.tri, then run-2.tri,
            // until one is free.
            do
            {
                testName = string.Format("{0}-{1}", fileRoot, count++);
                testName = Path.ChangeExtension(testName, extension);
                fullFile = Path.Combine(dataPath, testName);
            }
            while (docFilenames.Contains(fullFile) || File.Exists(fullFile));

            return fullFile;
        }

        #region private helpers
        static bool IsExperimentDoc(IAppDoc doc)
        {
            bool experimentDoc = false;
            // A document counts as an experiment only when it is a results document, its running
            // state is Running and it has an instrument.
            if (doc is IResultsDoc)
            {
                IResultsDoc resultsDoc = doc as IResultsDoc;
                if (resultsDoc != null && resultsDoc.RunningState == RunningState.Running)
                {
                    if (resultsDoc.Instrument != null)
                    {
                        experimentDoc = true;
                    }
                }
            }

            return experimentDoc;
        }
        #endregion
        #region things we may or may not support
        public Boolean ActivateGraphView(String name)
        {
            Boolean brtn = false;
            IResultsDoc activeRDoc = AppProxy.ActiveDoc as IResultsDoc;
            if (activeRDoc != null)
            {
                // Every view whose title matches is activated and waited for in turn, so the
                // result reflects the last match; no active results document or no matching title
                // gives false.
                foreach (var fe in activeRDoc.PhysicalViews)
                {
                    if (fe.Title == name)
                    {
                        activeRDoc.ActiveView = fe.Settings;
                        brtn = WaitForActiveView(fe);
                    }
                }
            }
            return brtn;
        }


        public Boolean SaveArrayToFile(String fileName, String[] rowStrings, Boolean bOverWrite)
        {
            PyNotify.AbortIfNull(fileName);
            PyNotify.AbortIfNull(rowStrings);
            // A bare file name is in the current directory.
            String dirname = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(fileName));
            try
            {
                // A missing folder is created first; any failure there posts InvalidDir and
                // returns false.
                if (!System.IO.Directory.Exists(dirname))
                {
                    System.IO.Directory.CreateDirectory(dirname);
                }
            }
            catch (Exception)
            {
                PyNotify.PostErrorAbort(PyNotifyId.InvalidDir, null);
                return false;
            }
            try
            {
                // Overwrite replaces the file, otherwise rows are appended, creating the file if
                // needed; each string becomes one line, and a write failure posts InvalidFileName.
                if (bOverWrite)
                {
                    System.IO.File.WriteAllLines(fileName, rowStrings);
                }
                else
                {
                    System.IO.File.AppendAllLines(fileName, rowStrings);
                }
            }
            catch (Exception)
            {
                PyNotify.PostErrorAbort(PyNotifyId.InvalidFileName, null);
                return false;
            }
            return true;
        }
        /// <summary>Write 'Rows' of any array, where the str() method can build a string.</summary>
        public Boolean SaveArrayToFile(String fileName, object[] rowObjs, Boolean bOverWrite)
        {
            PyNotify.AbortIfNull(fileName);
            PyNotify.AbortIfNull(rowObjs);
            List<String> termString = new List<String>();
            foreach(object obj in rowObjs)
            {
                termString.Add(obj.ToString());
            }
            return SaveArrayToFile(fileName, termString.ToArray(), bOverWrite);
        }
        #endregion

        #region private helpers
        Boolean WaitForActiveView(IAppView view)
        {
            Boolean bRtn = true;
            IAppViewSettings currentViewSettings = view.Settings;
            // The start time is taken once; the loop polls every second and gives up, returning
            // false, once more than 30 seconds have passed since then.
            DateTime waitTill = DateTime.Now;
            while ((AppProxy.ActiveDoc as IViewableDoc).ActiveView != currentViewSettings)
            {
                System.Threading.Thread.Sleep(1000);
                if (waitTill.AddSeconds(30) < DateTime.Now)
                {
                    bRtn = false;
                    break;
                }
            }
            return bRtn;
        }

        static IDataHelper dataHelper
        {
            // Looked up through the application's interface factory on every access rather than
            // stored.
            get { return (MainApp.App as IHasPyThunkInterfaceFactory).PyThunkInterfaceFactory.DataHelper; }
        }
        #endregion
    }
} // DataProxy
