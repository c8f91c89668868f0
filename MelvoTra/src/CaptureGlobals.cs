/*
 * Holds program-wide capture state in public static fields, numeric codes for the SLAP3 and SLAP2
 * combinations, and a converter from a diagnostic bitmask to display text.
 * GetDiagStringsFromDiagMask tests the mask against JALBELIX_DiagnosticMessages flags in a fixed
 * order and appends the DiagnosticStrings label for each flag that is set.
 */
using System;
using JALBELIX.JALBELIX_Defines.JALBELIX_AcquisitionProcessDefines;

namespace MelvoTra
{
    public class CaptureGlobals
    {

        //Enum Types to specify Finger Region Last Captured.
        public static uint CurrentFinger = 0;
        /// <summary>
        /// The SLAP3 codes run from 1 to 8 and the SLAP2 codes from 9 to 20, so the two sets share
        /// only the value 0, which both use for no object.
        /// </summary>
        public const uint SLAP3_NO_OBJ = 0x00000000;
        public const uint SLAP3_LEFT_IMR = 0x00000001;
        public const uint SLAP3_LEFT_IML = 0x00000002;
        public const uint SLAP3_LEFT_IRL = 0x00000003;
        public const uint SLAP3_LEFT_MRL = 0x00000004;
        public const uint SLAP3_RIGHT_IMR = 0x00000005;
        public const uint SLAP3_RIGHT_IML = 0x00000006;
        public const uint SLAP3_RIGHT_IRL = 0x00000007;
        public const uint SLAP3_RIGHT_MRL = 0x00000008;

        public const uint SLAP2_NO_OBJ = 0x00000000;
        public const uint SLAP2_LEFT_IM = 0x00000009;
        public const uint SLAP2_LEFT_IR = 0x0000000A;
        public const uint SLAP2_LEFT_IL = 0x0000000B;
        public const uint SLAP2_LEFT_MR = 0x0000000C;
        public const uint SLAP2_LEFT_ML = 0x0000000D;
        public const uint SLAP2_LEFT_RL = 0x0000000E;
        public const uint SLAP2_RIGHT_IM = 0x0000000F;
        public const uint SLAP2_RIGHT_IR = 0x00000010;
        public const uint SLAP2_RIGHT_IL = 0x00000011;
        public const uint SLAP2_RIGHT_MR = 0x00000012;
        public const uint SLAP2_RIGHT_ML = 0x00000013;
        public const uint SLAP2_RIGHT_RL = 0x00000014;

        /// <summary>
        /// These flags start false, and Current3Slap and Current2Slap start at 0; nothing in this
        /// class sets them.
        /// </summary>
        public static bool CurrentObjectIsASlap3 = false;
        public static bool CurrentObjectIsASlap2 = false;
        public static bool AcquisitionEnded = false;
      

        public static uint Current3Slap = 0;
        public static uint Current2Slap = 0;
        public static uint LastDiagnosticValue = 0;
        public static uint ImageSize = 0;
        public static byte ImageContrast = 0;
        public static int FrameNumber = 0;
        public static int LastErrorCode = 0;
        public static int FairCount = 0;
        public static byte[] CurrentScanedObject;

