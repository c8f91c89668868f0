/*
 * Holds one display name per device model as a static string field; the class has default internal
 * access, so only code in this assembly can read these names.
 */
namespace MelvoTra
{
    class GBMSAPI_DevNameStrings
    {
        public static string DS84_NameStr = "BioScan10";
        public static string DS40_NameStr = "DactyScan40";
        public static string DS40I_NameStr = "DactyScan40I";
        public static string VS3_NameStr = "Visascan3";
        public static string PS2_NameStr = "Poliscan2";
        public static string MS500_NameStr = "MultiScan500";
        public static string MS1000_NameStr = "MultiScan1000";
        public static string DS26_NameStr = "DactyScan26";
        public static string MC500_NameStr = "MC500";
        public static string MSC500_NameStr = "MSC500";
    }
}
