using JALBELIX.JALBELIX_Defines.JALBELIX_DeviceCharacteristicsDefines;

// Shared by both fingerprint VDMs; ZalteRo builds it with ZALTERO defined, to log through its own logging.
#if ZALTERO
namespace ZalteRo
#else
namespace MelvoTra
#endif
{
    /// <summary>
    /// Helpers around the scanner API: error logging and device names.
    /// </summary>
    class GBMSAPI_Util
    {
        public static void GBMSAPI_ManageErrors(int errorCode, uint extendedCode, string functionName)
        {
            string message = "Scanner API error " + errorCode + " (extended code " + extendedCode + ") in " + functionName;
#if ZALTERO
            ZalteRo.Logs.AddErrorLog(message);
#else
            Program.Logs.AddErrorLog(message);
#endif
        }

        public static string GBMSAPI_GetDevNameFromDevID(byte deviceId)
        {
            switch (deviceId)
            {
                case JALBELIX_DeviceName.JALBELIX_DN_DS84: return GBMSAPI_DevNameStrings.DS84_NameStr;
                case JALBELIX_DeviceName.JALBELIX_DN_DS40: return GBMSAPI_DevNameStrings.DS40_NameStr;
                case JALBELIX_DeviceName.JALBELIX_DN_DS40I: return GBMSAPI_DevNameStrings.DS40I_NameStr;
                case JALBELIX_DeviceName.JALBELIX_DN_VS3: return GBMSAPI_DevNameStrings.VS3_NameStr;
                case JALBELIX_DeviceName.JALBELIX_DN_PS2: return GBMSAPI_DevNameStrings.PS2_NameStr;
                case JALBELIX_DeviceName.JALBELIX_DN_MS500: return GBMSAPI_DevNameStrings.MS500_NameStr;
                case JALBELIX_DeviceName.JALBELIX_DN_MS1000: return GBMSAPI_DevNameStrings.MS1000_NameStr;
                case JALBELIX_DeviceName.JALBELIX_DN_DS26: return GBMSAPI_DevNameStrings.DS26_NameStr;
                case JALBELIX_DeviceName.JALBELIX_DN_MC500: return GBMSAPI_DevNameStrings.MC500_NameStr;
                case JALBELIX_DeviceName.JALBELIX_DN_MSC500: return GBMSAPI_DevNameStrings.MSC500_NameStr;
                default: return "Unknown device " + deviceId;
            }
        }
    }
}
