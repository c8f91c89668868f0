// Stand-in for the scanner SDK wrapper's constants that 001 and 004 import and 005 (the SDK's defines) lacks. Values
// follow 005 where it holds the same thing, and the callers' own literals elsewhere.
using System;
using JALBELIX.JALBELIX_Defines.JALBELIX_AcquisitionProcessDefines;

namespace JALBELIX
{
    public enum JALBELIX_ErrorCodes
    {
        JALBELIX_RC_OK = 0,
        JALBELIX_RC_INVALID_BIOMETRIC_OPTION = 4,
        JALBELIX_RC_INTERNAL_ERROR2 = 34,
        JALBELIX_RC_DEVICE_IN_USE = 35
    }

    public enum JALBELIX_DisplayImageOptions : uint
    {
        JALBELIX_DIOPTION_CHANGE_ON_NEW_OBJECT = JALBELIX_AcquisitionOptions.JALBELIX_AO_AUTOCAPTURE,
        JALBELIX_DIOPTION_ENABLE_DISPLAY_IMAGE = JALBELIX_AcquisitionOptions.JALBELIX_AO_FULL_RES_PREVIEW,
        JALBELIX_DIOPTION_SEND_LAST_FRAME_ONCE_AFTER_ACQ_END = 0
    }

    public static class JALBELIX_Constants
    {
        public const byte JALBELIX_USE_STARTUP_SETTINGS = 0;
    }

    public enum JALBELIX_SoundControl : byte { JALBELIX_SOUND_INDICATE_CAPTURE_OK = 12 }
    public enum JALBELIX_SoundPlaybackMethod : byte { JALBELIX_SOUND_SYNCHRONOUS_PLAYBACK = 2 }

    public enum JALBELIX_DeviceFingerIndicatorVUIState : uint
    {
        JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_OFF = 0,
        JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_BLINKING_FAST = 1,
        JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_STABLE_ON = 3
    }

    public enum JALBELIX_HWButtonMasks : uint { JALBELIX_HWBUTTON_HW_ACTION = 0x800 }

    public enum JALBELIX_PlaceOptions : uint
    {
        JALBELIX_POBJECT_LEFT_HAND_PALM_IN_RANGE = 22,
        JALBELIX_POBJECT_RIGHT_HAND_PALM_IN_RANGE = 23
    }

    /// <summary>The wrapper's own constant holder, with 005's error codes and its events under the wrapper's names.</summary>
    public class JALBELIX_WrapperDefines : JALBELIX_Defines.JALBELIX_ErrorCodesDefines.JALBELIX_ErrorCodes
    {
        public const int JALBELIX_CODE_OK = JALBELIX_ERROR_CODE_NO_ERROR;
        public const uint JALBELIX_EVENT_CODE_FRAME_ACQUIRED = JALBELIX_AcquisitionEvents.JALBELIX_AE_VALID_FRAME_ACQUIRED;
        public const uint JALBELIX_EVENT_CODE_FINALIZE_ACQUISITION = JALBELIX_AcquisitionEvents.JALBELIX_AE_ACQUISITION_END;
        public const uint JALBELIX_EVENT_CODE_ERROR = JALBELIX_AcquisitionEvents.JALBELIX_AE_ACQUISITION_ERROR;
        public const uint JALBELIX_EVENT_CODE_FINGERPRINT_PRESENT = 0x20;
        public const uint JALBELIX_EVENT_CODE_FINGERPRINT_ON_PLATEN = 0x40;
        public const uint JALBELIX_EVENT_CODE_FINGERPRINT_REMOVED = 0x80;
        public const uint JALBELIX_DIAG_CORRECT_FRAME = 0x8000;

        public static class JALBELIX_OBJECT_TYPE_FOR_FIELD_LED_STATES
        {
            public const uint JALBELIX_UI_OBJECT_TYPES_ALL = (uint)JALBELIX_DeviceFingerIndicatorVUIState.JALBELIX_DEVICE_FINGER_INDICATOR_VUI_STATE_STABLE_ON;
        }
    }
}

namespace JALBELIX.Constants.ErrorsCodes
{
    public enum ErrorCodeConstants
    {
        ERROR_CODE_SUCCESS = 0,
        ERROR_CODE_USB_DRIVER = 1,
        ERROR_CODE_DEVICE_NOT_FOUND = 2,
        ERROR_CODE_USB_THREAD = 3,
        ERROR_CODE_PARAMETER = 4,
        ERROR_CODE_SCANNER_NOT_CONFIGURED = 5,
        ERROR_CODE_DEVICE_NOT_RESPONDING = 6,
        ERROR_CODE_SCANNER_COMMUNICATION = 7,
        ERROR_CODE_UNAVAILABLE_OPTION = 8,
        ERROR_CODE_INTERNAL = 9,
        ERROR_CODE_SPECIFIC_DLL_NOT_LOADED = 30,
        ERROR_CODE_METHOD_NOT_SUPPORTED = 31,
        ERROR_CODE_OBJECT_TYPE_NOT_SUPPORTED = 32,
        ERROR_CODE_SCAN_AREA_NOT_SUPPORTED = 33,
        ERROR_CODE_ACQUISITION_THREAD = 34,
        ERROR_CODE_ACQUISITION_ALREADY_STARTED = 35,
        ERROR_CODE_FEATURE_NOT_SUPPORTED = 36,
        ERROR_CODE_CURRENT_DEV_NOT_SET = 37,
        ERROR_CODE_MEMORY_ALLOCATION = 38,
        ERROR_CODE_GENERIC = 39,
        ERROR_CODE_EXCEPTION = 255
    }
}

