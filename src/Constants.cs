/*
 * Enumerations for message box buttons, icons and results, plus chart axis identifiers, used by
 * the scripting layer.
 */
namespace CalroVex.CommonComponents.PyThunk
{
    public enum MessageBoxButtonType
    {
        OK,
        OKCancel,
        AbortRetryIgnore,
        YesNoCancel,
        YesNo,
        RetryCancel
    };
    public enum MessageBoxIconType
    {
        None = 0,
        /// <summary>
        /// Members may refer to ones declared later: Error and Stop equal Hand (16), Warning equals
        /// Exclamation (48) and Information equals Asterisk (64), so each alias converts to the
        /// same number.
        /// </summary>
        Error = Hand /*MessageBoxIcon.Hand*/,
        Hand = 16  /*MessageBoxIcon.Hand*/,
        Stop = Hand,
        Question = 32/*MessageBoxIcon.Question*/,
        Warning = Exclamation /*MessageBoxIcon.Exclamation*/,
        Exclamation = 48,// MessageBoxIcon.Exclamation,
        Information = Asterisk,// MessageBoxIcon.Asterisk,
        Asterisk=64,// MessageBoxIcon.Asterisk
    };

    public enum MessageBoxResults
    {
        None,
        OK,
        Cancel,
        Abort,
        Retry,
        Ignore,
        Yes,
        No
    }

    public enum AxisId { X, YLeft, YRight, Y2Left, Y2Right };
}
