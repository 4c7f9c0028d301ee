using System.Text;
using System.Windows.Forms;
using CalroVex.Utils;

namespace CalroVex.CommonComponents.PyThunk
{
    /// <summary>
    /// Allows the Python interpreter to deliver exceptions to the main 
    /// TRIOS app without taking a static dependency on the TAUtils assembly
    /// </summary>
    public class ExceptionProxy
    {
        #region BEGIN Public
        /// <summary>
        /// StopException is the script's own exit request, so it is logged as a user trace with no
        /// dialog and no error.
        /// </summary>
        public void HandleException(string exType, string[] traceBack)
        {
            if (exType == "StopException")
            {
                ushort notifyId = 15008;

                MainAppNotify.NotifyNoDialog(PublicInterfaces.Utils.Enums.NotificationLevel.kUserTrace, notifyId,
                    "Exit Script called", null, false);

                return;
            }

            ushort id = 15006;
            // The header line holds the exception type; the traceback lines follow it.
            StringBuilder sb = new StringBuilder("AutoPilot Exception: " + exType + System.Environment.NewLine);
            foreach (string str in traceBack)
            {
                sb.AppendLine(str);
            }
            string info = sb.ToString();

            MainAppNotify.NotifyNoDialog(PublicInterfaces.Utils.Enums.NotificationLevel.kError, id, info, null, false);

            // After logging the error, the traceback is also shown to the user in a dialog.
            FormHelper.DisplayException(exType, traceBack);
        }
        #endregion
        #region BEGIN Protected
        protected CalroVex.Utils.PyThunk.IFormHandler FormHelper
        {
            get { return (MainApp.App as CalroVex.Utils.PyThunk.IHasPyThunkInterfaceFactory).PyThunkInterfaceFactory.FormHandler; }
        }
        #endregion
    }
}
