/*
 * Display labels for each auto-capture phase, as public static fields that any code can reassign.
 */
namespace MelvoTra
{
    public class AutoCapturePhaseStrings 
    {
        public static string AutoCaptureOffString = "OFF";
        public static string AutoCaptureWaitFingerString = "WAIT FINGER";
        public static string AutoCaptureSelectImageString = "SELECT IMAGE";
        public static string AutoCaptureBestImageStop = "BEST IMAGE STOP";
        public static string AutoCaptureBlocked = "BLOCKED";
    }
}
