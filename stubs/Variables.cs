// Stand-in for the host application's variables (CalroVex.CommonComponents.Variables): a small
// table of standard variables with display conversions chosen by the user's unit preferences, and
// user-defined variables whose equations System.Data's expression evaluator computes. Not the real host.
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using CalroVex.CommonComponents.General;

namespace CalroVex.CommonComponents.Variables
{
    public interface IVariable
    {
        Guid Id { get; }
        bool EngineeringModeOnly { get; }
    }

    public interface IVariableDisplay
    {
        string Name { get; }
        double ConvertToDisplay(double value, IVariablePreferences prefs, object context = null);
        double ConvertFromDisplay(double value, IVariablePreferences prefs, object context = null);
        string Format(double value, IVariablePreferences prefs);
        string FormatWithoutConvert(double value, IVariablePreferences prefs);
    }

    public interface IVariablePreferences
    {
        /// <summary>The user's choice for a unit preference, e.g. "time" gives "seconds" or "minutes".</summary>
        string Find(string name);
    }

    public interface IVariablesHandler
    {
        IVariablePreferences VariablePreferences { get; }
        object GetVariable(Guid id);
    }

    public interface IVariablesApp
    {
        IVariablesHandler VariablesHandler { get; }
    }

    /// <summary>The user's unit preferences by name.</summary>
    public class VariablePreferences : IVariablePreferences
    {
        public readonly Dictionary<string, string> Values = new Dictionary<string, string>
        {
            { "sicgs", "si" }, { "temperature", "celsius" }, { "time", "seconds" }, { "gap", "millimetres" },
            { "angle", "radians" }, { "strain", "normal" }, { "force", "newtons" },
        };

        public string Find(string name)
        {
            return Values.TryGetValue(name, out string v) ? v : null;
        }
    }

    public class VariablesHandler : IVariablesHandler
    {
        public VariablesHandler(IVariablePreferences prefs) { VariablePreferences = prefs; }
        public IVariablePreferences VariablePreferences { get; private set; }
        public object GetVariable(Guid id) { return VariablesManager.Instance.FindVariable(id); }
    }

    public class Variable : IVariable, IVariableDisplay
    {
        /// <summary>Display conversions by preference value: display = internal * factor + offset.</summary>
        readonly Dictionary<string, Tuple<double, double, string>> conversions = new Dictionary<string, Tuple<double, double, string>>();

        public Variable(string name, string shortName = "", string units = "", string preference = null)
        {
            Id = ScalarManager2.IdFromName("variable", name);
            Name = name;
            ShortName = shortName;
            Units = units;
            Preference = preference;
        }

        public Guid Id { get; protected set; }
        public string Name { get; private set; }
        public string ShortName { get; set; }
        public string Units { get; set; }
        public string Preference { get; private set; }
        public bool EngineeringModeOnly { get; set; }
        public bool Extended { get; set; }

        public Variable Display(string option, double factor, double offset, string units)
        {
            conversions[option] = Tuple.Create(factor, offset, units);
            return this;
        }

        Tuple<double, double, string> conversion(IVariablePreferences prefs)
        {
            string option = Preference == null || prefs == null ? null : prefs.Find(Preference);
            return option != null && conversions.TryGetValue(option, out var c) ? c : Tuple.Create(1.0, 0.0, Units);
        }

        public double ConvertToDisplay(double value, IVariablePreferences prefs, object context = null)
        {
            var c = conversion(prefs);
            return value * c.Item1 + c.Item2;
        }

        public double ConvertFromDisplay(double value, IVariablePreferences prefs, object context = null)
        {
            var c = conversion(prefs);
            return (value - c.Item2) / c.Item1;
        }

        public string Format(double value, IVariablePreferences prefs)
        {
            return (ConvertToDisplay(value, prefs).ToString("G6", CultureInfo.InvariantCulture) + " " + conversion(prefs).Item3).Trim();
        }

        public string FormatWithoutConvert(double value, IVariablePreferences prefs)
        {
            return (value.ToString("G6", CultureInfo.InvariantCulture) + " " + Units).Trim();
        }

        public string GetCurrentName(IVariablePreferences prefs, string format, object context)
        {
            return string.Format(format, Name);
        }

        public string GetCurrentUnits(IVariablePreferences prefs, object context)
        {
            return conversion(prefs).Item3;
        }
    }

    /// <summary>A script's variable: a constant column, or an equation over named columns.</summary>
    public class UserDefinedVariable : Variable
    {
        readonly List<string> keys;
        readonly List<Guid> ids;

