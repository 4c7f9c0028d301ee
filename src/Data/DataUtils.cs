using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using CalroVex.CommonComponents.ResultsHandler;
using CalroVex.CommonComponents.ApplicationSupport;
using CalroVex.CommonComponents.Variables;
using CalroVex.CommonComponents.General;





namespace CalroVex.CommonComponents.PyThunk.Data
{
    //
    // DataUtils: low level utility routines to support wrapper routines 
    //
    internal class DataUtils
    {
        // Return the object value (DateTime, double, int, or string) to use in Python
        internal static object GetScalarValue(Scalar s)
        {
            // A null scalar maps to null so the script sees no value instead of an exception.
            if (s == null) return null;

            // return ints as ints
            if (s.StorageType == CalroVex.CommonComponents.General.ValueStorageType.Int32)
            {
                return s.GetInt();
            }
            switch (s.StorageType)
            {
                case ValueStorageType.DateTime:
                    return s.GetDateTime();
                default:
                    // Numeric storage that is not Int32 or DateTime comes back through
                    // GetNumericValue; anything else falls through to the string form.
                    if (s.IsNumeric) return s.GetNumericValue();
                    break;
            }
            return s.GetString();
        }

        // Return a dictionary of matrix column names mapped to the variable representing the column name.

        internal static Dictionary<string, Guid> BuildMatrixDictionary(ResultsMatrix rm)
        {
            Dictionary<string, Guid> d = new Dictionary<string, Guid>();

            // Advanced and Service users also see variables that are flagged EngineeringModeOnly.
            bool fShowAll = ((CalroVex.Utils.MainApp.App.UserLevel == TAUtils.Utils.UserLevel.Advanced) || (CalroVex.Utils.MainApp.App.UserLevel == TAUtils.Utils.UserLevel.Service));

            // We'll accept and map both regular and extended variables in a given matrix
            List<Guid> lstVariables = getStandardVisibleVariables(rm);
            // Standard variables come first, so on a key clash a standard variable wins over an
            // extended one.
            lstVariables.AddRange( getExtendedVisibleVariables(rm));




            foreach (Guid varId in lstVariables) {
                IVariable v = VariablesManager.Instance.FindVariable(varId);

                if (v is IVariableDisplay) //e.g., excludes UniqueIDVariable
                {
                    if (!v.EngineeringModeOnly || fShowAll)
                    {
                        // Only numeric columns are put in the map.
                        if (rm.IsColumnNumeric(varId))
                        {

                            string strKey = UserDefinedVariable.ReplaceSpacesAndBrackets((v as IVariableDisplay).Name);
                            if (!d.ContainsKey(strKey))
                            {
                                d.Add(strKey, varId);
                            }
                        }
                    }
                }
            }

            return d;
        }


        #region private stuff

        // Return the visible variables from the current zone

        private static List<Guid> getStandardVisibleVariables(ResultsMatrix rm)
        {
            return rm.GetVariables(107, false);
        }

        private static List<Guid> getExtendedVisibleVariables(ResultsMatrix rm)
        {
            return rm.GetVariables(109, false);
        }


        //
        // Convert an input value from the display units to its native storage value using the
        // current variable's display unit preferences.
        //
        internal static double ConvertFromDisplay(string scalarName, double displayValue)
        {
            Guid scalarId = ScalarManager2.Instance.Lookup(scalarName);
            if (scalarId != Guid.Empty)
            {
                return ConvertFromDisplay(scalarId, displayValue);
            }
            return displayValue;
        }

        //
        // Convert a display value to its native value
        //
        internal static double ConvertFromDisplay(Guid scalarId, double displayValue)
        {
            IVariableDisplay v = getVariable(scalarId);

            if (v != null)
            {
                // Unit preferences are read at call time, so the result changes when the user
                // changes display units.
                return v.ConvertFromDisplay(displayValue, ApplicationHelper.VariablePreferences, null);
            }
            // A scalar with no definition, or a variable that is not an IVariableDisplay, passes
            // the value through unchanged.
            return displayValue;
        }

        private static IVariableDisplay getVariable(Guid scalarId)
        {
            IVariablesHandler varHandler = (CalroVex.Utils.MainApp.App as IVariablesApp).VariablesHandler;
            IVariableDisplay v = null;
            ScalarDefinition sd = ScalarManager2.Instance.GetScalarDefinition(scalarId);
            if (sd != null)
            {
                v = varHandler.GetVariable(sd.VariableId) as IVariableDisplay;
            }
            return v;
        }


        #endregion



    }
}
