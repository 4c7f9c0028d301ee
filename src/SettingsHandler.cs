using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.PyThunk
{
	/// <summary>
	/// Class provides control over System setting for an instrument
	/// </summary>
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.AutoDual)]
	[Guid("96C52AD9-F87F-466A-9550-6B0F421BDF31")]
	public class SettingsHandler
	{
		private const string SettingFileExt = ".tps";
		private Dictionary<string, string> settingsDict = new Dictionary<string, string>();

		public SettingsHandler()
		{
		}

		/// <summary>
		/// @script Load a settings file into the system
		/// </summary>
		public void OpenSettingsFile(string fileName)
		{
			FileName = fileName;
			// Relative names are resolved under the Blockly data folder and forced to the .tps
			// extension.
			string fileStr = getFullFileName(FileName);
			if (File.Exists(fileStr))
			{
				string fileText = File.ReadAllText(fileStr);
				// This replaces the whole dictionary. A file whose contents deserialize to null
				// leaves settingsDict null. If the file is absent, the previous settings are kept.
				settingsDict = JsonConvert.DeserializeObject<Dictionary<string, string>>(fileText);
			}
		}

		/// <summary>
		/// @script Filename being managed
		/// </summary>
		public string FileName { get; set; }

		/// <summary>
		/// @script Dictionary of the values as string, setting name are the key
		/// </summary>
		public Dictionary<string, string> Dict
		{
			get { return settingsDict; }
		}

		/// <summary>
		/// @script Value for the key
		/// </summary>
		[ComVisible(false)]
		public void Set(string nameStr, object setObject)
		{
			// A null setObject throws here, outside the try, so the exception reaches the caller.
			string value = setObject.ToString();

			try
			{
				if (settingsDict.ContainsKey(nameStr))
				{
					settingsDict[nameStr] = value;
				}
				else
				{
					settingsDict.Add(nameStr, value);
				}
				// Every Set rewrites the whole file. Write failures are swallowed, so the
				// in-memory value can differ from the file on disk.
				write();
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// @script Value for the key
		/// </summary>
		public int GetInt(string nameStr)
		{
			int val = 0;
			if (settingsDict.ContainsKey(nameStr))
			{
				// A value that does not parse yields 0, the same result as a missing key.
				int.TryParse(settingsDict[nameStr], out val);
				return val;
			}
			return val;
		}

		/// <summary>
		/// @script Value for the key
		/// </summary>
		public double GetFloat(string nameStr)
		{
			double val = 0;
			if (settingsDict.ContainsKey(nameStr))
			{
				// This parses with the current culture, so the decimal separator in stored values
				// must match it.
				double.TryParse(settingsDict[nameStr], out val);
				return val;
			}
			return val;
		}

		/// <summary>
		/// @script Value for the key
		/// </summary>
		public string GetString(string nameStr)
		{
			if (settingsDict.ContainsKey(nameStr))
			{
				return settingsDict[nameStr];
			}
			return string.Empty;
		}

		/// <summary>
		/// @script Value for the key as a boolean
		/// </summary>
		/// <param name="nameStr">Setting name</param>
		/// <returns>True if the stored value is "true"</returns>
		public bool GetBoolean(string nameStr)
		{
			string cmp = GetString(nameStr);
			// The comparison ignores case, so "True" and "TRUE" both count as true.
			return (cmp != string.Empty && cmp.ToLower() == "true");
		}

		private string getFullFileName(string fname)
		{
			// If the filename passed in has been rooted, then just return it
			if (Path.IsPathRooted(fname))
				return fname;

			// Place the files in the data directory we part of the blockly folder
			string fileName = Path.Combine(CalroVex.Utils.MainApp.App.Prefs.GetApplicationDataPath(
				ApplicationDataScope.AppLocalSecureUserProcs, "Blockly"), fname);

			// Ensure our file gets the extension we are using for our particular type of sequence files
			if (Path.GetExtension(fileName) != SettingFileExt)
			{
				// Any other extension is replaced, so "a.json" becomes "a.tps".
				fileName = Path.ChangeExtension(fileName, SettingFileExt);
			}
			return fileName;
		}

		private bool write()
		{
			try
			{
				string result = JsonConvert.SerializeObject(settingsDict);
				// Writing fails and returns false when FileName is null, because the path cannot
				// be built.
				File.WriteAllText(getFullFileName(FileName), result);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
