/*
 * Supplies script code with folder paths in forward-slash form and with file dialogs run on the UI
 * thread. The directory properties read user preferences or application data paths and pass them
 * through pythonicFilePath, which adds a trailing slash; AppDirectory is the exception and only
 * swaps slashes. Each dialog helper builds its dialog inside InvokeForUI and picks a starting
 * folder from the given path or from DataDirectory. It wraps ShowDialog between ActionRequired and
 * ActionDone so an external display can show that user action is needed. A cancelled dialog
 * returns an empty string or an empty array.
 */
using RequestCenter;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CalroVex.CommonComponents.ApplicationSupport.Results;
using System.IO;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.PyThunk
{
    /// <summary>
    /// Proxy class for File IO to be distributed
    ///</summary>
    public class FileProxy
    {
        #region BEGIN Public
        /// <summary>
        /// The Personal folder is the default passed to GetUserSetting for the ResultsDocuments
        /// directory setting; for example, C:\Data becomes C:/Data/.
        /// </summary>
        public static string DataDirectory
        {
            get
            {
                string dataFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                // prefs may have been loaded. Use it if it's there
                dataFolderPath = (string)MainApp.App.Prefs.GetUserSetting("ResultsDocuments", PreferencesText.Directory, dataFolderPath);
                return pythonicFilePath(dataFolderPath);
            }
        }

        /// <summary>
        /// Same pattern as DataDirectory, but reads the Procedures setting.
        /// </summary>
        public static string ProcedureDirectory
        {
            get
            {
                string defaultPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                // prefs may have been loaded. Use it if it's there
                string procFolderPath = (string)MainApp.App.Prefs.GetUserSetting(PreferencesText.Procedures, PreferencesText.Procedures, defaultPath);
                return pythonicFilePath(procFolderPath);
            }
        }

        public static string SettingsDirectory
        {
            get
            {
                return pythonicFilePath(MainApp.App.Prefs.GetApplicationDataPath(ApplicationDataScope.User, "Settings"));
            }
        }

        public static string TriosDocumentsDirectory
        {
            get
            {
                return pythonicFilePath(MainApp.App.Prefs.GetDocumentsPath());
            }
        }

        public static string DocumentDirectory
        {
            get
            {
                return pythonicFilePath(MainApp.App.Prefs.GetApplicationDataPath(ApplicationDataScope.User));
            }
        }

        /// <summary>
        /// Unlike the other folder properties, this result gets no trailing slash.
        /// </summary>
        public static string AppDirectory
        {
            get
            {
                return pythonicFileString(MainApp.App.Prefs.GetApplicationDataPath(ApplicationDataScope.Machine));
            }
        }

        /// <summary>
        /// Returns the chosen paths exactly as the dialog gives them, without slash conversion, or
        /// an empty array on cancel.
        /// </summary>
        public string[] ShowTriosMultiFileOpen(string initialDirectory = null)
        {
            string titleStr = "Open TRIOS File";
            string filterStr = ResultsDocBase.FileDialogFilter;
            var rtnArray = showFileMultiOpen(titleStr, filterStr, initialDirectory);
            return rtnArray;
        }

        public string ShowTriosFileOpen(string initialDirectory = null)
        {
            string titleStr = "Open TRIOS File";
            string filterStr = ResultsDocBase.FileDialogFilter;
            var rtnStr = showFileOpen(titleStr, filterStr, initialDirectory);
            return rtnStr;
        }


        /// <summary>
        /// A null title falls back to the default. The method is static, so it can be called
        /// without an instance, and the returned path is not slash-converted.
        /// </summary>
        public static string ShowTriosFileSave(string titleStr, string defaultFileStr = null)
        {
            if (titleStr == null)
            {
                titleStr = "Save TRIOS File";
            }
            string filterStr = ResultsDocBase.FileDialogFilter;
            var rtnStr = showFileSave(titleStr, filterStr, defaultFileStr);
            return rtnStr;
        }

        /// <summary>
        /// Shows a file-open dialog with the caller's title and filter, so the result is a selected
        /// file path, or empty on cancel.
        /// </summary>
        public string ShowFolderOpen(string titleStr, string filterStr, string initialDirectory = null)
        {
            var rtnStr = showFileOpen(titleStr, filterStr, initialDirectory);
            return rtnStr;
        }
        #endregion
        #region Begin Internal internal
        internal static string pythonicFileString(string s)
        {
            // Throws NullReferenceException for null input.
            return s.Replace('\\', '/');
        }

        internal static string pythonicFilePath(string s)
        {
            // Example: C:\Data gives C:/Data/, and C:/Data/ comes back unchanged.
            var rtnStr = pythonicFileString(s);
            if (!rtnStr.EndsWith("/"))
            {
                rtnStr += "/";
            }
            return rtnStr;
        }

        /// <summary>
        /// Converts each path with pythonicFileString, keeping order and count; no trailing slash
        /// is added.
        /// </summary>
        internal static string[] pythonicFileArray(string[] files)
        {
            var rtnList = new List<string>();
            foreach (string s in files)
            {
                rtnList.Add(pythonicFileString(s));
            }
            return rtnList.ToArray();
        }

        /// <summary>
        /// The filter strings use the dialog format of a description and a pattern separated by a
        /// bar.
        /// </summary>
        public const string TriFilter = "Trios Results Files | *.tri";
        public const string ProcFilter = "Procedure Files | *.tprc";
        public const string GeometryFilter = "Trios Geometry Files | *.tgeo";

        internal static string showFileSave(string titleStr, string filterStr, string defaultFileStr = null)
        {
            var rtnStr = string.Empty;

            MainApp.App.InvokeForUI(new Action(() =>
            {
                var dlg = new SaveFileDialog();
                dlg.Filter = filterStr;
                dlg.Title = titleStr;
                // A null default gives a null file name from Path.GetFileName, which is replaced
                // by an empty string.
                dlg.FileName = Path.GetFileName(defaultFileStr) ?? string.Empty;
                if (defaultFileStr != null)
                {
                    dlg.InitialDirectory = Path.GetDirectoryName(defaultFileStr);
                }
                else
                {
                    // Without a default, the dialog starts in DataDirectory.
                    dlg.InitialDirectory = DataDirectory;
                }

                // Signals before the modal dialog blocks; ActionDone follows once it closes,
                // whether the user chose OK or cancelled.
                FileProxy.ActionRequired();

                var result = dlg.ShowDialog();
                if (result == DialogResult.OK)
                {
                    rtnStr = dlg.FileName;
                }
                else
                {
                    rtnStr = string.Empty;
                }

                FileProxy.ActionDone();
            }));

            return rtnStr;
        }
        #endregion
        #region Begin Private private
        /// <summary>
        /// Same flow as showFileOpen, but with Multiselect on, returning FileNames.
        /// </summary>
        private string[] showFileMultiOpen(string titleStr, string filterStr, string defaultFileStr = null)
        {
            // A folder given without its trailing slash is the start folder, not a file name.
            if (Directory.Exists(defaultFileStr))
                defaultFileStr = pythonicFilePath(defaultFileStr);
            // Stays an empty array unless the user presses OK.
            var selectedFiles = new string[0];

            MainApp.App.InvokeForUI(new Action(() =>
            {
                var dlg = new OpenFileDialog();
                dlg.Filter = filterStr;
                dlg.Title = titleStr;
                dlg.Multiselect = true;
                dlg.FileName = Path.GetFileName(defaultFileStr) ?? string.Empty;
                if (defaultFileStr != null)
                {
                    dlg.InitialDirectory = Path.GetDirectoryName(defaultFileStr);
                }
                else
                {
                    dlg.InitialDirectory = DataDirectory;
                }

                FileProxy.ActionRequired();

                var result = dlg.ShowDialog();
                if (result == DialogResult.OK)
                {
                    selectedFiles = dlg.FileNames;
                }

                FileProxy.ActionDone();
            }));

            return selectedFiles;
        }

        /// <summary>
        /// Called by ShowTriosFileOpen and ShowFolderOpen; the default may be a folder or a file
        /// path.
        /// </summary>
        private string showFileOpen(string titleStr, string filterStr, string defaultFileStr = null)
        {
            // A folder given without its trailing slash is the start folder, not a file name.
            if (Directory.Exists(defaultFileStr))
                defaultFileStr = pythonicFilePath(defaultFileStr);
            var rtnStr = string.Empty;

            MainApp.App.InvokeForUI(new Action(() =>
            {
                var dlg = new OpenFileDialog();
                dlg.Filter = filterStr;
                dlg.Title = titleStr;
                // Example: C:/Data becomes C:/Data/, so the file name is empty and the directory
                // part is the folder; without the slash, Data would become the file name.
                dlg.FileName = Path.GetFileName(defaultFileStr) ?? string.Empty;
                if (defaultFileStr != null)
                {
                    dlg.InitialDirectory = Path.GetDirectoryName(defaultFileStr);
                }
                else
                {
                    dlg.InitialDirectory = DataDirectory;
                }

                FileProxy.ActionRequired();

                var result = dlg.ShowDialog();
                if (result == DialogResult.OK)
                {
                    rtnStr = dlg.FileName;
                }
                else
                {
                    rtnStr = string.Empty;
                }

                FileProxy.ActionDone();
            }));

            return rtnStr;
        }
        #endregion
        #region Begin Private internal
        /// <summary>
        /// Posts State None with a title and message to the DisplayBlockyActionRequired command of
        /// the ExternalDisplay facility.
        /// </summary>
        internal static void ActionRequired()
        {

            RequestCenter.RequestCenter.Manager.HandleRequest(
            new Request
            {
                Facility = "ExternalDisplay",
                Command = "DisplayBlockyActionRequired",
                InfoEx = new Dictionary<string, object>() { { "State", DialogResult.None }, { "Title", "TRIOS AutoPilot" }, { "Message", "TRIOS action required" } }
            });

        }

        /// <summary>
        /// Counterpart of ActionRequired: the same command, sent with State OK and an empty title
        /// and message.
        /// </summary>
        internal static void ActionDone()
        {
            RequestCenter.RequestCenter.Manager.HandleRequest(
            new Request
            {
                Facility = "ExternalDisplay",
                Command = "DisplayBlockyActionRequired",
                InfoEx = new Dictionary<string, object>() { { "State", DialogResult.OK }, { "Title", "" }, { "Message", "" } }
            });
        }
        #endregion
    }
}
