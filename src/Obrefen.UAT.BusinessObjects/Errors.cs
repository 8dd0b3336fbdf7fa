/*
 * Holds the two sets of result codes, a printer type filter and the exception that carries an
 * enErrorCodes value. Both enums number their members in order from an explicit start, so a code's
 * integer depends on its position. The example program casts the int that ImportJAR returns to
 * enPgmErrorCode to print its name. The two enums reuse the name ERROR_XML_INVALID with different
 * values, so an int must be read as the enum it came from.
 */
using System;

namespace Obrefen.UAT.BusinessObjects
{
    /// <summary>
    /// Error codes that the ServerCore returns to the UI or raises in a UATException.
    /// The names that mean success share the value 0.
    /// </summary>
    public enum enErrorCodes
    {
        /// <summary>
        /// Because five names share 0, a comparison with any of them gives the same result. Which
        /// name ToString, or the exception's default message, shows for 0 is not fixed by the code.
        /// </summary>
        Success = 0,
        UAT_OK = 0,
        UAT_SUCCESS = 0,
        SUCCESS = 0,
        E_SUCCESS = 0,
        /// <summary>
        /// Each later member counts up by one from here, so adding, removing or moving a member
        /// changes the value of every one after it; ERROR_XML_INVALID lands on 26 here, against 7
        /// in enPgmErrorCode.
        /// </summary>
        ErDataTable = 1,
        ExecuteNonQueryFAILED,
        DATABSE_ERROR,
        DB_RETURN_ERROR,
        UAT_DATABASE_ERROR,
        GroupExist,
        GroupNameExists,
        GroupNotExist,
        GroupNotFound,
        GroupReferenced,
        GroupRenameFailed,
        MoveUserFailed,
        UserNotFound,
        UAT_INVALID_ARG,
        INVALID_INPUT_PARAMETER,
        INVALID_INPUT_PARAMETERS,
        EMPTY_COLLECTION,
        GEN_ERROR_NULL_FOUND,
        GEN_ERROR_ON_READ_XML_FILE,
        SERIALIZE_ERROR,
        DESERIALIZE_ERROR,
        SERIALIZATION_FAILED,
        EXCEPTION_SERIALIZE,
        EXCEPTION_DESERIALIZE,
        ERROR_GENERAL,
        ERROR_XML_INVALID,
        ERROR_PRINTER_NOT_FOUND,
        ERROR_PRINTER_GROUP_NOT_FOUND,
        FILE_IO_ERROR,
        NO_COST_UPDATED,
        ReportInsufficientInput,
        THREAD_CREATION_FAILED,
        UAT_GROUP_EXIST,
        UAT_GROUP_DOES_NOT_EXIST,
        UAT_INVALID_GROUP_NAME,
        UAT_CANNOT_RENAME_GROUP,
        UAT_RENAME_AUTO_GROUP,
        UAT_CANNOT_MOVE_PRINTER,
        UAT_CANNOT_MOVE_DISCOVERY_PRINTER,
        UAT_PRINTER_GROUP_DOES_NOT_EXIST,
        UAT_PRINTER_GROUP_NOT_EMPTY,
        UAT_PRINTER_NOT_EXIST,
        UAT_PRINTER_NOT_FOUND,
        UAT_PRINTER_NOT_FOUND_IN_GROUP,
        UAT_PRINTER_MIB_NOT_FOUND,
        UAT_E_APPSETTINGS_FILE_NOT_FOUND,
        UAT_E_OPEN_FILE_XML_FAILED,
        UAT_E_SCHEDULE_NOT_FOUND,
        UAT_E_DISCOVERY_SCHEDULE_FAILED,
        UAT_E_DISCOVERY_SCHEDULE_NOT_FOUND,
        UAT_E_DISCOVERY_ALREADY_RUNNING,
        UAT_E_EMPTY_PRINTERMODEL,
        UAT_JOB_DATA_THREAD_CREATION_FAILED
    }

    /// <summary>
    /// Result codes of the usage data and UI layout managers.
    /// </summary>
    public enum enPgmErrorCode
    {
        UM_SUCCESS = 0,
        /// <summary>
        /// Counting from 1 puts ERROR_PRINTER_ALREADY_EXIST at 10, which the example program treats
        /// as a successful exit along with UM_SUCCESS.
        /// </summary>
        UM_UNEXPECTED_ERROR = 1,
        UM_INVALID_PRINTER_MAC_ADDRESS,
        UM_INVALID_UI_LAYOUT_NAME,
        UM_GROUP_DOWNLOAD_SCHEDULE_NOT_DEFINED,
        UM_SET_DOWNLOAD_SCHEDULE_FAILURE,
        UM_JAR_FAILURE,
        ERROR_XML_INVALID,
        ERROR_UI_LAYOUT_NOT_FOUND,
        ERROR_UNSUPPORTED_PRINTER,
        ERROR_PRINTER_ALREADY_EXIST,
        UISvrErr_No_JobRecords
    }

    /// <summary>
    /// Printer type filter of the usage reports.
    /// </summary>
    public enum enPrinterType
    {
        /// <summary>
        /// No member is 0, so a value of this type left at its default has no name.
        /// </summary>
        Colour = 1,
        Mono = 2
    }

    /// <summary>
    /// The exception the ServerCore raises, carrying its error code.
    /// </summary>
    public class UATException : Exception
    {
        private enErrorCodes errorCode;

        public UATException(enErrorCodes errorCode) : this(errorCode, "")
        {
        }

        /// <summary>
        /// An empty message is replaced by the code's name, so new
        /// UATException(enErrorCodes.GroupNotFound) has the message "GroupNotFound".
        /// </summary>
        public UATException(enErrorCodes errorCode, string message) : base(message == "" ? errorCode.ToString() : message)
        {
            this.errorCode = errorCode;
        }

        public enErrorCodes ErrorCode
        {
            get { return errorCode; }
        }
    }
}
