/*
 * Holds the unit choice for each physical quantity and fills it in one of three ways: fixed
 * defaults, the user's variable preferences, or a JSON string. The constructor chooses between
 * defaults and preferences, and ToJson and SetToJson round-trip the unit properties through
 * Newtonsoft.Json.
 */
using System.Linq;
using CalroVex.Utils.PyThunk.Units;
using CalroVex.CommonComponents.Variables;
using MainApp = CalroVex.Utils.MainApp;
using CalroVex.Utils.PyThunk;
using Newtonsoft.Json;

namespace CalroVex.CommonComponents.PyThunk.Units {
	public class UnitsHandler : UnitsHandlerBase {

        /// <summary>
        /// SetToUser turns a preference string into a unit by casting the string's position in the
        /// matching array to the enum, so the array order decides which enum value each name maps
        /// to.
        /// </summary>
        static string[] generalNames = new string[] { "si", "cgs" };
        static string[] tempNames = new string[] {
            "celsius",
            "kelvin",
            "fahrenheit",
            "rankine"
        };
        static string[] timeNames = new string[] {
            "seconds",
            "minutes"
        };
        static string[] gapNames = new string[] {
            "millimetres",
            "micro m",
        };
        static string[] phaseNames = new string[] {
            "radians",
            "degrees",
        };
        static string[] strainNames = new string[] {
            "normal",
            "percent"
        };
        static string[] forceNames = new string[] {
            "newtons",
            "grams",
            "dynes"
        };

        #region UnitsHandler

        public UnitsHandler(bool setToUser = false) {
			if (setToUser) {
				SetToUser();
			}
			else {
				SetToDefault();
			}
		}

		public void SetToDefault() {
			General = GeneralUnits.Si;
			Temperature = TemperatureUnits.Celsius;
			Time = TimeUnits.Seconds;
			Gap = GapUnits.Millimeters;
			Angle = AngleUnits.Radians;
			Strain = StrainUnits.Normal;
			Force = ForceUnits.Newtons;
			Torque = TorqueUnits.MicroNewtonMeters;
			Frequency = default(FrequencyUnits);
		}

		/// <summary>
		/// Torque and Frequency are not read from preferences, so they keep their current values.
		/// </summary>
		public void SetToUser() {
            IVariablePreferences vP = (MainApp.App as IVariablesApp).VariablesHandler.VariablePreferences;

            string unitsVarValue = vP.Find("sicgs");
			// FindIndex uses an exact, case-sensitive match and returns -1 when nothing matches,
			// and that -1 is cast into the enum unchecked. For example, a temperature preference
			// of "kelvin" is index 1.
			General = (GeneralUnits)generalNames.ToList().FindIndex(x => x == unitsVarValue);

            unitsVarValue = vP.Find("temperature");
			Temperature = (TemperatureUnits)tempNames.ToList().FindIndex(x => x == unitsVarValue);

			unitsVarValue = vP.Find("time");
			Time = (TimeUnits)timeNames.ToList().FindIndex(x => x == unitsVarValue);

			unitsVarValue = vP.Find("gap");
			Gap = (GapUnits)gapNames.ToList().FindIndex(x => x == unitsVarValue);

			unitsVarValue = vP.Find("angle");
			Angle = (AngleUnits)phaseNames.ToList().FindIndex(x => x == unitsVarValue);

			unitsVarValue = vP.Find("strain");
			Strain = (StrainUnits)strainNames.ToList().FindIndex(x => x == unitsVarValue);

			unitsVarValue = vP.Find("force");
			Force = (ForceUnits)forceNames.ToList().FindIndex(x => x == unitsVarValue);
		}

		public void SetToJson(string json) {
			// Builds a temporary UnitsHandler from the JSON and copies its nine unit properties
			// onto this instance, so existing references to this handler see the new units.
			var u = JsonConvert.DeserializeObject<UnitsHandler>(json);
			General = u.General;
			Temperature = u.Temperature;
			Time = u.Time;
			Gap = u.Gap;
			Angle = u.Angle;
			Strain = u.Strain;
			Force = u.Force;
			Torque = u.Torque;
			Frequency = u.Frequency;
		}

		public string ToJson() {
			return JsonConvert.SerializeObject(this);
		}

        #endregion UnitsHandler   
    }
}
