/*
 * Binds one variable, by its GUID, in a parent DataMatrix and reads or writes its values as
 * doubles or strings through that matrix's result matrix. Constructing with a parent adds the
 * variable to the matrix as calculated when it is missing. Reads can convert to display units
 * using the application's variable preferences; writes mark values as not from the experiment and
 * can extend the point count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CalroVex.CommonComponents.ResultsHandler.ResultsColumn;
using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.Variables;
using CalroVex.Utils;
using CalroVex.CommonComponents.PyThunk.Instrument.RheologyProcedure;

/// <summary>
/// The smallest increment of result data available to a DataSet through the API. Raw Data is
/// retrieved as an array through the GetDoubles method. The user may elect for Display or
/// Internal Units.
/// </summary>
namespace CalroVex.CommonComponents.PyThunk.Data
{
    public class DataVector
    {
        /// <summary>
        /// Owner of the result matrix holding this vector's values; null after the parameterless
        /// constructor.
        /// </summary>
        private DataMatrix parentDMatrix;

        /// <summary>
        /// If a this vector does not bind to a compatible internal variable, the
        /// object is considered invalid.
        /// </summary>
        private Guid variableId;

        public DataVector()
        {
            this.parentDMatrix = null;
            this.variableId = Guid.Empty;
        }

        public DataVector(DataMatrix parent, Guid varId)
        {
            this.parentDMatrix = parent;
            this.variableId = varId;
            // Binding a variable the matrix lacks adds it as a calculated column, so constructing
            // a DataVector can change the matrix.
            if (!parentDMatrix.resultMatrix.ContainsVariable(variableId))
            {
                parentDMatrix.resultMatrix.AddVariable(variableId, IsCalculated.Calculated);
            }
        }

        /// <summary>
        /// The parameterless constructor, or an empty GUID, gives an invalid vector.
        /// </summary>
        public Boolean IsValid { get { return variableId != Guid.Empty && parentDMatrix != null; } }

        public double[] GetDoubleValues(DataUnits dataUnits = DataUnits.Internal)
        {
            double[] resultValues = getDoubles();

            // Internal units return the stored values; Display converts each element in place in
            // the fetched array; any other unit posts NotImplemented.
            if (dataUnits == DataUnits.Display)
            {
                for (int i = 0; i < resultValues.Length; i++)
                {
                    resultValues[i] = ConvertToDisplayUnits(resultValues[i]);
                }
            }

            else if (dataUnits != DataUnits.Internal)
            {
                PyNotify.PostErrorAbort(PyNotifyId.NotImplemented, null);
            }

            return resultValues;
        }

        public List<double> GetDoubleList(DataUnits dataUnits = DataUnits.Internal)
        {
            return GetDoubleValues(dataUnits).ToList();
        }

        public double ConvertToDisplayUnits(double value)
        {
            // Conversion uses the variable found by this vector's GUID and the application's
            // current variable preferences.
            Variable variable = VariablesManager.Instance.FindVariable(variableId);
            if (variable == null) return value; // friendlier to return the original value
            return variable.ConvertToDisplay(value, (MainApp.App as IVariablesApp).VariablesHandler.VariablePreferences, null);
        }

        public Double GetDoubleValue(Int32 index)
        {
            // An invalid vector or an index at or past PointCount returns NaN, e.g. index 10 on a
            // 10-point matrix.
            if (!IsValid || index >= parentDMatrix.resultMatrix.PointCount)
            {
                return double.NaN;
            }
            return parentDMatrix.resultMatrix.GetDouble(variableId, index);
        }

        public Boolean SetDoubleValues(double[] x, Int32 iStart)
        {
            if (!IsValid)
            {
                return false;
            }
            // The matrix grows to fit iStart plus the array length but never shrinks: 10 points,
            // iStart 8 and 5 values give 13 points.
            Int32 totalPoints = x.Length + iStart;
            if (parentDMatrix.resultMatrix.PointCount < totalPoints)
            {
                parentDMatrix.resultMatrix.PointCount = totalPoints;
            }
            // Values are written by column index and marked FromExperiment.False.
            parentDMatrix.resultMatrix.SetValues(
                variableIndex,
                iStart,
                x.Length,
                x,
                FromExperiment.False);
            return true;
        }

        public Boolean SetDoubleValues(double[] x)
        {
            return SetDoubleValues(x, 0);
        }

        public Boolean SetDoubleValues(IList<double> list)
        {
            // Checks only the GUID, then converts the list to an array for the start-at-zero
            // overload, which checks IsValid.
            if(variableId == Guid.Empty)
            {
                return false;
            }
            return SetDoubleValues(list.ToArray());
        }

        public Boolean SetDoubleValue(double x, Int32 index)
        {
            if (!IsValid)
            {
                return false;
            }

            // Unlike SetDoubleValues, this does not extend the point count before writing.
            parentDMatrix.resultMatrix.SetValue(variableIndex,
                                             index,
                                             x,
                                             FromExperiment.False);
            return true;
        }

        public String[] GetStringValues()
        {
            if (variableId == Guid.Empty)
                return null;

            // One string per point, read by GUID for indices 0 through PointCount-1.
            String[] returnStrings = new string[parentDMatrix.resultMatrix.PointCount];
            for (int i = 0; i < parentDMatrix.resultMatrix.PointCount; i++)
                returnStrings[i] = parentDMatrix.resultMatrix.GetString(variableId, i);
            return returnStrings;
        }

        #region Helpers

        private Int32 variableIndex
        {
            get
            {
                // -1 for an empty GUID; otherwise the column position the result matrix reports
                // for the variable.
                if (variableId == Guid.Empty)
                    return -1;

                return parentDMatrix.resultMatrix.GetVariableIndex(variableId);
            }
        }

        private Double[] getDoubles()
        {
            if (!IsValid)
            {
                PyNotify.PostErrorAbort(PyNotifyId.Invalid, null);
                return null; // Unreachable
            }
            // Reads from index 0 for the parent DataMatrix's PointCount.
            return parentDMatrix.resultMatrix.GetDoubles(variableId, 0, parentDMatrix.PointCount, true);
        }

        #endregion
    }
}
