/*
 * Identifiers of the serial-port Bluetooth LE service and its characteristics, plus device status
 * codes.
 */
using System;

namespace GarreTro.Core.Bluetooth
{
    static class VirtualSerialPortDeviceIDs
    {
        /// <summary>
        /// Service and characteristic UUIDs; LogDownloader matches these against discovered service
        /// and characteristic Ids.
        /// </summary>
        public static readonly Guid
            VSP_SERVICE = Guid.Parse("569a1101-b87f-490c-92cb-11ba5ea5167c"),
            VSP_CHAR_TX = Guid.Parse("569a2000-b87f-490c-92cb-11ba5ea5167c"),
            VSP_CHAR_RX = Guid.Parse("569a2001-b87f-490c-92cb-11ba5ea5167c"),
            VSP_CHAR_MODEM_OUT = Guid.Parse("569a2002-b87f-490c-92cb-11ba5ea5167c"),
            VSP_CHAR_MODEM_IN = Guid.Parse("569a2003-b87f-490c-92cb-11ba5ea5167c");
        /// <summary>
        /// Status codes kept as text: "00" for success, the rest are error codes named by
        /// condition.
        /// </summary>
        public static readonly string
            SUCCESS_CODE = "00",
            ERROR_CODE_NO_FILE_TO_CLOSE = "E037",
            ERROR_CODE_MEMORY_FULL = "5002",
            ERROR_CODE_FSA_FAIL_OPENFILE = "1809",
            ERROR_CODE_FSA_FILENAME_TOO_LONG = "1803",
            ERROR_CODE_FILE_NOT_OPEN = "E038",
            ERROR_CODE_INCORRECT_MODE = "E00E",
            ERROR_CODE_UNKNOWN_COMMAND = "E007",
            ERROR_CODE_UNKNOWN_SUBCOMMAND = "E00D",
            ERROR_CODE_UNEXPECTED_PARM = "E002";
    }
}
