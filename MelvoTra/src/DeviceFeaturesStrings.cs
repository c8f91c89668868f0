/*
 * Upper-case display labels for device features, as public static fields that any code can
 * reassign.
 */
namespace MelvoTra
{
    public class DeviceFeaturesStrings
    {

        public static string MultipleUSBConnectionsAllowed = "MULTIPLE USB CONNECTIONS ALLOWED";
        public static string AutoCaptureBlocking = "AUTO-CAPTURE-BLOCKING";
        public static string Resolution1000DPI = "1000 DPI RESOLUTION";
    }
}
