/*
 * Holds the fixed English wording for each scanner diagnostic condition as shared static strings,
 * so the code that turns a diagnostic bit mask into text only appends the entries whose bits are
 * set.
 */
namespace MelvoTra
{
    /// <summary>
    /// The messages CaptureGlobals.GetDiagStringsFromDiagMask joins, one per diagnostic bit; each ends with a
    /// separator since they are joined with none.
    /// </summary>
    public class DiagnosticStrings
    {
        /// <summary>
        /// The fields are static and not readonly, so any code can replace a message at run time; a
        /// replacement needs the same trailing separator or the joined messages run together.
        /// </summary>
        public static string ScannerSurfaceNotNormalDiagMessString = "Scanner surface is not clean. ";
        public static string ScannerFailureDiagMessString = "Scanner failure. ";
        public static string CompositionSlowDiagMessString = "Image composition is too slow. ";
        public static string FlatFingerSlidingDiagMessString = "Finger is sliding. ";
        public static string ExternalLightDiagMessString = "External light is too strong. ";
        public static string FingerOutOfRegionLeftDiagMessString = "Finger is out of the region on the left. ";
        public static string FingerOutOfRegionRightDiagMessString = "Finger is out of the region on the right. ";
        public static string FingerOutOfRegionTopDiagMessString = "Finger is out of the region at the top. ";
        public static string FingerDisplacedDownDiagMessString = "Finger is displaced down. ";
        public static string ImproperRollDiagMessString = "Improper roll. ";
        public static string TooFastRollDiagMessString = "Roll is too fast. ";
        public static string TooNarrowRollDiagMessString = "Roll is too narrow. ";
    }
}
