// Stand-in for the host application's own dialogs (CalroVex.UIComponents and the host's input
// forms): they ask on the console, title and prompt out, the answer read from standard input; an
// empty line takes the default and the end of input cancels. Not the real host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using CalroVex.Utils;
using CalroVex.Utils.PyThunk;

namespace CalroVex.UIComponents
{
    public static class ConsoleDialog
    {
        /// <summary>The answer, the default for an empty line, or null when the input has ended.</summary>
        public static string Ask(string title, string prompt, string defaultAnswer)
        {
            Console.Out.WriteLine("[dialog] {0}: {1} [{2}]", title, prompt, defaultAnswer);
            Console.Out.Flush();
            string line = Console.In.ReadLine();
            if (line == null) return null;
            line = line.Trim();
            return line.Length == 0 ? defaultAnswer : line;
        }
    }

    public static class TAMessageBox
    {
        static readonly Dictionary<MessageBoxButtons, DialogResult[]> choices = new Dictionary<MessageBoxButtons, DialogResult[]>
        {
            { MessageBoxButtons.OK, new[] { DialogResult.OK } },
            { MessageBoxButtons.OKCancel, new[] { DialogResult.OK, DialogResult.Cancel } },
            { MessageBoxButtons.AbortRetryIgnore, new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore } },
            { MessageBoxButtons.YesNoCancel, new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel } },
            { MessageBoxButtons.YesNo, new[] { DialogResult.Yes, DialogResult.No } },
            { MessageBoxButtons.RetryCancel, new[] { DialogResult.Retry, DialogResult.Cancel } },
        };

        /// <summary>Shows the message and takes one of its buttons by name; the first button is the default.</summary>
        public static DialogResult ShowWithRequest(IWin32Window owner, string title, string prompt, MessageBoxButtons buttons,
            MessageBoxIcon icon, string request)
        {
            var options = choices[buttons];
            HostLog.Write("message " + icon + " \"" + title + "\": " + prompt);
            string answer = ConsoleDialog.Ask(title, string.Join("/", options), options[0].ToString());
            if (answer == null) return options.Contains(DialogResult.Cancel) ? DialogResult.Cancel : options.Last();
            return options.FirstOrDefault(o => string.Equals(o.ToString(), answer, StringComparison.OrdinalIgnoreCase));
        }
    }

    public class TAFolderBrowser
    {
        readonly string startingFolder;

        public TAFolderBrowser(string startingFolder) { this.startingFolder = startingFolder; }

        public string SelectedDirectory { get; private set; }

        public DialogResult ShowDialog()
        {
            string answer = ConsoleDialog.Ask("Browse for folder", "folder", startingFolder);
            if (answer == null) return DialogResult.Cancel;
            SelectedDirectory = answer;
            return DialogResult.OK;
        }
    }

    /// <summary>The host's input forms and the dialogs scripts ask it to show.</summary>
    public class FormHandler : IFormHandler
    {
        public void DisplayException(string exType, string[] traceBack)
        {
            HostLog.Write("exception dialog " + exType + ": " + string.Join(" | ", traceBack));
        }

        public string GetInputFormString(string title, string prompt, string defaultValue)
        {
            return ConsoleDialog.Ask(title, prompt, defaultValue) ?? defaultValue;
        }

        public int GetInputFormInt(string title, string prompt, int defaultValue)
        {
            return int.TryParse(ConsoleDialog.Ask(title, prompt, defaultValue.ToString()), out int v) ? v : defaultValue;
        }

        public double GetInputFormDouble(string title, string prompt, double defaultValue)
        {
            string answer = ConsoleDialog.Ask(title, prompt, defaultValue.ToString(CultureInfo.InvariantCulture));
            return double.TryParse(answer, NumberStyles.Float, CultureInfo.InvariantCulture, out double v) ? v : defaultValue;
        }

        public string GetInputFormButton(string title, string prompt, string[] buttons)
        {
            string answer = ConsoleDialog.Ask(title, prompt + " (" + string.Join("/", buttons) + ")", buttons.FirstOrDefault());
            return buttons.FirstOrDefault(b => string.Equals(b, answer, StringComparison.OrdinalIgnoreCase)) ?? "";
        }

        public void RunInstrumentCalibration(object calibrationForm)
        {
            HostLog.Write("calibration form run: " + calibrationForm);
        }

        public bool QuerySampleName(ref string sampleName, ref string operatorName, ref string notes, ref string project)
        {
            string[] answers = new string[4];
            string[] names = { "Sample name", "Operator", "Notes", "Project" };
            string[] values = { sampleName, operatorName, notes, project };
            for (int i = 0; i < 4; i++)
            {
                answers[i] = ConsoleDialog.Ask("Sample information", names[i], values[i] ?? "");
                if (answers[i] == null) return false;
            }
            sampleName = answers[0];
            operatorName = answers[1];
            notes = answers[2];
            project = answers[3];
            return true;
        }
    }
}