namespace JALBELIX.Constants.ScanningObjectTypes
{
    public enum AcquisitionCallbackResultConstants
    {
        ACQUISITION_CALLBACK_RESULT_TERMINATE = 0,
        ACQUISITION_CALLBACK_RESULT_CONTINUE = 1
    }

    public enum GB_BasicAcquisitionEventsConstants : uint
    {
        GB_EVENT_ACQUISITION_STARTED = JALBELIX_AcquisitionEvents.JALBELIX_AE_SCANNER_STARTED,
        GB_EVENT_IMPRESSION_DETECTED = JALBELIX_AcquisitionEvents.JALBELIX_AE_VALID_FRAME_ACQUIRED,
        GB_EVENT_ACQUISITION_COMPLETED = JALBELIX_AcquisitionEvents.JALBELIX_AE_ACQUISITION_END,
        GB_EVENT_IMPRESSION_POSITIONING = JALBELIX_WrapperDefines.JALBELIX_EVENT_CODE_FINGERPRINT_PRESENT,
        GB_EVENT_IMPRESSION_POSITIONED = JALBELIX_WrapperDefines.JALBELIX_EVENT_CODE_FINGERPRINT_ON_PLATEN
    }
}

namespace JALBELIX.Constants.ObjectsCaptureExceptions
{
    public enum GB_DiagnosticConstants : uint { GB_DIAGNOSTIC_INVALID_IMAGE = 0x10000 }
}

namespace GBMSOC_NET.Constants.GB_TargetFingerIndicators
{
    public enum GB_TargetFingerIndicatorConstants : uint
    {
        GB_TARGET_FINGER_INDICATOR_RED = JALBELIX.JALBELIX_Defines.JALBELIX_VisualInterfaceLEDsDefines.JALBELIX_LEDColors.JALBELIX_COLOR_RED
    }
}

namespace JALBELIX.JALBELIX_Defines.JALBELIX_ConstantsAndEnumsDefines
{
    public static class GBMSAPIReturnCodes
    {
        public const int GBMSAPI_RET_NO_ERROR = 0;
    }

    public static class GBMSAPIBooleanValues
    {
        public const byte GBMSAPI_FALSE = 0;
    }
}

namespace JALBELIX.JALBELIX_Defines.JALBELIX_IndicatorsDefines
{
    /// <summary>Objects to capture: 1-10 and 21-23 are 005's scannable objects, the AFIS codes CaptureGlobals' SLAP3_/SLAP2_.</summary>
    public static class Aadhaar_SlapNames
    {
        public const uint RIGHT_THUMB = 1, RIGHT_INDEX = 2, RIGHT_MIDDLE = 3, RIGHT_RING = 4, RIGHT_LITTLE = 5;
        public const uint LEFT_THUMB = 6, LEFT_INDEX = 7, LEFT_MIDDLE = 8, LEFT_RING = 9, LEFT_LITTLE = 10;
        public const uint TWO_THUMBS = 21, LEFT_HAND_FOUR_FINGERS = 22, RIGHT_HAND_FOUR_FINGERS = 23;
        public const uint AFIS_LEFT_LIL = 1, AFIS_LEFT_LIR = 2, AFIS_LEFT_LIM = 3, AFIS_LEFT_LII = 4;
        public const uint AFIS_RIGHT_IRL = 5, AFIS_RIGHT_IRR = 6, AFIS_RIGHT_IRM = 7, AFIS_RIGHT_IRC = 8;
        public const uint AFIS_LEFT_LIR_LIL = 9, AFIS_LEFT_LIM_LIL = 10, AFIS_LEFT_LIM_LIR = 11, AFIS_LEFT_LII_LIL = 12, AFIS_LEFT_LII_LIR = 13, AFIS_LEFT_LII_LIM = 14;
        public const uint AFIS_RIGHT_IRR_IRL = 15, AFIS_RIGHT_IRM_IRL = 16, AFIS_RIGHT_IRM_IRR = 17, AFIS_RIGHT_IRC_IRL = 18, AFIS_RIGHT_IRC_IRR = 19, AFIS_RIGHT_IRC_IRM = 20;
    }
}

namespace JALBELIX.JALBELIX_FactoryMethods
{
    /// <summary>The acquisition callback that StartAcquisition calls for each event.</summary>
    public delegate int JALBELIX_AcquisitionCallback(uint OccurredEventCode, int GetFrameErrorCode, uint EventInfo, byte[] FramePtr, int FrameSizeX,
        int FrameSizeY, double CurrentFrameRate, double NominalFrameRate, uint GB_Diagnostic, IntPtr UserDefinedParameters);
}
