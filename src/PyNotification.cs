using System;

namespace CalroVex.CommonComponents.PyThunk
{
    /// <summary>
    /// Values are not contiguous (0, 1, 2, 4, 9), so compare against named members rather than
    /// relying on order or bit flags.
    /// </summary>
    public enum NotifyType
    {
        None = 0,
        Debug = 1,
        Info = 2,
        Warning = 4,
        Error = 9,
    }

    /// <summary>
    /// Ids are grouped in numbered bands (0-8 general, 50 variables, 100s files, 120s selection,
    /// 150s analysis, 200s procedure, 300s instrument, 400s models); new ids belong in the matching
    /// band.
    /// </summary>
    public enum PyNotifyId
    {
        Unknown = 0,                    // An unknown error
        NotImplemented = 1,             // Yet to be implemented
        Forbidden = 2,                  // Implementation forbidden
        FileMissing = 3,                // There was a file missing
        Invalid = 4,                    // Operation was not valid in current context
        Failed = 5,                     // Operation failed
        Exception = 6,                  // Operation threw an exception
        ScriptNotify = 7,               // User Generated Event
        ScriptExit = 8,                 // Script Termination Event

        /// <summary>
        /// Placed apart from the general band at 50.
        /// </summary>
        UnInitVariable = 50,            // Variable has not been initialized

        FileLoadFailed = 100,           // File could not be loaded
        FileSaveFailed = 101,           // File could not be saved
        NoActiveDoc = 102,              // This command requires an active document
        NoActiveZone = 103,             // This command requires an active zone
        InvalidZone = 104,              // Invalid zone
        InvalidParam = 105,             // Invalid Script parameter
        ParamUpdate = 106,              // Failure to update script parameter
        WrongViewType = 107,            // Invalid view type
        InvalidDir = 108,               // Invalid directory
        InvalidVarName = 109,           // Invalid variable name
        FileNotFound = 110,             // File Not Found
        UserVarParse = 111,             // Generic message for parsing errors
        InvalidFileName = 112,          // Invalid file name

        SelectFailed = 120,             // Selection operation failed
        NoSelection = 121,              // There is no selection region
        InvalidCoordinates = 122,       // one or more invalid coordinates
        InvalidColor = 123,             // Color string is invalid

        AnalysisFailed = 150,           // General Analysis failure
        AnalysisMissing = 151,          // Analysis is not present
        AnalysisTimeOut = 152,          // Time out waiting for analysis to complete

        InvalidGeometry = 200,          // Invalid geometry for this instrument

        InvalidProcedure = 201,         // Procedure is invalid
        StartFailed = 202,              // failed to start

        InvalidInstrument = 300,        // Requested instrument is invalid
        InstrumentOffline = 301,        // Instrument offline
        InstrumentError = 302,          // Instrument error
        /// <summary>
        /// The member name is spelled this way; renaming it breaks every caller that uses it.
        /// </summary>
        IntrumentLimitError = 303,      // Instrument Limit error
        InstrumentCalError = 304,       // Calibration error
        InstrumentTimeOut = 305,        // Time out waiting for instrument

        /// <summary>
        /// The analysis ids start again at 400 because 150-152 already hold the earlier analysis
        /// failures.
        /// </summary>
        AnalysisUnknown = 400,          // Unknown Analysis
        AnalysisNotImplemented = 401,   // Analysis not implemented
        AnalysisForbidden = 402,        // Analysis is forbidden

        /// <summary>
        /// ModelCreate continues the 400 band directly, so the model ids share it with the analysis
        /// ids.
        /// </summary>
        ModelCreate = 403,              // Analysis Model creation failure
        ModelMissing = 404,             // Model is not present
        ModelDataMismatch = 405,        // Unknown model data format
        ModelDataMissing = 406,         // Missing model data for this model type
    }

    /// <summary>
    /// Default has the same value as Asterisk, so the two members are indistinguishable at run
    /// time, and ToString on 0 may give either name.
    /// </summary>
    public enum SoundType
    {
        Asterisk = 0,
        Beep = 1,
        Exclamation = 2,
        Hand = 3,
        Question = 4,
        Default = 0,
    }
}
