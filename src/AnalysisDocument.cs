using System;
using System.Collections.Generic;
using System.IO;
using CalroVex.Utils.PyThunk;
using Newtonsoft.Json;

namespace CalroVex.CommonComponents.PyThunk
{
    /// <summary>
    /// A file of analysis results: one JSON object a line, holding one model's output parameters
    /// by name. New rows are appended, so the rows already in the file stay.
    /// </summary>
    public class AnalysisDocument
    {
        private List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();

        public AnalysisDocument()
        {
        }

        /// <summary>
        /// Reads the rows already in the file; a file that cannot be read leaves the document
        /// invalid.
        /// </summary>
        public AnalysisDocument(string fileName)
        {
            FileName = fileName;
            try
            {
                if (File.Exists(fileName))
                {
                    foreach (string line in File.ReadAllLines(fileName))
                    {
                        if (line.Trim().Length > 0)
                            rows.Add(JsonConvert.DeserializeObject<Dictionary<string, object>>(line));
                    }
                }
            }
            catch (Exception)
            {
                rows = null;
            }
        }

        public string FileName { get; set; }

        public bool IsValid
        {
            get { return !string.IsNullOrEmpty(FileName) && rows != null; }
        }

        /// <summary>
        /// Appends one row of the model's output parameters to the file.
        /// </summary>
        public bool AddAnalysis(IScriptModelInterface model)
        {
            if (!IsValid || model == null)
                return false;
            var row = new Dictionary<string, object>();
            foreach (string name in model.OutputParameters)
                row[name] = model.GetOutputParameter(name);
            try
            {
                File.AppendAllText(FileName, JsonConvert.SerializeObject(row) + Environment.NewLine);
            }
            catch (Exception)
            {
                return false;
            }
            rows.Add(row);
            return true;
        }
    }
}
