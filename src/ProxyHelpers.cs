using System;
using System.Collections;
using System.Collections.Generic;
using CalroVex.CommonComponents.Variables;

namespace CalroVex.CommonComponents.PyThunk
{
    /// <summary>
    /// Small helpers shared by the proxies.
    /// </summary>
    internal static class ProxyHelpers
    {
        /// <summary>
        /// Runs the delegate on the UI thread and hands back what it returned.
        /// </summary>
        internal static object InvokeForUIRtn(Delegate method)
        {
            return CalroVex.Utils.MainApp.App.InvokeForUI(method);
        }

        /// <summary>
        /// A script passes one name as a string or several as a list; "None" or "" means no
        /// variable, and gives an empty list.
        /// </summary>
        internal static List<string> BuildVarStringList(object vars)
        {
            var names = new List<string>();
            if (vars is string)
            {
                string name = (string)vars;
                if (name.Length > 0 && name != "None")
                    names.Add(name);
            }
            else if (vars is IEnumerable)
            {
                foreach (object item in (IEnumerable)vars)
                    names.AddRange(BuildVarStringList(item?.ToString()));
            }
            return names;
        }

        /// <summary>
        /// Guid.Empty when no variable has that short name.
        /// </summary>
        internal static Guid GetVariableIdFromShortName(string shortName)
        {
            VariableCollection vc = VariablesManager.Instance.FindVariableExactMatchingName(shortName, true);
            return vc.Count > 0 ? vc.VariableIds[0].Id : Guid.Empty;
        }

        internal static List<Guid> BuildVarGuidList(List<string> names)
        {
            var ids = new List<Guid>();
            foreach (string name in names)
                ids.Add(GetVariableIdFromShortName(name));
            return ids;
        }
    }
}
