using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using CalroVex.PublicInterfaces;
using CalroVex.Utils;
using CalroVex.Utils.PyThunk;
using TANotificationCenter;

namespace CalroVex.CommonComponents.PyThunk
{
    /// <summary>
    /// Utility to post a <c>Notification</c> to the <c>NotificationCenter</c>.
    /// These can be used to solely provide information
    /// to the user or to abort the in-process <c>Python</c> script.
    /// </summary>
    [ComVisible(true)]
    [Guid("06078E52-8E90-40D1-A1E8-048E03C6C0B8")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class PyNotify
    {
        private static readonly char[] invalidChars = "<>\"|?*".ToCharArray();
        private const string FacilityName = "PY";
        private const string TypeName = "TriosScripting";

        /// <summary>
        /// Post info to the user notification window from Python without dialog.
        /// </summary>
        /// <param name="id">ID to associate with task related to INFO type notification </param>
        /// <param name="msg">Comment to append to notification</param>
        /// <remarks>PyNotifyId  and <c>InfoType.Info</c></remarks>
        public static void NotifyInfo(PyNotifyId id, string msg=null)
        {
            // Notification codes are offset by 15000 from the PyNotifyId value: an id of 5 gives
            // 15005. The ushort cast wraps for ids above 50535.
            ushort noteId = (ushort)(15000 + (int)id);
            MainAppNotify.NotifyNoDialog(PublicInterfaces.Utils.Enums.NotificationLevel.Information, noteId,
                msg ?? "None");
        }

        /// <summary>
        /// Test for null object and if null will give warning to the user.
        /// </summary>
        /// <param name="obj">Object to test.</param>
        public static void AbortIfNull(object obj)
        {
            if (obj == null)
            {
                PostErrorAbort(PyNotifyId.UnInitVariable);
            }
        }

        /// <summary>
        /// AbortIfFileMissing
        /// </summary>
        /// <param name="fileName">File name to check</param>
        /// <returns>True if the file exists.</returns>
        public static bool AbortIfFileMissing(string fileName)
        {
            if (!File.Exists(fileName))
            {
                PostErrorAbort(PyNotifyId.FileMissing);
                return false;
            }
            return true;
        }

        /// <summary>
        /// AbortIfBadFilename
        /// </summary>
        /// <param name="fileName">File name to check</param>
        public static void AbortIfBadFilename(string fileName)
        {
            if (!checkFileName(fileName))
            {
                PostErrorAbort(PyNotifyId.InvalidFileName);
            }
        }

        /// <summary>
        /// Post error to the user in a notification window from Python. Will auto-abort the script.
        /// </summary>
        /// <param name="note">ID to associate with the notification </param>
        /// <param name="msg">Comment to append to notification</param>
        /// <remarks>PyNotifyId</remarks>
        public static void PostErrorAbort(PyNotifyId note, string msg=null)
        {
            // This uses the same 15000 offset as NotifyInfo, so info and error codes share one
            // numbering.
            ushort noteId = (ushort)(15000 + (int) note);

            if (msg == null)
                msg = "Code execution error: " + note.ToString();
            // Posting under SH_ERRORABORT is what aborts the script. The caller still needs to
            // return right after this call.
            Notification note2 = createNotification("SH_ERRORABORT", msg);
            ((Dictionary<string, object>)note2.infoEx).Add("notificationCode", noteId);
            post(note2);
        }

        /// <summary>
        /// Post error with a hint to the user in a notification window from Python. Will auto-abort the script.
        /// </summary>
        /// <param name="note">ID to associate with the notification</param>
        /// <param name="hint">Hint to append to notification</param>
        public static void PostErrorAbortHint(PyNotifyId note, string hint)
        {
            ushort noteId = (ushort)(15000 + (int)note);

            // No Message entry is added here; the hint is carried in its own key instead.
            Notification note2 = createNotification("SH_ERRORABORT");
            ((Dictionary<string, object>)note2.infoEx).Add("notificationCode", noteId);
            note2.info.Add("hint", hint);
            post(note2);
        }

        #region private_code

        private static Notification createNotification(string notifyStr, string msgStr = null)
        {
            Notification note = new Notification();
            note.name = notifyStr;
            note.info = new Dictionary<string, string>();
            note.infoEx = new Dictionary<string, object>();
            if (msgStr != null)
                note.info.Add("Message", msgStr);

            NotifyMsg.addFacility(note.info, FacilityName, TypeName);
            // A depth of 3 skips the notification helpers, so the reported frame is presumably the
            // proxy method that raised the error.
            NotifyMsg.addStackFrameInfo(note.info, 3);

            return note;
        }

        private static void post(TANotificationCenter.INotification note)
        {
            NotificationCenter.Manager.post(note.name, note);
        }

        private static string notifyStrFromType(NotifyType noteType)
        {
            switch (noteType)
            {
                case NotifyType.Debug:
                    return "SH_DEBUG";
                case NotifyType.Error:
                    return "SH_ERRORABORT";
                case NotifyType.Info:
                    return "SH_INFO";
                case NotifyType.Warning:
                    return "SH_WARN";
                default:
                    return "SH_UNKNOWN";
            }
        }

        private static bool checkFileName(string fileName)
        {
            // Only the characters <>"|?* are rejected here. A null fileName throws.
            if (fileName.IndexOfAny(invalidChars) != -1)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
