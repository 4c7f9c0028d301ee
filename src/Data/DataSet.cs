/*
 * Wraps one results document's results for scripts: constructors load, create or adopt a document,
 * and the rest read sample details, metadata and scalars, add or fetch zone matrices, and save or
 * close. A null results field marks the wrapper invalid, and most members check IsValid and return
 * empty, null or false instead of touching the document. Save, SaveAs and Close run their document
 * calls through the application's UI invoke. Hidden documents stay out of the file manager until
 * UnHide registers them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CalroVex.Utils;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral;
using CalroVex.CommonComponents.ResultsHandler.ResultsScalars;  // for open, close, SaveAs
using CalroVex.CommonComponents.PyThunk.Instrument.RheologyProcedure;
using CalroVex.CommonComponents.PyThunk.Instrument;
using CalroVex.Utils.PyThunk;

namespace CalroVex.CommonComponents.PyThunk.Data
{
    public class DataSet
    {
        /// <summary>
        /// Null when the document was not a results document, could not be loaded, or after Close;
        /// IsValid reads this field.
        /// </summary>
        private ResultsFile results;

        #region Constructors

        public DataSet(String fileName, Boolean isHidden = false)
        {
            // Hidden documents are loaded through the helper's hidden loader and stay out of the
            // file manager until UnHide.
            IAppDoc doc = isHidden ? dataHelper.LoadHiddenDocument(fileName) : dataHelper.LoadDocument(fileName);
            // A null document posts FileMissing; if control returns, results stay null and the
            // DataSet is invalid.
            if (doc == null)
            {
                PyNotify.PostErrorAbortHint(PyNotifyId.FileMissing, fileName);
            }
            if (doc is IResultsDoc)
            {
                results = (doc as IResultsDoc as IResults).Results;
            }
            IsHidden = isHidden;
        }

        /// <summary>Create a new Results doc.</summary>
        public DataSet(Boolean isHidden = false)
        {
            // The new document's running state is set to PlottingExclusive right after creation.
            IAppDoc doc = dataHelper.CreateNewDocument();
            if (doc != null && doc is IResultsDoc)
            {
                results = (doc as IResultsDoc as IResults).Results;
                (doc as IResultsDoc).RunningState = CalroVex.CommonComponents.ResultsHandler.RunningState.PlottingExclusive;
            }
            IsHidden = isHidden;

            // Adds one zone after creation, so a new DataSet has at least one matrix past the
            // index-row matrix; a failed creation leaves it invalid.
            if (IsValid)
                AddMatrix();    // Must go beyond IndexRowMatrix

            // Registration in the file manager happens only for visible documents, matching the
            // hidden path of the file-name constructor.
            if (!IsHidden)
            {
                dataHelper.AddDocumentToFileManager(doc);
            }
        }

        public DataSet(IAppDoc doc)
        {
            // A non-results document leaves results null, giving an invalid wrapper that still
            // reports not hidden.
            if (doc is IResultsDoc)
            {
                this.results = (doc as IResultsDoc as IResults).Results;
                IsHidden = false;
            }
        }
        #endregion

        public Boolean IsHidden { get; private set; }

        public Boolean IsValid { get { return results != null; } }

        public String FileName
        {
            get
            {
                if (!IsValid)
                {
                    return String.Empty;
                }
                // Returned in FileProxy's normalized form.
                return FileProxy.pythonicFileString(this.results.Doc.FileName);
            }
        }

        public Int32 ZoneCount
        {
            get { return this.results.Count; }
        }

        public Boolean MustSaveAs
        {
            // An invalid DataSet reads false and ignores writes.
            get
            {
                if (IsValid == false)
                {
                    return false;
                }
                return this.results.Doc.MustSaveAs;
            }
            set
            {
                if (IsValid == true)
                {
                    results.Doc.MustSaveAs = value;
                }
            }
        }

        /// <summary>
        /// Name, Notes, Operator and Project each read the sample's field and return an empty
        /// string when there are no results.
        /// </summary>
        public String Name
        {
            get
            {
                if (results != null)
                {
                    return results.Sample.Name;
                }
                return String.Empty;
            }
        }

        public Dictionary<String, String> GetMetaData()
        {
            if (IsValid)
                return results.Doc.Metadata;
            else
                return null;
        }

        public String[] MetaDataKeys
        {
            get
            {
                // Keys are copied into a new array, so later additions to the metadata do not
                // change the array returned.
                var myList = new List<string>();
                foreach (var k in results.Doc.Metadata.Keys)
                {
                    myList.Add(k);
                }
                return myList.ToArray();
            }
        }

        public String GetMetaData(String keyName)
        {
            if (IsValid)
            {
                // A missing key and an invalid DataSet both give an empty string, the same as a
                // key stored with an empty value.
                if (results.Doc.Metadata.ContainsKey(keyName))
                {
                    return results.Doc.Metadata[keyName];
                }
            }
            return String.Empty;
        }

        public void SetMetaData(string key, string value)
        {
            if (IsValid)
            {
                // A key that already exists gets the new value.
                results.Doc.Metadata[key] = value;
            }
        }

        public String Notes
        {
            get
            {
                if (results != null)
                {
                    return results.Sample.Notes;
                }
                return String.Empty;
            }
        }

        public String Operator
        {
            get
            {
                if (results != null)
                {
                    return results.Sample.Operator;
                }
                return String.Empty;
            }
        }

        public String Project
        {
            get
            {
                if (results != null)
                {
                    return results.Sample.Project;
                }
                return String.Empty;
            }
        }

        public Int32 ActiveZone
        {
            // Index of the active zone as the helper reports it for this document;
            // GetActiveDataMatrix treats -1 as none.
            get { return dataHelper.ActiveZoneIndex(Results.Doc); }
        }

        /// <summary>
        /// Lock and UnLock map to the document's StartTransaction and EndTransaction, so edits made
        /// between them fall inside one transaction.
        /// </summary>
        public void Lock()
        {
            results.Doc.StartTransaction();
        }

        public void UnLock()
        {
            results.Doc.EndTransaction();
        }

        /// <summary>UnHides a hidden doc</summary>
        public void UnHide()
        {
            // Only a hidden, valid DataSet is registered; later calls do nothing because IsHidden
            // is then false.
            if (IsHidden && IsValid)
            {
                dataHelper.AddDocumentToFileManager(this.results.Doc);
                IsHidden = false;
            }
        }

        public DataMatrix GetMatrix(Int32 zoneIndex)
        {
            // zoneIndex is passed to DataMatrix without a range check here.
            return new DataMatrix(results, zoneIndex);
        }

        /// <summary> Creates a new NON-CALCULATED Matrix on this dataset.</summary>
        public DataMatrix AddMatrix()
        {
            // The new zone is appended, so its index is the last one: with one zone, Count becomes
            // 2 and the new matrix gets index 1.
            results.AddZone();
            Int32 index = results.Count - 1;
            return new DataMatrix(results, index);
        }

        public Boolean Save()
        {
            bool brtn = false;
            if (IsValid)
            {
                // The save runs inside the UI invoke; brtn is set by the lambda and stays false
                // for an invalid DataSet.
                MainApp.App.InvokeForUI(new Action(() =>
                {
                    brtn = results.Doc.Save();
                }));
            }
            return brtn;
        }

        public Boolean SaveAs(String filename)
        {
            bool brtn = false;
            // The name is checked before the validity test, so a bad name is reported even for an
            // invalid DataSet.
            PyNotify.AbortIfBadFilename(filename);
            if (IsValid)
            {
                MainApp.App.InvokeForUI(new Action(() =>
                {
                    brtn = results.Doc.SaveAs(filename);
                }));
            }
            return brtn;
        }

        public Boolean Close(bool promptForSave = false)
        {
            Boolean brtn = false;
            if (this.IsValid)
            {
                // results is cleared before the helper closes the document, so this DataSet is
                // invalid afterwards even when the helper reports false.
                IAppDoc doc = results.Doc;
                results = null;
                MainApp.App.InvokeForUI(new Action(() =>
                {
                    brtn = dataHelper.CloseResultsDoc(doc, promptForSave);
                }));
            }
            return brtn;
        }

        public Boolean Reload()
        {
			return true;
        }

		public ProcedureProxy GetProcedure()
        {
            // Null when there are no results or no procedure; otherwise a new proxy around the
            // procedure.
            if (results != null && results.Procedure != null)
            {
                return new ProcedureProxy(results.Procedure);
            }
            return null;
        }

        public Boolean SaveProcedure(String procedureFileName)
        {
            if (results != null)
            {
                return true;
            }
            return false;
        }

        public Object GetScalarValue(String scalarName)
        {
            // The name is resolved by getScalar; turning the scalar, or a null for an unknown
            // name, into a value is left to DataUtils.
            return DataUtils.GetScalarValue(getScalar(scalarName));
        }

        public Boolean SetScalarValue(String scalarName, double scalarValue)
        {
            Scalar scalar = getScalar(scalarName);
            // Succeeds only for a scalar that exists, is numeric and accepts the value; the string
            // overload below takes only non-numeric scalars, so the wrong overload returns false.
            return (scalar != null &&
                scalar.IsNumeric &&
                scalar.SetNumericValue(scalarValue));
        }

        public Boolean SetScalarValue(String scalarName, String scalarString)
        {
            Scalar scalar = getScalar(scalarName);
            return (scalar != null &&
                    !scalar.IsNumeric &&
                    scalar.SetValue(scalarString));
        }

        public bool AddUserScalar(string scalarName, double value)
        {
            bool rtn = false;
            // Adds only when no main or user scalar has this name; the value is passed as its
            // ToString text and success means an AddUserScalarResult.Success result.
            if (getScalar(scalarName) == null)
            {
                rtn = (DataScalars.AddUserScalar(scalarName, value.ToString(), true) == AddUserScalarResult.Success);
            }
            return rtn;
        }

        /// <summary>Returns the list of scalars in the file.</summary>
        public List<string> GetScalars()
        {
            List<String> rtn = new List<string>();
			if(IsValid)
			{
                // Main-bucket names come first, then user scalars, each converted from its ID by
                // the helper.
                foreach (var scalar in this.DataScalars.MainBucket)
                {
                    rtn.Add(dataHelper.ScalarIdToName(scalar.Id));
                }
                foreach (var scalar in this.DataScalars.UserScalars)
                {
                    rtn.Add(dataHelper.ScalarIdToName(scalar.Id));
                }
            }  
            return rtn;
        }

        public GeometryProxy GetGeometry()
        {
            if (results != null && results.Geometry != null)
            {
                return new GeometryProxy(results.Geometry);
            }
            return null;
        }

        public IResultsFile Results
        {
            // Null for an invalid DataSet; DataProxy reaches the document through Results.Doc.
            get { return IsValid ? this.results : null; }
        }

        #region Helpers

        IDataHelper dataHelper
        {
            get { return (MainApp.App as IHasPyThunkInterfaceFactory).PyThunkInterfaceFactory.DataHelper; }
        }

        internal ScalarBucket FileScalars
        {
            get { return IsValid ? this.DataScalars.MainBucket : null; }
        }

        internal ResultsScalars DataScalars
        {
            get
            {
                if (!IsValid) return null;
                // A scalar pool that is not ResultsScalars also gives null here.
                return this.results.ScalarPool as ResultsScalars;
            }
        }

        internal Scalar getScalar(String scalarName)
        {
            // Main scalars are searched before user scalars and the first name match wins, so a
            // user scalar sharing a main scalar's name is never returned.
            ScalarBucket sb = this.DataScalars.MainBucket;
            if (sb != null)
            {
                foreach (var scalar in sb)
                {
                    if (dataHelper.ScalarIdToName(scalar.Id) == scalarName)
                    {
                        return scalar;
                    }
                }
            }
            sb = this.DataScalars.UserScalars;
            if (sb != null)
            {
                foreach (var scalar in sb)
                {
                    if (dataHelper.ScalarIdToName(scalar.Id) == scalarName)
                    {
                        return scalar;
                    }
                }
            }
            return null;
        }
        #endregion
    } // DataSet
}