        /// <summary>
        /// Each flag is tested on its own, so several set flags give their labels joined in test
        /// order, with nothing added between them. A mask of 0, or one holding only untested bits,
        /// returns an empty string. For example, a mask with both the scanner-failure and
        /// external-light flags returns ScannerFailureDiagMessString followed by
        /// ExternalLightDiagMessString.
        /// </summary>
        public static string GetDiagStringsFromDiagMask(uint DiagMask)
        {
            string DiagLabelText = "";

            if ((DiagMask & JALBELIX_DiagnosticMessages.JALBELIX_DM_SCANNER_SURFACE_NOT_NORMA)!= 0)
            {
                DiagLabelText += DiagnosticStrings.ScannerSurfaceNotNormalDiagMessString;
            }
            if ((DiagMask & JALBELIX_DiagnosticMessages.JALBELIX_DM_SCANNER_FAILURE)!= 0)
            {
                DiagLabelText += DiagnosticStrings.ScannerFailureDiagMessString;
            }
            if ((DiagMask & JALBELIX_DiagnosticMessages.JALBELIX_DM_COMPOSITION_SLOW)!= 0)
            {
                DiagLabelText += DiagnosticStrings.CompositionSlowDiagMessString;
            }
            if ((DiagMask & JALBELIX_DiagnosticMessages.JALBELIX_DM_FLAT_FINGER_SLIDING)!= 0)
            {
                DiagLabelText += DiagnosticStrings.FlatFingerSlidingDiagMessString;
            }
            if ((DiagMask & JALBELIX_DiagnosticMessages.JALBELIX_DM_EXT_LIGHT_TOO_STRONG)!= 0)
            {
                DiagLabelText += DiagnosticStrings.ExternalLightDiagMessString;
            }
            // The FLAT_FINGER and VSROLL flags for one side share a label, so when both are set
            // the label still appears only once.
            if (((DiagMask & JALBELIX_DiagnosticMessages.JALBELIX_DM_FLAT_FINGER_OUT_OF_REGION_LEFT)!= 0)
              || ((DiagMask & JALBELIX_DiagnosticMessages.JALBELIX_DM_VSROLL_OUTSIDE_BORDER_LEFT)!= 0))
            {
                DiagLabelText += DiagnosticStrings.FingerOutOfRegionLeftDiagMessString;
            }
            if (((DiagMask & JALBELIX_DiagnosticMessages.JALBELIX_DM_FLAT_FINGER_OUT_OF_REGION_RIGHT)!= 0)
              || ((DiagMask & JALBELIX_DiagnosticMessages.JALBELIX_DM_VSROLL_OUTSIDE_BORDER_RIGHT)!= 0))
            {
                DiagLabelText += DiagnosticStrings.FingerOutOfRegionRightDiagMessString;
            }

            if (((DiagMask & JALBELIX_DiagnosticMessages.JALBELIX_DM_FLAT_FINGER_OUT_OF_REGION_TOP) != 0)
              || ((DiagMask & JALBELIX_DiagnosticMessages.JALBELIX_DM_VSROLL_OUTSIDE_BORDER_TOP) != 0))
            {
                DiagLabelText += DiagnosticStrings.FingerOutOfRegionTopDiagMessString;
            }

            // Here the VSROLL flag is tested before the FLAT_FINGER flag, the reverse of the side
            // checks above, but either one leads to the same single label.
            if (((DiagMask & JALBELIX_DiagnosticMessages.JALBELIX_DM_VSROLL_DISPLACED_DOWN) != 0)
              || ((DiagMask & JALBELIX_DiagnosticMessages.JALBELIX_DM_FLAT_FINGER_DISPLACED_DOWN) != 0))
            {
                DiagLabelText += DiagnosticStrings.FingerDisplacedDownDiagMessString;
            }
            if ((DiagMask & JALBELIX_DiagnosticMessages.JALBELIX_DM_VSROLL_IMPROPER_ROLL) != 0)
            {
                DiagLabelText += DiagnosticStrings.ImproperRollDiagMessString;
            }
            if ((DiagMask & JALBELIX_DiagnosticMessages.JALBELIX_DM_VSROLL_TOO_FAST_ROLL) != 0)
            {
                DiagLabelText += DiagnosticStrings.TooFastRollDiagMessString;
            }
            if ((DiagMask & JALBELIX_DiagnosticMessages.JALBELIX_DM_VSROLL_TOO_NARROW_ROLL) != 0)
            {
                DiagLabelText += DiagnosticStrings.TooNarrowRollDiagMessString;
            }
            // An empty result means that none of the tested flags was set.
            return DiagLabelText;
        }
    }
}
