/*
 * Wraps one results matrix and the zone it belongs to for scripts, and resolves variables by name
 * through the global VariablesManager. A matrix is built either from a results file and a zone
 * index, in which case the zone is read from the file, or from a bare ResultsMatrix, which uses
 * the matrix's own zone. Name lookups try short names first and then full names, both
 * case-insensitively, and the Guid they return drives vectors, matrices and column checks. New
 * user columns are made inside a transaction on the matrix: a user variable is found or registered
 * first, then a column is added and may be filled with a constant.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using CalroVex.CommonComponents.General;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Variables;
using CalroVex.Utils.PyThunk;
using ResultsColumn = CalroVex.CommonComponents.ResultsHandler.ResultsColumn;
using MainApp = CalroVex.Utils.MainApp;


namespace CalroVex.CommonComponents.PyThunk.Data
{
    public class DataMatrix
    {
        private ResultsFile resultsParent;              // matrix may not have a parent
        private ResultsMatrix matrix;
        /// <summary>
        /// Index into resultsParent, used only when a parent exists; the public constructor stores
        /// 0.
        /// </summary>
        private int zoneIndex;


        /// <summary>
        /// The matrix reference is captured once here, while Zone re-reads rf[zoneIndex] on every
        /// access.
        /// </summary>
        internal DataMatrix(ResultsFile rf, int zoneId)
        {
            resultsParent = rf;
            zoneIndex = zoneId;
            matrix = rf[zoneIndex].Matrix;
        }

        /// <summary>
        /// Zone index 0 is stored and the parent file is left null; Zone is then the matrix's own
        /// zone.
        /// </summary>
        public DataMatrix(ResultsMatrix m)
        {
            matrix = m;
            zoneIndex = 0;
            resultsParent = null;
        }


        #region PyThunkInterface
        #region Generics

        /// <summary>
        /// Unlike the properties below, this goes straight to Zone without checking IsValid.
        /// </summary>
        public string Name
        {
            get
            {
                return Zone.Name;
            }
            set
            {
                Zone.Name = value;
            }
        }

        /// <summary>
        /// The counters and zone properties below check this and return a neutral value (0, empty
        /// string, Guid.Empty or None) when the matrix is null.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return matrix != null;
            }
        }

        public int PointCount
        {
            get
            {
                if (!IsValid) return 0;
                return matrix.PointCount;
            }
        }
        public int VariableCount
        {
            get
            {
                if (!IsValid) return 0;
                return matrix.VariableCount;
            }
        }

        public int ProcedureType
        {
            get
            {
                if (!IsValid) return 0;
                // Numeric value of the zone's procedure enum; ProcedureName gives its ToString
                // form.
                return (int)Zone.ProcedureType;
            }
        }

        public string ProcedureName
        {
            get
            {
                if (!IsValid) return "";
                return Zone.ProcedureType.ToString();
            }
        }

        public int RampType
        {
            get
            {
                if (!IsValid) return 0;
                return Zone.RampType;
            }
        }

        public Guid ZoneId
        {
            get
            {
                if (!IsValid)
                    return Guid.Empty;
                return Zone.Id;
            }
        }

        public CalroVex.CommonComponents.PyThunk.Instrument.RheologyProcedure.RheologyStepType StepType
        {
            get
            {
                if (!IsValid)
                    return CalroVex.CommonComponents.PyThunk.Instrument.RheologyProcedure.RheologyStepType.None;

                // Converts the int ProcedureType back to the results-handler enum and pairs it
                // with RampType to look up the rheology step type.
                return CalroVex.CommonComponents.PyThunk.Instrument.RheologyProcedure.procStepCrossRef.FromProcRampType(((CalroVex.CommonComponents.ResultsHandler.InstrumentGeneral.ProcedureType)this.ProcedureType), this.RampType);
            }
        }

        /// <summary>
        /// True when the name matches the short or full name of a column in this matrix, ignoring
        /// case; false for an invalid matrix.
        /// </summary>
        public bool HasVariable(string varName)
        {
            return (getVariableFromName(varName) != Guid.Empty);
        }

        #endregion

        #region Functions
        /// <summary>
        /// Writes the point count straight to the matrix, outside any transaction.
        /// </summary>
        public void SetRowCount(int nrows)
        {
            matrix.PointCount = nrows;
        }
        /// <summary>
        /// Returns the zero-based index of the new row; for example, a matrix with 5 points gives
        /// index 5 after the add.
        /// </summary>
        public int AddRow()
        {
            matrix.AddPoint();
            return matrix.PointCount - 1;
        }

        /// <summary>
        /// Gives one name per column whose variable is known: the short name when there is one,
        /// otherwise the full name with spaces and brackets replaced. Unknown ids and variables
        /// with both names empty are dropped.
        /// </summary>
        public string[] GetVariables()
        {
            if (IsValid)
            {
                List<Guid> id_list = matrix.GetVariables();
                List<string> varnames = new List<string>();
                foreach (Guid id in id_list)
                {
                    Variable v = VariablesManager.Instance.FindVariable(id);
                    if (v != null)
                    {
                        if (v.ShortName.Length > 0) varnames.Add(v.ShortName);

                        // v.Name may have spaces. That is definitely not supported in the interpreter
                        //At least extended variables have blanks and they cannot be converted. Protect against this.
                        else if (v.Name.Length > 0) varnames.Add(UserDefinedVariable.ReplaceSpacesAndBrackets(v.Name));
                    }
                }

                // Sorting uses the default string comparer, so the order is not column order.
                varnames.Sort();
                return varnames.ToArray();
            }
            return new string[0];
        }
        public string[] GetExtendedVariables()
        {
            if (IsValid)
            {
                // DataUtils uses the same mask value for extended visible variables, but passes
                // false as the second argument where this passes true.
                int mask = 109;
                List<Guid> id_list = matrix.GetVariables(mask, true);
                List<string> varnames = new List<string>();
                foreach (Guid id in id_list)
                {
                    Variable v = VariablesManager.Instance.FindVariable(id);
                    // Unlike GetVariables, full names are added unchanged here, so they may hold
                    // spaces, and an empty full name is still added.
                    if ((v != null) && (v.ShortName.Length > 0)) varnames.Add(v.ShortName);
                    else if (v != null) varnames.Add(v.Name);
                }

                varnames.Sort();
                return varnames.ToArray();
            }
            return new string[0];
        }

        public Guid[] GetVariableIds()
        {
            if (IsValid)
            {
                // Ids come in the matrix's own order and are not sorted, so they do not line up
                // with the sorted GetVariables names.
                return matrix.GetVariables().ToArray();
            }
            return new Guid[0];
        }


        public object GetScalarValue(string scalarName)
        {
            // An unknown name gives a null scalar, for which DataUtils.GetScalarValue returns
            // null; otherwise the result is an int, DateTime, numeric value or string.
            Scalar s = getScalar(scalarName);
            return DataUtils.GetScalarValue(s);
        }

        public List<string> GetScalars()
        {
            // Names each scalar in the main bucket of the matrix's zone through the data helper;
            // the list is empty for an invalid matrix.
            List<string> scalars = new List<string>();
            ScalarBucket sb = MatrixScalars;
            if (sb != null)
            {
                foreach (Scalar s in sb)
                {
                    scalars.Add(dataHelper.ScalarIdToName(s.Id));
                }
            }
            return scalars;
        }

        //
        // Returns a DataVector for the named variable of this matrix.
        //
        public DataVector GetVector(string varName)
        {
            // An unknown name posts InvalidVarName; if control returns, an empty DataVector is
            // returned instead of one tied to this matrix.
            Guid g = getVariableFromName(varName);
            if (g == Guid.Empty)
            {
                PyNotify.PostErrorAbort(PyNotifyId.InvalidVarName);
            }
            if (g != Guid.Empty)
                return new DataVector(this, g);
            return new DataVector();
        }
        // returns a DataVector corresponding to the requested variableId
        public DataVector GetVector(Guid variableId)
        {
            // The id is passed on as given, with no name lookup or validity check.
            return new DataVector(this, variableId);
        }

        // Return the variable name displayed in the spreadsheet
        public string GetVectorDisplayName(Guid variableId)
        {
            Variable var = CalroVex.CommonComponents.Variables.VariablesManager.Instance.FindVariable(variableId);
            // An unknown id yields placeholder text rather than null.
            if (var == null) return string.Format("Unknown variable {0}", variableId);
            // The displayed name follows the application's current variable preferences, formatted
            // with a plain {0}.
            return var.GetCurrentName(((IVariablesApp)CalroVex.Utils.MainApp.App).VariablesHandler.VariablePreferences, "{0}", null);
        }
        // Return the display units of the requested variable
        public string GetVectorDisplayUnit(Guid variableId)
        {
            Variable var = CalroVex.CommonComponents.Variables.VariablesManager.Instance.FindVariable(variableId);
            if (var == null) return "?";
            return var.GetCurrentUnits(((IVariablesApp)CalroVex.Utils.MainApp.App).VariablesHandler.VariablePreferences, null);
        }

        /// <summary>
        /// Returns one column per requested name, with one row per matrix point; for example, names
        /// [a, b] on a 3-point matrix give a 3x2 array whose column 1 holds b. Each item is first
        /// turned into a string with ToString.
        /// </summary>
        public double[,] GetMatrix(System.Collections.IList objList)
        {
            List<string> varnames = new List<string>();
            foreach(object o in objList)
            {
                varnames.Add(o.ToString());
            }



            // An invalid matrix, or any name that is not found, yields a 0x0 array rather than a
            // partial result.
            if (!IsValid) return new double[0, 0];

            // make sure all vars exist
            foreach (string varname in varnames)
            {
                if(!HasVariable(varname)) return new double[0, 0];
            }

            int nrows = matrix.PointCount;
            int nvars = varnames.Count;
            double[,] data = new double[nrows, nvars];
            for (int i = 0; i < varnames.Count; i++ )
            {
                Guid g = getVariableFromName(varnames[i]);
                // Reads nrows values starting at point 0, so d holds exactly one entry per row.
                double[] d = resultMatrix.GetDoubles(g, 0, nrows, true);
                for (int j = 0; j < nrows; j++ )
                {
                    data[j, i] = d[j];
                }
            }
            return data;
        }



        /// <summary>
        /// Accepts a string, float or double. A string that parses as a number is used as a
        /// constant, and any other string becomes the variable's equation. Other types leave val0
        /// as NaN and the equation empty, so a calculated column with no equation is added.
        /// </summary>
        public DataVector xAddUserVector(string varName, string unitStr, object obj)
        {
            Type t = obj.GetType();
            double val0 = double.NaN;
			string eqnStr0 = "";
			Guid scalarId = Guid.Empty;

			// The value is either an equation to be parsed, a number or a string
            // that represents a number that should be used to set the columns value
        
            if (t == typeof(string))
            {
                string eqnStr = (string)obj;
                // For example, "1,234.5" parses to 1234.5 because of AllowThousands, while "x*2"
                // fails to parse and becomes the equation.
                double d = double.NaN;
                // Numbers are read with a period as the decimal mark, whatever the culture.
                if (double.TryParse(eqnStr, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d)) val0 = d;
                else eqnStr0 = eqnStr;
            }
            else if (t == typeof(float))
            {
                val0 = ((float)obj);
            }
            else if (t == typeof(double))
            {
                val0 = ((double)obj);
            }

            // build the transaction


            using (Transaction trans = Transaction.On(matrix))
            {
                
                // Finds an existing variable with this exact name or registers a new user
                // variable; an existing variable keeps its own units and equation.
                scalarId = createUserVariable(varName, unitStr, eqnStr0);

                // A number gives an independent column filled with the constant; NaN, which comes
                // from an equation or an unsupported type, gives a calculated column.
                if (!double.IsNaN(val0))
                {
                    // A column that already exists is reused, and its values are overwritten with
                    // the constant.
                    if (!matrix.ContainsVariable(scalarId))
                    {
                        matrix.AddVariable(scalarId, ResultsColumn.DefaultValueType.Independant);                       
                    }
                    int col = matrix.GetVariableIndex(scalarId);
                    // Every column, the first (index 0) included, is filled; a missing
                    // variable (negative index) is left without values.
                    if (col >= 0)
                    {
                        for (int i = 0; i < matrix.PointCount; i++)
                        {
                            matrix.SetValue(col, i, val0, FromExperiment.No);
                        }
                    }
                }
                else 
                { 
                    if (!matrix.ContainsVariable(scalarId)) 
                    {
                        matrix.AddVariable(scalarId, ResultsColumn.IsCalculated.Calculated);
                    }
                }
            }

            // The vector is tied to this matrix and the id even when the variable came from an
            // existing definition.
            return new DataVector(this, scalarId);
        }
        //
        // Add a new user vector of the given name and unit type.
        // 
        // The new vector will be initialized to the given value.
        //
        public DataVector AddUserVector(string varName, string unitStr, double dVal = 0.0)
        {
            // Follows the same flow as xAddUserVector but without equations: double.NaN adds an
            // empty calculated column, any other value fills every point, and the default 0.0
            // fills the column with zeros.
            Guid scalarId = Guid.Empty;

            using (Transaction trans = Transaction.On(matrix))
            {
                scalarId = createUserVariable(varName, unitStr);

                if (!double.IsNaN(dVal))
                {
                    if (!matrix.ContainsVariable(scalarId))
                    {
                        matrix.AddVariable(scalarId, ResultsColumn.DefaultValueType.Independant);
                    }
                    int col = matrix.GetVariableIndex(scalarId);
                    if (col >= 0)
                    {
                        for (int i = 0; i < matrix.PointCount; i++)
                        {
                            matrix.SetValue(col, i, dVal, FromExperiment.No);
                        }
                    }
                }
                else 
                { 
                    if (!matrix.ContainsVariable(scalarId)) 
                    {
                        matrix.AddVariable(scalarId, ResultsColumn.IsCalculated.Calculated);
                    }
                }
            }

            return new DataVector(this, scalarId);
        }

        public DataVector AddUserEquation(string varName, string unitStr, string eqnString)
        {
            Guid scalarId = Guid.Empty;

            using (Transaction trans = Transaction.On(matrix))
            {
                // The equation only takes effect when the variable is new; an existing variable
                // with this name keeps its definition and only gets a calculated column here if it
                // has none.
                scalarId = createUserVariable(varName, unitStr, eqnString);
                if (!matrix.ContainsVariable(scalarId))
                {
                    matrix.AddVariable(scalarId, ResultsColumn.IsCalculated.Calculated);
                }
            }

            return new DataVector(this, scalarId);
        }

        #endregion
        #endregion
        #region Python2
        /// <summary>
        /// This is the zone the data matrix belongs to
        /// </summary>
        public ResultsZone Zone
        {
            get
            {
                // A matrix built from a ResultsMatrix alone has no parent file and uses its own zone.
                return resultsParent != null ? resultsParent[zoneIndex] : matrix.Zone;
            }
        }

        public List<string> GetVariableShortNames()
        {
            // Unlike GetVariables, only variables with a short name are included, and they stay in
            // column order without sorting.
            List<string> shortNames = new List<string>();
            foreach (Guid varId in matrix.GetVariables())
            {
                Variable var = VariablesManager.Instance.FindVariable(varId);
                if (var != null && var.ShortName.Length > 0)
                {
                    shortNames.Add(var.ShortName);
                }
            }
            return shortNames;
        }

        public bool IsVectorNumeric(Guid variableId)
        {
            return matrix.IsColumnNumeric(variableId);
        }
        public int GetVectorStorageType(Guid variableId)
        {
            // Returns the storage type as the int value of the matrix's storage enum.
            return (int)matrix.GetColumnStorageType(variableId);
        }

        public IResultsMatrix Matrix
        {
            get
            {
                // Exposes the underlying matrix through its interface, or null when it is invalid.
                return IsValid ? matrix : null;
            }
        }

        public bool HasAttachment(int pointIndex)
        {
            // False both for an invalid matrix and for a point with no attachments.
            if (IsValid && matrix.PointHasAttachments(pointIndex))
            {
                return true;
            }
            return false;
        }

        // With no attType argument, returns ALL attachment types
        public List<object> GetAttachments(int pointIndex, AttachmentType attType = AttachmentType.Undefined)
        {
            // Undefined acts as a wildcard that returns every attachment of the point, while any
            // other type keeps only matching ones. The unwrapped TheAttachment objects are
            // returned, and the list is empty when the point has none.
            List<object> objs = new List<object>();
            if (HasAttachment(pointIndex))
            {
                List<Attachment> atts = matrix.GetPointAttachments(pointIndex);
                foreach(Attachment att in atts)
                {
                    if (attType == AttachmentType.Undefined)
                    {
                        objs.Add(att.TheAttachment);
                    }
                    else if (attType == att.Type)
                    {
                        objs.Add(att.TheAttachment);
                    }
                }
            }
            return objs;
        }


        /// <summary>
        /// Lowercases both sides with ToLower. Every short name is checked before any full name, so
        /// a short name on a later column wins over an identical full name on an earlier one.
        /// Within each pass, the first column in matrix order wins.
        /// </summary>
        private Guid getVariableFromName(string varName)
        {
            if (IsValid)
            {
                varName = varName.ToLower();

                List<Guid> lstIds = matrix.GetVariables();

                
                //First give a match with a short name a chance (e.g. Timeh is set to shortname Time as well as name Timeh)

                foreach (Guid id in lstIds)
                {
                    Variable v = VariablesManager.Instance.FindVariable(id);
                    if (v != null)
                    {
                        if (v.ShortName.Length > 0)
                        {
                            if (v.ShortName.ToLower() == varName) return v.Id;
                        }



                    }
                }

                foreach (Guid id in lstIds)
                {
                    Variable v = VariablesManager.Instance.FindVariable(id);
                    if (v != null)
                    {

                        if (v.Name.ToLower() == varName) return v.Id;
                    }
                }
            }
            return Guid.Empty;
        }


        // for internal use only
        internal ResultsMatrix resultMatrix
        {
            get
            {
                // Unlike Matrix, this returns the field even when it is null.
                return matrix;
            }
        }

		/// <summary>
		/// Looks the name up exactly across all variables. If nothing matches, it compiles a new
		/// user variable whose equation can refer to this matrix's numeric columns by the keys from
		/// DataUtils.BuildMatrixDictionary. A failed compile posts UserVarParse and returns
		/// Guid.Empty; on success the units and short name are set and the variable is registered.
		/// </summary>
		internal Guid createUserVariable(string varName, string unitsStr, string eqnStr="")
		{
			// Create a new variable
			bool fHasEquation = (eqnStr.Length>0);

			VariableCollection vc = VariablesManager.Instance.FindVariableExactMatchingName(varName, true);

			if (vc.Count == 0)
			{
				Dictionary<string, Guid> d = DataUtils.BuildMatrixDictionary(matrix);

				// The keys and values are split into parallel lists, so index i in one matches
				// index i in the other.
				List<string> keyList = new List<string>(d.Keys.ToArray());
				List<Guid> valueList = new List<Guid>(d.Values.ToArray());

				UserDefinedVariable v = new UserDefinedVariable(
														varName,
														eqnStr,
														fHasEquation,
														ValueStorageType.Double,
														true, 
														keyList,
														valueList
														);
				if (!v.Compiled)
				{
					PyNotify.PostErrorAbort(PyNotifyId.UserVarParse);
					return Guid.Empty;
				}
				else
				{
					v.Units = unitsStr;
					v.ShortName = varName;
					// The variable is registered globally in VariablesManager, so later calls with
					// the same name from any matrix reuse it.
					VariablesManager.Instance.AddVariable(v);
					return v.Id;
				}
			}
			else
			{
				// The variable already exists; use the first match
				return vc.VariableIds[0].Id;
			}
		}


		internal ScalarBucket MatrixScalars
		{
			get
			{
				if (IsValid)
				{
					// Read through matrix.Zone rather than the Zone property, so the parent file's
					// zone list is not consulted.
					return matrix.Zone.ScalarPool.MainBucket;

				}
				else
					return null;
			}
		}



		#endregion

		#region private stuff
		private IDataHelper dataHelper
		{
			get
			{
				return (MainApp.App as IHasPyThunkInterfaceFactory).PyThunkInterfaceFactory.DataHelper;
			}
		}

		/// <summary>
		/// Returns the first scalar whose helper-given name equals scalarName exactly, including
		/// case; returns null when none matches or the matrix is invalid.
		/// </summary>
		internal Scalar getScalar(string scalarName)
        {
            ScalarBucket sb = MatrixScalars;

            if (sb != null)
            {
                foreach (Scalar s in sb)
                {
                    if (dataHelper.ScalarIdToName(s.Id) == scalarName ) return s;
                }
            }
            return null;
        }

        #endregion
    }
}
