// Stand-in for the host application: its CalroVex.Utils contracts (the application object,
// documents and views, preferences, commands, notices) and the host log. Not the real host.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CalroVex.Utils
{
    /// <summary>The host log: one line a request, command or notice, on standard output, and kept in memory.</summary>
    public static class HostLog
    {
        public static readonly List<string> Lines = new List<string>();

        public static void Write(string line)
        {
            lock (Lines) Lines.Add(line);
            Console.Out.WriteLine("[host] " + line);
            Console.Out.Flush();
        }
    }

    public static class MainApp
    {
        public static IApp App { get; set; }
    }

    public interface IApp
    {
        IPreferences Prefs { get; }
        Form MainForm { get; }
        TAUtils.Utils.UserLevel UserLevel { get; }
        /// <summary>Runs the delegate on the UI thread, waits for it and returns its result.</summary>
        object InvokeForUI(Delegate method);
        void BeginInvokeForUI(Delegate method);
    }

    public enum ApplicationDataScope { Path, User, Machine, AppLocalSecureUserProcs }

    public static class PreferencesText
    {
        public const string Procedures = "Procedures";
        public const string ResultsDocuments = "ResultsDocuments";
        public const string Directory = "Directory";
    }

    public interface IPreferences
    {
        object GetUserSetting(string section, string name, object defaultValue = null);
        string GetApplicationDataPath(ApplicationDataScope scope, params string[] subFolders);
        string GetDocumentsPath();
    }

    public interface IDoc { }

    public interface IAppDoc : IDoc
    {
        string FileName { get; }
    }

    public interface IAppDocMain
    {
        string FileName { get; set; }
    }

    public interface IAppDocEx
    {
        bool SaveAs(string fileName, object options);
    }

    public interface IAppViewSettings { }

    public enum AppViewType { Graph, Spreadsheet, Overlay, ReportLayout, Analysis, InstrumentSettings }

    public class AppViewSettingsBase : IAppViewSettings
    {
        public AppViewSettingsBase(AppViewType type) { Type = type; }
        public AppViewType Type { get; private set; }
    }

    public interface IAppView
    {
        string Title { get; }
        IAppViewSettings Settings { get; }
    }

    public interface IViewableDoc
    {
        IAppViewSettings ActiveView { get; }
    }

    public interface IDocumentManager
    {
        List<IAppDoc> GetDocuments();
    }

    public interface IDocViewApp
    {
        IAppDoc ActiveDoc { get; }
        IAppDoc OnlineDoc { get; }
        IDocumentManager DocumentManager { get; }
    }

    public class MenuItemWrapper
    {
        public MenuItemWrapper(string command) { Command = command; }
        public string Command { get; private set; }
        public string Parameter { get; set; }
        public bool Enabled { get; set; }
    }

    public interface ICmdConsumer
    {
        void HandleCmd(MenuItemWrapper cmd);
        /// <summary>True for a command the consumer knows; sets Enabled.</summary>
        bool TweakMenuItem(MenuItemWrapper cmd);
    }

    /// <summary>Instruments that a script can drive step by step (the Discovery thermal types).</summary>
    public interface IScriptableInstrument
    {
        bool Paused { get; }
        void InsertStep(string stepName, object parameters);
        void RunAndPauseAtEnd();
        void ContinueFromPause();
        void SetSamplePanInformation(int sampleNumber, double sampleSize, double sampleMass, int refNumber, double refMass);
        void NewExperiment();
    }

    /// <summary>The application's notification window: notices are kept and logged.</summary>
    public static class MainAppNotify
    {
        public class Notice
        {
            public string Level;
            public ushort Code;
            public string Message;
            public bool Dialog;
        }

        public static readonly List<Notice> Notices = new List<Notice>();

        public static void NotifyNoDialog(Enum level, ushort code, string message, object source = null, bool flag = false)
        {
            add(level, code, message, false);
        }

        public static void NotifyDialog(Enum level, ushort code, string message, object source = null)
        {
            add(level, code, message, true);
        }

        static void add(Enum level, ushort code, string message, bool dialog)
        {
            lock (Notices) Notices.Add(new Notice { Level = level.ToString(), Code = code, Message = message, Dialog = dialog });
            HostLog.Write(string.Format("notice {0} {1}{2}: {3}", level, code, dialog ? " (dialog)" : "", message));
        }
    }
}

namespace TAUtils.Utils
{
    public enum UserLevel { Standard, Advanced, Service }
}

namespace CalroVex.PublicInterfaces.Utils.Enums
{
    public enum NotificationLevel { kUserTrace, Information, Warning, kError }
}