        public UserDefinedVariable(string name, string equation, bool hasEquation, ValueStorageType storage, bool visible,
            List<string> keyList, List<Guid> valueList) : base(name)
        {
            Id = Guid.NewGuid();
            Equation = hasEquation ? equation : "";
            keys = keyList;
            ids = valueList;
            Compiled = !hasEquation || evaluate(id => new double[1], 1) != null;
        }

        public string Equation { get; private set; }
        public bool Compiled { get; private set; }

        public static string ReplaceSpacesAndBrackets(string name)
        {
            var chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
                if (" ()[]{}".IndexOf(chars[i]) >= 0) chars[i] = '_';
            return new string(chars);
        }

        /// <summary>The equation's values for each row, from the columns it names.</summary>
        public double[] Evaluate(Func<Guid, double[]> column, int rows)
        {
            return evaluate(column, rows) ?? Enumerable.Repeat(double.NaN, rows).ToArray();
        }

        double[] evaluate(Func<Guid, double[]> column, int rows)
        {
            try
            {
                var table = new DataTable { Locale = CultureInfo.InvariantCulture };
                var data = new List<double[]>();
                for (int k = 0; k < keys.Count; k++)
                {
                    table.Columns.Add(keys[k], typeof(double));
                    data.Add(column(ids[k]));
                }
                table.Columns.Add("__result", typeof(double), Equation);
                var result = new double[rows];
                for (int r = 0; r < rows; r++)
                {
                    var row = table.NewRow();
                    for (int k = 0; k < keys.Count; k++)
                        row[k] = r < data[k].Length ? data[k][r] : double.NaN;
                    table.Rows.Add(row);
                    var v = row["__result"];
                    result[r] = v is DBNull ? double.NaN : Convert.ToDouble(v);
                    table.Rows.Clear();
                }
                return result;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public class VariableCollection
    {
        public VariableCollection(List<Variable> variables) { VariableIds = variables; }
        public int Count { get { return VariableIds.Count; } }
        public List<Variable> VariableIds { get; private set; }
    }

    /// <summary>The standard variables and those the scripts add.</summary>
    public class VariablesManager
    {
        public static readonly VariablesManager Instance = new VariablesManager();

        readonly List<Variable> variables = new List<Variable>();

        VariablesManager()
        {
            AddVariable(new Variable("Time", "time", "s", "time").Display("minutes", 1 / 60.0, 0, "min"));
            AddVariable(new Variable("Step time", "step_time", "s", "time").Display("minutes", 1 / 60.0, 0, "min"));
            AddVariable(new Variable("Temperature", "temp", "°C", "temperature")
                .Display("kelvin", 1, 273.15, "K").Display("fahrenheit", 1.8, 32, "°F").Display("rankine", 1.8, 491.67, "°R"));
            AddVariable(new Variable("Oscillation strain", "strain", "", "strain").Display("percent", 100, 0, "%"));
            AddVariable(new Variable("Oscillation stress", "stress", "Pa"));
            AddVariable(new Variable("Storage modulus", "storage_modulus", "Pa"));
            AddVariable(new Variable("Loss modulus", "loss_modulus", "Pa"));
            AddVariable(new Variable("Tan(delta)", "tan_delta", ""));
            AddVariable(new Variable("Angular frequency", "ang_freq", "rad/s"));
            AddVariable(new Variable("Shear rate", "shear_rate", "1/s"));
            AddVariable(new Variable("Viscosity", "viscosity", "Pa.s"));
            AddVariable(new Variable("Gap", "gap", "mm", "gap").Display("micro m", 1000, 0, "µm"));
            AddVariable(new Variable("Normal force", "normal_force", "N", "force").Display("grams", 101.971621, 0, "g").Display("dynes", 1e5, 0, "dyn"));
            AddVariable(new Variable("Torque", "torque", "µN.m"));
            AddVariable(new Variable("Phase angle", "phase", "rad", "angle").Display("degrees", 180 / Math.PI, 0, "°"));
            AddVariable(new Variable("Heat flow", "heat_flow", "W/g"));
            AddVariable(new Variable("Weight", "weight", "mg"));
            AddVariable(new Variable("Raw phase (engineering)", "", "rad") { Extended = true, EngineeringModeOnly = true });
        }

        public void AddVariable(Variable v)
        {
            lock (variables) variables.Add(v);
        }

        public Variable FindVariable(Guid id)
        {
            lock (variables) return variables.FirstOrDefault(v => v.Id == id);
        }

        /// <summary>Variables whose name, or with <paramref name="shortNames"/> whose short name, is exactly this.</summary>
        public VariableCollection FindVariableExactMatchingName(string name, bool shortNames)
        {
            lock (variables)
                return new VariableCollection(variables.Where(v => v.Name == name || (shortNames && v.ShortName == name)).ToList());
        }
    }
}
