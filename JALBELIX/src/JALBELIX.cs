/*
 * Declares the numeric constants a biometric scanner library uses: error codes, device
 * identifiers, scannable object codes, capture type bits, feature and option flags, frame rate
 * ranges, event and diagnostic bits, LED masks and LCD message numbers. Most groups are either
 * single-bit flags, meant to be ORed into a mask and tested with AND, or plain enumerated values,
 * where only one applies at a time. The two must not be mixed. The only code is
 * JALBELIX_GetTypeFromObject, which turns an enumerated object code into its type bit. That lets a
 * requested object be compared with a mask built from the type constants.
 */
using System.Runtime.CompilerServices;
using System.Security;

namespace JALBELIX.JALBELIX_Defines.JALBELIX_ErrorCodesDefines
{
  /// <summary>
  /// The codes fall into three separate groups: 0 to 10, 30 to 39, and 255. The values 11 to 29 and
  /// 40 to 254 are unassigned. Only 0 means success, so a caller should test for equality with
  /// JALBELIX_ERROR_CODE_NO_ERROR rather than treating any particular range as failure.
  /// </summary>
  public class     JALBELIX_ErrorCodes
  {
    #region JALBELIX_ERROR_CODES
    public const int JALBELIX_ERROR_CODE_NO_ERROR                      = 0;
    public const int JALBELIX_ERROR_CODE_USB_DRIVER                    = 1;
    public const int JALBELIX_ERROR_CODE_DEVICE_NOT_FOUND              = 2;
    public const int JALBELIX_ERROR_CODE_USB_THREAD                    = 3;
    public const int JALBELIX_ERROR_CODE_PARAMETER                     = 4;
    public const int JALBELIX_ERROR_CODE_SCANNER_NOT_CONFIGURED        = 5;
    public const int JALBELIX_ERROR_CODE_DEVICE_NOT_RESPONDING         = 6;
    public const int JALBELIX_ERROR_CODE_SCANNER_COMMUNICATION         = 7;
    public const int JALBELIX_ERROR_CODE_UNAVAILABLE_OPTION            = 8;
    public const int JALBELIX_ERROR_CODE_INTERNAL                      = 9;
    public const int JALBELIX_ERROR_CODE_USB_FULLSPEED_NOT_SUPPORTED   = 10;
    
    /// <summary>
    /// Numbering jumps from 10 to 30 here, so a range check such as "code &lt;= 10" only covers the
    /// first group.
    /// </summary>
    public const int JALBELIX_ERROR_CODE_SPECIFIC_DLL_NOT_LOADED       = 30;
    public const int JALBELIX_ERROR_CODE_METHOD_NOT_SUPPORTED          = 31;
    public const int JALBELIX_ERROR_CODE_OBJECT_TYPE_NOT_SUPPORTED     = 32;
    public const int JALBELIX_ERROR_CODE_SCAN_AREA_NOT_SUPPORTED       = 33;
    public const int JALBELIX_ERROR_CODE_ACQUISITION_THREAD            = 34;
    public const int JALBELIX_ERROR_CODE_ACQUISITION_ALREADY_STARTED   = 35;
    public const int JALBELIX_ERROR_CODE_FEATURE_NOT_SUPPORTED         = 36;
    public const int JALBELIX_ERROR_CODE_CURRENT_DEV_NOT_SET           = 37;  
    public const int JALBELIX_ERROR_CODE_MEMORY_ALLOCATION             = 38; 

    public const int JALBELIX_ERROR_CODE_GENERIC                       = 39; 

    /// <summary>
    /// 255 is well outside both groups and is the largest value a byte can hold. It is the only
    /// code with a paired string field, declared next.
    /// </summary>
    public const int JALBELIX_ERROR_CODE_EXCEPTION               = 255;
    #endregion

    /// <summary>
    /// This is a static field that is not readonly, so there is one copy shared by the whole
    /// process and every thread. Nothing here assigns it, so it stays null until some code writes
    /// it.
    /// </summary>
    public static string JALBELIX_ERROR_CODE_EXCEPTION_STRING;
  }
}

namespace JALBELIX.JALBELIX_Defines.JALBELIX_DeviceCharacteristicsDefines
{
  /// <summary>
  /// The identifiers run from 1 to 12 with no gaps, and 0 is not assigned to any device name.
  /// </summary>
  public class     JALBELIX_DeviceName
  {
    #region JALBELIX_DEVICE_NAME_DEFINES
    public const byte JALBELIX_DN_DS84   = 1;
    public const byte JALBELIX_DN_MS500  = 2;
    public const byte JALBELIX_DN_MS1000 = 3;
    public const byte JALBELIX_DN_VS3    = 4;
    public const byte JALBELIX_DN_PS2    = 5;
    public const byte JALBELIX_DN_DS40   = 6;
    public const byte JALBELIX_DN_DS26   = 7;
    public const byte JALBELIX_DN_MC500  = 8;
    public const byte JALBELIX_DN_MSC500 = 9;
    public const byte JALBELIX_DN_DS40I  = 10;
    public const byte JALBELIX_DN_DS84C  = 11;
    public const byte JALBELIX_DN_MC517  = 12;
    #endregion
  }

  /// <summary>
  /// These are fixed upper bounds, not counts taken from hardware.
  /// </summary>
  public class     JALBELIX_DeviceInfoConstants
  {
    public const int JALBELIX_MAX_PLUGGED_DEVICE_NUM              = 127;

    public const int JALBELIX_MAX_SN_LENGHT                       = 20;

    public const int JALBELIX_MAX_CHARS_IN_DEVICE_NAME_AND_INFO   = 512;
  }

  /// <summary>
  /// Despite the name, this is a class, not a struct. Assigning one variable to another shares a
  /// single object, and a new instance starts with DeviceID 0 and DeviceSerialNumber null.
  /// </summary>
  public class    JALBELIX_DeviceInfoStruct
  {
    /// <summary>
    /// Holds one of the JALBELIX_DeviceName values, which are byte constants from 1 to 12.
    /// </summary>
    public byte DeviceID;

    public string DeviceSerialNumber;
  }

  /// <summary>
  /// Every type is a distinct single bit, so several can be ORed into one mask. For example,
  /// FLAT_SLAP_4 | FLAT_THUMBS_2 gives 0x14. A test is (mask &amp; type) != 0. The bits are not
  /// declared in bit order: FLAT_INDEXES_2 is 0x100 but appears before the palm bits 0x20 to 0x80,
  /// and PHOTO takes the top bit.
  /// </summary>
  public class     JALBELIX_ScannableBiometricTypes
  {
    /// <summary>
    /// Zero has no bits set, so AND against it is always 0. Detect "no type" by comparing for
    /// equality, not with a mask test.
    /// </summary>
    public const uint JALBELIX_SBT_NO_OBJECT_TYPE            = 0x00000000;
    public const uint JALBELIX_SBT_ROLL_SINGLE_FINGER        = 0x00000001;
    public const uint JALBELIX_SBT_FLAT_SINGLE_FINGER        = 0x00000002;
    public const uint JALBELIX_SBT_FLAT_SLAP_4               = 0x00000004;
    public const uint JALBELIX_SBT_FLAT_SLAP_2               = 0x00000008;
    public const uint JALBELIX_SBT_FLAT_THUMBS_2             = 0x00000010;
    /// <summary>
    /// 0x100 sits above the palm bits, even though it is listed before them.
    /// </summary>
    public const uint JALBELIX_SBT_FLAT_INDEXES_2            = 0x00000100;
    public const uint JALBELIX_SBT_FLAT_LOWER_HALF_PALM      = 0x00000020;
    public const uint JALBELIX_SBT_FLAT_UPPER_HALF_PALM      = 0x00000040;
    public const uint JALBELIX_SBT_FLAT_WRITER_PALM          = 0x00000080;
    public const uint JALBELIX_SBT_PHOTO                     = 0x80000000;          
  }

  /// <summary>
  /// Unlike the type bits, these are sequential codes. ORing two of them gives a different code,
  /// not a combination. For example, 1 | 2 is 3, which is FLAT_RIGHT_MIDDLE. The layout is 1 to 10
  /// flat fingers, 11 to 20 rolled fingers, 21 to 25 slaps, 26 to 31 palms, 32 photo, and 33 for
  /// the index-finger slap.
  /// </summary>
  public class     JALBELIX_ScannableObjects
  {
    /// <summary>
    /// Zero matches no case in JALBELIX_GetTypeFromObject, so it maps to
    /// JALBELIX_SBT_NO_OBJECT_TYPE.
    /// </summary>
    public const uint JALBELIX_SBT_NO_OBJECT                = 0;

    /// <summary>
    /// Right-hand fingers take 1 to 5 and left-hand fingers 6 to 10, each in thumb-to-little order.
    /// </summary>
    public const uint JALBELIX_SO_FLAT_RIGHT_THUMB          = 1;
    public const uint JALBELIX_SO_FLAT_RIGHT_INDEX          = 2;
    public const uint JALBELIX_SO_FLAT_RIGHT_MIDDLE         = 3;
    public const uint JALBELIX_SO_FLAT_RIGHT_RING           = 4;
    public const uint JALBELIX_SO_FLAT_RIGHT_LITTLE         = 5;

    public const uint JALBELIX_SO_FLAT_LEFT_THUMB           = 6;
    public const uint JALBELIX_SO_FLAT_LEFT_INDEX           = 7;
    public const uint JALBELIX_SO_FLAT_LEFT_MIDDLE          = 8;
    public const uint JALBELIX_SO_FLAT_LEFT_RING            = 9;
    public const uint JALBELIX_SO_FLAT_LEFT_LITTLE          = 10;

    /// <summary>
    /// Each rolled finger is its flat counterpart plus 10, in the same finger order. For example,
    /// FLAT_LEFT_INDEX is 7 and ROLL_LEFT_INDEX is 17.
    /// </summary>
    public const uint JALBELIX_SO_ROLL_RIGHT_THUMB          = 11;
    public const uint JALBELIX_SO_ROLL_RIGHT_INDEX          = 12;
    public const uint JALBELIX_SO_ROLL_RIGHT_MIDDLE         = 13;
    public const uint JALBELIX_SO_ROLL_RIGHT_RING           = 14;
    public const uint JALBELIX_SO_ROLL_RIGHT_LITTLE         = 15;

    public const uint JALBELIX_SO_ROLL_LEFT_THUMB           = 16;
    public const uint JALBELIX_SO_ROLL_LEFT_INDEX           = 17;
    public const uint JALBELIX_SO_ROLL_LEFT_MIDDLE          = 18;
    public const uint JALBELIX_SO_ROLL_LEFT_RING            = 19;
    public const uint JALBELIX_SO_ROLL_LEFT_LITTLE          = 20;

    /// <summary>
    /// The 4-finger and 2-finger slaps come in left/right pairs, 22/23 and 24/25, with left first.
    /// The thumbs slap at 21 stands alone.
    /// </summary>
    public const uint JALBELIX_SO_SLAP_2_THUMBS             = 21;
    public const uint JALBELIX_SO_SLAP_4_LEFT               = 22;
    public const uint JALBELIX_SO_SLAP_4_RIGHT              = 23;
    public const uint JALBELIX_SO_SLAP_2_LEFT               = 24;
    public const uint JALBELIX_SO_SLAP_2_RIGHT              = 25;
    public const uint JALBELIX_SO_SLAP_2_INDEXES            = 33;

    /// <summary>
    /// The palm codes pair up as 26/27, 28/29 and 30/31, with the left hand always the even value.
    /// </summary>
    public const uint JALBELIX_SO_UPPER_HALF_PALM_LEFT      = 26;
    public const uint JALBELIX_SO_UPPER_HALF_PALM_RIGHT     = 27;
    public const uint JALBELIX_SO_LOWER_HALF_PALM_LEFT      = 28;
    public const uint JALBELIX_SO_LOWER_HALF_PALM_RIGHT     = 29;
    public const uint JALBELIX_SO_WRITER_PALM_LEFT          = 30;
    public const uint JALBELIX_SO_WRITER_PALM_RIGHT         = 31;

    public const uint JALBELIX_SO_PHOTO                     = 32;
  }

  /// <summary>
  /// This holds only a static method, so it is called through the class name and keeps no state
  /// between calls.
  /// </summary>
  public class   JALBELIX_ScanObjectsUtilities
  {
    /// <summary>
    /// Maps one scannable object to the single biometric type bit it is captured as. Left and right
    /// hands of the same kind share a type, for example JALBELIX_SO_SLAP_4_LEFT (22) and
    /// JALBELIX_SO_SLAP_4_RIGHT (23) both give JALBELIX_SBT_FLAT_SLAP_4 (0x04). Adding a new object
    /// constant needs a case here, otherwise it maps to no type.
    /// </summary>
    public static uint JALBELIX_GetTypeFromObject(uint ObjToScan)
    {
      // Every switch branch, including the default, assigns this variable. That satisfies C#
      // definite assignment before the return.
      uint InternalBiometricType;

      // Unknown or unlisted codes, including 0, fall to the default branch and yield 0, so callers
      // can test the result against JALBELIX_SBT_NO_OBJECT_TYPE to reject an object without a
      // separate check.
      switch(ObjToScan)
      {
        // All ten rolled fingers, codes 11 to 20, collapse to one bit, so the hand and finger
        // cannot be recovered from the result. For example, 14 (ROLL_RIGHT_RING) and 17
        // (ROLL_LEFT_INDEX) both give 0x01.
        case JALBELIX_ScannableObjects.JALBELIX_SO_ROLL_RIGHT_THUMB:
        case JALBELIX_ScannableObjects.JALBELIX_SO_ROLL_RIGHT_INDEX:
        case JALBELIX_ScannableObjects.JALBELIX_SO_ROLL_RIGHT_MIDDLE:
        case JALBELIX_ScannableObjects.JALBELIX_SO_ROLL_RIGHT_RING:
        case JALBELIX_ScannableObjects.JALBELIX_SO_ROLL_RIGHT_LITTLE:
        case JALBELIX_ScannableObjects.JALBELIX_SO_ROLL_LEFT_THUMB:
        case JALBELIX_ScannableObjects.JALBELIX_SO_ROLL_LEFT_INDEX:
        case JALBELIX_ScannableObjects.JALBELIX_SO_ROLL_LEFT_MIDDLE:
        case JALBELIX_ScannableObjects.JALBELIX_SO_ROLL_LEFT_RING:
        case JALBELIX_ScannableObjects.JALBELIX_SO_ROLL_LEFT_LITTLE:
          InternalBiometricType=JALBELIX_ScannableBiometricTypes.JALBELIX_SBT_ROLL_SINGLE_FINGER;
          break;
        // The flat fingers, codes 1 to 10, likewise all give 0x02, FLAT_SINGLE_FINGER.
        case JALBELIX_ScannableObjects.JALBELIX_SO_FLAT_RIGHT_THUMB:
        case JALBELIX_ScannableObjects.JALBELIX_SO_FLAT_RIGHT_INDEX:
        case JALBELIX_ScannableObjects.JALBELIX_SO_FLAT_RIGHT_MIDDLE:
        case JALBELIX_ScannableObjects.JALBELIX_SO_FLAT_RIGHT_RING:
        case JALBELIX_ScannableObjects.JALBELIX_SO_FLAT_RIGHT_LITTLE:
        case JALBELIX_ScannableObjects.JALBELIX_SO_FLAT_LEFT_THUMB:
        case JALBELIX_ScannableObjects.JALBELIX_SO_FLAT_LEFT_INDEX:
        case JALBELIX_ScannableObjects.JALBELIX_SO_FLAT_LEFT_MIDDLE:
        case JALBELIX_ScannableObjects.JALBELIX_SO_FLAT_LEFT_RING:
        case JALBELIX_ScannableObjects.JALBELIX_SO_FLAT_LEFT_LITTLE:
          InternalBiometricType=JALBELIX_ScannableBiometricTypes.JALBELIX_SBT_FLAT_SINGLE_FINGER;
          break;
        // Only the thumbs slap (21) maps to FLAT_THUMBS_2. The left and right 2-finger slaps (24,
        // 25) go to FLAT_SLAP_2 further down instead.
        case JALBELIX_ScannableObjects.JALBELIX_SO_SLAP_2_THUMBS:
          InternalBiometricType=JALBELIX_ScannableBiometricTypes.JALBELIX_SBT_FLAT_THUMBS_2;
          break;
        // JALBELIX_SO_SLAP_2_INDEXES is 33, out of sequence after the palm and photo objects, so a
        // range test such as "21 to 25 are slaps" misses it; match it by name as this case does.
        case JALBELIX_ScannableObjects.JALBELIX_SO_SLAP_2_INDEXES:
          InternalBiometricType=JALBELIX_ScannableBiometricTypes.JALBELIX_SBT_FLAT_INDEXES_2;
          break;
        case JALBELIX_ScannableObjects.JALBELIX_SO_SLAP_4_LEFT:
        case JALBELIX_ScannableObjects.JALBELIX_SO_SLAP_4_RIGHT:
          InternalBiometricType=JALBELIX_ScannableBiometricTypes.JALBELIX_SBT_FLAT_SLAP_4;
          break;
        case JALBELIX_ScannableObjects.JALBELIX_SO_SLAP_2_LEFT:
        case JALBELIX_ScannableObjects.JALBELIX_SO_SLAP_2_RIGHT:
          InternalBiometricType=JALBELIX_ScannableBiometricTypes.JALBELIX_SBT_FLAT_SLAP_2;
          break;
        // Pairing is by name. Upper half palms (26, 27) give 0x40, even though the type class
        // lists LOWER_HALF_PALM (0x20) before UPPER_HALF_PALM.
        case JALBELIX_ScannableObjects.JALBELIX_SO_UPPER_HALF_PALM_LEFT:
        case JALBELIX_ScannableObjects.JALBELIX_SO_UPPER_HALF_PALM_RIGHT:
          InternalBiometricType=JALBELIX_ScannableBiometricTypes.JALBELIX_SBT_FLAT_UPPER_HALF_PALM;
          break;
        case JALBELIX_ScannableObjects.JALBELIX_SO_LOWER_HALF_PALM_LEFT:
        case JALBELIX_ScannableObjects.JALBELIX_SO_LOWER_HALF_PALM_RIGHT:
          InternalBiometricType=JALBELIX_ScannableBiometricTypes.JALBELIX_SBT_FLAT_LOWER_HALF_PALM;
          break;
        case JALBELIX_ScannableObjects.JALBELIX_SO_WRITER_PALM_LEFT:
        case JALBELIX_ScannableObjects.JALBELIX_SO_WRITER_PALM_RIGHT:
          InternalBiometricType=JALBELIX_ScannableBiometricTypes.JALBELIX_SBT_FLAT_WRITER_PALM;
          break;
        // JALBELIX_SO_PHOTO (32) maps to the high bit 0x80000000, not to a low bit next to the
        // other types.
        case JALBELIX_ScannableObjects.JALBELIX_SO_PHOTO:
          InternalBiometricType=JALBELIX_ScannableBiometricTypes.JALBELIX_SBT_PHOTO;
          break;
        default:
          InternalBiometricType=JALBELIX_ScannableBiometricTypes.JALBELIX_SBT_NO_OBJECT_TYPE;
          break;
      }

      // The result always has at most one bit set, never a combination of types.
      return InternalBiometricType;
    }
  }

  /// <summary>
  /// These are single-bit feature flags from 0x01 to 0x100, none overlapping, so a device's feature
  /// set can be one mask tested bit by bit with AND.
  /// </summary>
  public class     JALBELIX_DeviceFeatures
  {
    public const uint JALBELIX_DF_MULTIPLE_USB_CONNECTIONS_ALLOWED       = 0x00000001;
    public const uint JALBELIX_DF_AUTO_CAPTURE_BLOCKING                  = 0x00000002;
    public const uint JALBELIX_DF_1000DPI_RESOLUTION                     = 0x00000004;
    public const uint JALBELIX_DF_IMAGE_ROTATION                         = 0x00000008;
    public const uint JALBELIX_DF_PERMANENT_USER_DATA_STORAGE            = 0x00000010;
    public const uint JALBELIX_DF_FRAME_RATE_SETTING                     = 0x00000020;
    public const uint JALBELIX_DF_FW_INFO_RETRIEVE                       = 0x00000040;
    public const uint JALBELIX_DF_ROLL_AREA_IQS                          = 0x00000080;              
    public const uint JALBELIX_DF_ROLL_AREA_GA                           = 0x00000100;
  }

  /// <summary>
  /// These are enumerated values, not bits, and not proportional to the angle. Value 2 is 90
  /// counter-clockwise and 3 is 180, so value times 90 gives the wrong angle for 2.
  /// </summary>
  public class   JALBELIX_ImageRotationValues
  {	
    public const int JALBELIX_IMG_ROTATE_NO           = 0;
    public const int JALBELIX_IMG_ROTATE_90_CW        = 1;
    public const int JALBELIX_IMG_ROTATE_90_CCW       = 2; 
    public const int JALBELIX_IMG_ROTATE_180          = 3; 
  }

  /// <summary>
  /// These are single-bit flags, combinable into one mask. For example, SIZE | CONTRAST is 0x03.
  /// </summary>
  public class     JALBELIX_AvailableImageInfo
  {
    public const uint JALBELIX_AII_FINGERPRINT_SIZE            = 0x00000001;
    public const uint JALBELIX_AII_FINGERPRINT_CONTRAST        = 0x00000002;
    public const uint JALBELIX_AII_LOWER_HALF_PALM_COMPLETENESS= 0x00000004;
  }

  /// <summary>
  /// These are distinct bits, so several options can be ORed together. For example, ROLL_AREA |
  /// FULL_RESOLUTION_MODE is 0x03.
  /// </summary>
  public class     JALBELIX_FrameRateOptions
  {
    public const uint JALBELIX_FRO_ROLL_AREA                   = 0x00000001;
    public const uint JALBELIX_FRO_FULL_RESOLUTION_MODE        = 0x00000002;
    public const uint JALBELIX_FRO_FLAT_OBJECT_ON_ROLL_AREA    = 0x00000004;
  }

  /// <summary>
  /// The constants come in MAX/MIN/DEF triples for one device and mode, and in every triple DEF
  /// lies within MIN to MAX inclusive. Only five device names (DS84, DS26, DS40I, DS84C, MC517)
  /// have entries here.
  /// </summary>
  public class     JALBELIX_FrameRateRangeLimits
  {
    /// <summary>
    /// For DS84, each default equals its maximum: 5.0, 15.0 and 15.0.
    /// </summary>
    public const double JALBELIX_DS84_FLAT_FLAT_FULLRES_MAX_FRAME_RATE    = 5.0;
    public const double JALBELIX_DS84_FLAT_FLAT_FULLRES_MIN_FRAME_RATE    = 2.5;
    public const double JALBELIX_DS84_FLAT_FLAT_FULLRES_DEF_FRAME_RATE    = 5.0;

    public const double JALBELIX_DS84_ROLL_ROLL_FULLRES_MAX_FRAME_RATE   = 15.0; 
    public const double JALBELIX_DS84_ROLL_ROLL_FULLRES_MIN_FRAME_RATE   = 11.0; 
    public const double JALBELIX_DS84_ROLL_ROLL_FULLRES_DEF_FRAME_RATE   = 15.0; 

    public const double JALBELIX_DS84_ROLL_FLAT_FULLRES_MAX_FRAME_RATE   = 15.0; 
    public const double JALBELIX_DS84_ROLL_FLAT_FULLRES_MIN_FRAME_RATE   = 5.0; 
    public const double JALBELIX_DS84_ROLL_FLAT_FULLRES_DEF_FRAME_RATE   = 15.0; 

    public const double JALBELIX_DS26_FLAT_FLAT_FULLRES_MAX_FRAME_RATE    = 10.0;
    public const double JALBELIX_DS26_FLAT_FLAT_FULLRES_MIN_FRAME_RATE    = 2.5;
    public const double JALBELIX_DS26_FLAT_FLAT_FULLRES_DEF_FRAME_RATE    = 5.0;

    /// <summary>
    /// DS40I shares one 16.0 maximum and 2.5 minimum between its roll and flat sets, but the
    /// defaults differ: 12.0 for roll and 5.0 for flat.
    /// </summary>
    public const double JALBELIX_DS40I_ROLL_ROLL_FULLRES_MAX_FRAME_RATE  = 16.0;
    public const double JALBELIX_DS40I_ROLL_ROLL_FULLRES_MIN_FRAME_RATE  = 2.5;
    public const double JALBELIX_DS40I_ROLL_ROLL_FULLRES_DEF_FRAME_RATE  = 12.0;

    public const double JALBELIX_DS40I_FLAT_FLAT_FULLRES_MAX_FRAME_RATE   = 16.0;
    public const double JALBELIX_DS40I_FLAT_FLAT_FULLRES_MIN_FRAME_RATE   = 2.5;
    public const double JALBELIX_DS40I_FLAT_FLAT_FULLRES_DEF_FRAME_RATE   = 5.0;

    /// <summary>
    /// Each DS84C default is half its maximum: 8.6 / 2 = 4.3, 27.0 / 2 = 13.5 and 25.0 / 2 = 12.5.
    /// </summary>
    public const double JALBELIX_DS84C_FLAT_FLAT_FULLRES_MAX_FRAME_RATE   = 8.6;
    public const double JALBELIX_DS84C_FLAT_FLAT_FULLRES_MIN_FRAME_RATE   = 1.4;
    public const double JALBELIX_DS84C_FLAT_FLAT_FULLRES_DEF_FRAME_RATE   = 4.3;

    /// <summary>
    /// Only DS84C and MC517 have separate PREVIEW triples, and in both each preview maximum is
    /// higher than the matching full-resolution maximum.
    /// </summary>
    public const double JALBELIX_DS84C_FLAT_FLAT_PREVIEW_MAX_FRAME_RATE   = 27.0;
    public const double JALBELIX_DS84C_FLAT_FLAT_PREVIEW_MIN_FRAME_RATE   = 3.1;
    public const double JALBELIX_DS84C_FLAT_FLAT_PREVIEW_DEF_FRAME_RATE   = 13.5;

    public const double JALBELIX_DS84C_ROLL_ROLL_FULLRES_MAX_FRAME_RATE   = 25.0; 
    public const double JALBELIX_DS84C_ROLL_ROLL_FULLRES_MIN_FRAME_RATE   = 2.9;
    public const double JALBELIX_DS84C_ROLL_ROLL_FULLRES_DEF_FRAME_RATE   = 12.5;

    public const double JALBELIX_DS84C_ROLL_FLAT_FULLRES_MAX_FRAME_RATE   = 25.0;
    public const double JALBELIX_DS84C_ROLL_FLAT_FULLRES_MIN_FRAME_RATE   = 2.9;
    public const double JALBELIX_DS84C_ROLL_FLAT_FULLRES_DEF_FRAME_RATE   = 12.5;

    /// <summary>
    /// For MC517, each default equals its minimum. For example, 2.1 here and 3.9 for preview.
    /// </summary>
    public const double JALBELIX_MC517_FLAT_FLAT_FULLRES_MAX_FRAME_RATE   = 4.2;
    public const double JALBELIX_MC517_FLAT_FLAT_FULLRES_MIN_FRAME_RATE   = 2.1;
    public const double JALBELIX_MC517_FLAT_FLAT_FULLRES_DEF_FRAME_RATE   = 2.1;

    public const double JALBELIX_MC517_FLAT_FLAT_PREVIEW_MAX_FRAME_RATE   = 7.8;
    public const double JALBELIX_MC517_FLAT_FLAT_PREVIEW_MIN_FRAME_RATE   = 3.9;
    public const double JALBELIX_MC517_FLAT_FLAT_PREVIEW_DEF_FRAME_RATE   = 3.9;

    /// <summary>
    /// MC517 roll rates come in two sets, GA and IQS, matching the JALBELIX_DF_ROLL_AREA_GA and
    /// JALBELIX_DF_ROLL_AREA_IQS feature bits; the GA range 17.5 to 35.0 is higher than the IQS
    /// range 12.7 to 25.4.
    /// </summary>
    public const double JALBELIX_MC517_ROLL_ROLL_FULLRES_MAX_FRAME_RATE_GA   = 35.0; 
    public const double JALBELIX_MC517_ROLL_ROLL_FULLRES_MIN_FRAME_RATE_GA   = 17.5;
    public const double JALBELIX_MC517_ROLL_ROLL_FULLRES_DEF_FRAME_RATE_GA   = 17.5;

    public const double JALBELIX_MC517_ROLL_ROLL_FULLRES_MAX_FRAME_RATE_IQS  = 25.4; 
    public const double JALBELIX_MC517_ROLL_ROLL_FULLRES_MIN_FRAME_RATE_IQS  = 12.7;
    public const double JALBELIX_MC517_ROLL_ROLL_FULLRES_DEF_FRAME_RATE_IQS  = 12.7;

    public const double JALBELIX_MC517_ROLL_FLAT_FULLRES_MAX_FRAME_RATE_GA   = 35.0; 
    public const double JALBELIX_MC517_ROLL_FLAT_FULLRES_MIN_FRAME_RATE_GA   = 17.5;
    public const double JALBELIX_MC517_ROLL_FLAT_FULLRES_DEF_FRAME_RATE_GA   = 17.5;

    public const double JALBELIX_MC517_ROLL_FLAT_FULLRES_MAX_FRAME_RATE_IQS   = 25.4;
    public const double JALBELIX_MC517_ROLL_FLAT_FULLRES_MIN_FRAME_RATE_IQS   = 12.7;
    public const double JALBELIX_MC517_ROLL_FLAT_FULLRES_DEF_FRAME_RATE_IQS   = 12.7;


  }

  /// <summary>
  /// These are single-bit flags for optional external equipment, so several can be reported in one
  /// mask.
  /// </summary>
  public class     JALBELIX_OptionalExternalEquipment
  {
    public const uint JALBELIX_OED_PEDAL                        = 0x00000001;
    public const uint JALBELIX_OED_SOUND                        = 0x00000002;
    public const uint JALBELIX_OED_VUI_LED                      = 0x00000004;
    public const uint JALBELIX_OED_VUI_LCD                      = 0x00000008;    
  }
}

namespace JALBELIX.JALBELIX_Defines.JALBELIX_AcquisitionProcessDefines
{
  /// <summary>
  /// These are independent bits combined with OR. For example, AUTOCAPTURE | FULL_RES_PREVIEW is
  /// 0x11, and each option is checked by AND with its own bit.
  /// </summary>
  public class     JALBELIX_AcquisitionOptions
  {
    public const uint JALBELIX_AO_AUTOCAPTURE                = 0x00000001;
    public const uint JALBELIX_AO_NO_ROLL_PREVIEW            = 0x00000002;
    public const uint JALBELIX_AO_MANUAL_ROLL_PREVIEW_STOP   = 0x00000004;
    public const uint JALBELIX_AO_ROLL_PREVIEW_TYPE          = 0x00000008;
    public const uint JALBELIX_AO_FULL_RES_PREVIEW           = 0x00000010;
    public const uint JALBELIX_AO_FLAT_SINGLE_FINGER_ON_ROLL_AREA = 0x00000020;
    public const uint JALBELIX_AO_HIGH_SPEED_PREVIEW         = 0x00000040;     
  }

  /// <summary>
  /// These are three distinct bits, 0x01 to 0x04, so any subset is a value from 0 to 7.
  /// </summary>
  public class     JALBELIX_DisplayOptions
  {
    public const uint JALBELIX_DO_CUSTOMIZED_CONTRAST        = 0x00000001;
    public const uint JALBELIX_DO_CUSTOMIZED_COMPLETENESS    = 0x00000002;
    public const uint JALBELIX_DO_FINAL_SCREEN               = 0x00000004;
  }

  /// <summary>
  /// These events are distinct bits from 0x01 to 0x10, so an AND against each constant isolates it
  /// even if a value carries more than one.
  /// </summary>
  public class     JALBELIX_AcquisitionEvents
  {
    public const uint JALBELIX_AE_SCANNER_STARTED            = 0x00000001;
    public const uint JALBELIX_AE_VALID_FRAME_ACQUIRED       = 0x00000002;
    public const uint JALBELIX_AE_PREVIEW_PHASE_END          = 0x00000004;
    public const uint JALBELIX_AE_ACQUISITION_END            = 0x00000008;
    public const uint JALBELIX_AE_ACQUISITION_ERROR          = 0x00000010;
  }

  /// <summary>
  /// These are distinct single bits, tested one at a time with AND.
  /// </summary>
  public class     JALBELIX_EventInfo
  {
    public const uint JALBELIX_EI_ACQUISITION_PHASE          = 0x00000001;
    public const uint JALBELIX_EI_STOP_TYPE                  = 0x00000002;
    public const uint JALBELIX_EI_PREVIEW_RES                = 0x00000004;
    public const uint JALBELIX_EI_ACQUISITION_TIMEOUT        = 0x00000008;    
  }

  /// <summary>
  /// There are two groups of bits. Flat-finger diagnostics use 0x001 to 0x100, and roll diagnostics
  /// start at 0x20000, leaving 0x200 to 0x10000 unused. The type must be uint: the top bit
  /// 0x80000000 does not fit in an int.
  /// </summary>
  public class     JALBELIX_DiagnosticMessages
  {
    public const uint JALBELIX_DM_SCANNER_SURFACE_NOT_NORMA        = 0x00000001;
    public const uint JALBELIX_DM_SCANNER_FAILURE                  = 0x00000002;
    public const uint JALBELIX_DM_COMPOSITION_SLOW                 = 0x00000004;
    public const uint JALBELIX_DM_FLAT_FINGER_SLIDING              = 0x00000008;
    public const uint JALBELIX_DM_EXT_LIGHT_TOO_STRONG             = 0x00000010;
    public const uint JALBELIX_DM_FLAT_FINGER_OUT_OF_REGION_LEFT   = 0x00000020;
    public const uint JALBELIX_DM_FLAT_FINGER_OUT_OF_REGION_RIGHT  = 0x00000040;
    public const uint JALBELIX_DM_FLAT_FINGER_OUT_OF_REGION_TOP    = 0x00000080;
    public const uint JALBELIX_DM_FLAT_FINGER_DISPLACED_DOWN       = 0x00000100;

    /// <summary>
    /// The roll bits climb from 0x20000 to 0x800000. The two direction bits then jump to the top of
    /// the word, leaving 0x1000000 to 0x20000000 unused.
    /// </summary>
    public const uint JALBELIX_DM_VSROLL_IMPROPER_ROLL             = 0x00020000;
    public const uint JALBELIX_DM_VSROLL_TOO_FAST_ROLL             = 0x00040000;
    public const uint JALBELIX_DM_VSROLL_TOO_NARROW_ROLL           = 0x00080000;
    public const uint JALBELIX_DM_VSROLL_OUTSIDE_BORDER_LEFT       = 0x00100000;
    public const uint JALBELIX_DM_VSROLL_OUTSIDE_BORDER_RIGHT      = 0x00200000;
    public const uint JALBELIX_DM_VSROLL_OUTSIDE_BORDER_TOP        = 0x00400000;
    public const uint JALBELIX_DM_VSROLL_DISPLACED_DOWN            = 0x00800000;
    /// <summary>
    /// A direction bit can sit in the same value as another roll bit. For example, TOO_FAST_ROLL |
    /// ROLL_DIRECTION_LEFT is 0x80040000.
    /// </summary>
    public const uint JALBELIX_DM_VSROLL_ROLL_DIRECTION_RIGHT      = 0x40000000;
    public const uint JALBELIX_DM_VSROLL_ROLL_DIRECTION_LEFT       = 0x80000000;
  }

  /// <summary>
  /// These are enumerated phases, not bits, with OFF as 0 and the others running 1 to 3.
  /// </summary>
  public class     JALBELIX_AutoCapturePhase
  {
    public const int JALBELIX_ACP_OFF                        = 0;
    public const int JALBELIX_ACP_WAIT_FINGER                = 1;
    public const int JALBELIX_ACP_SELECT_IMAGE               = 2;
    public const int JALBELIX_ACP_BEST_IMAGE_STOP            = 3;    
  }
}

namespace JALBELIX.JALBELIX_Defines.JALBELIX_RollFunctionalityDefines
{
  /// <summary>
  /// The numeric depths run from ZERO (0) to MAX (3). UNLIMITED is a separate value, 0xFF, far
  /// above MAX, so a plain "depth &lt;= MAX" check rejects it.
  /// </summary>
  public class     JALBELIX_CleaningDepth
  {
    public const byte   JALBELIX_ARTEFACT_CLEANING_DEPTH_ZERO           = 0x00;
    public const byte   JALBELIX_ARTEFACT_CLEANING_DEPTH_MAX            = 0x03;
    public const byte   JALBELIX_ARTEFACT_CLEANING_DEPTH_UNLIMITED      = 0xFF;
  }

  /// <summary>
  /// The four markers occupy the upper four bits of a byte and do not overlap each other. The
  /// cleaning depths 0 to 3 use only the lower two bits.
  /// </summary>
  public class     JALBELIX_ArtefactRegionMarkers
  {
    public const byte   JALBELIX_ARTEFACT_REGION_WIPED_BORDER           = 0x10;
    public const byte   JALBELIX_ARTEFACT_REGION_MARKED_BORDER          = 0x20;
    public const byte   JALBELIX_ARTEFACT_REGION_WIPED                  = 0x40;
    public const byte   JALBELIX_ARTEFACT_REGION_MARKED                 = 0x80;      
  }
}

namespace JALBELIX.JALBELIX_Defines.JALBELIX_VisualInterfaceLEDsDefines
{
  /// <summary>
  /// Right-hand fingers take bits 0x001 to 0x010 and left-hand fingers 0x020 to 0x200, in the same
  /// thumb-to-little order. Each left bit is its right bit shifted left by 5. For example,
  /// INDEX_RIGHT 0x02 &lt;&lt; 5 = 0x40, INDEX_LEFT.
  /// </summary>
  public class JALBELIX_LEDMaskValues
  {
    public const uint JALBELIX_VIL_THUMB_RIGHT      = 0x00000001;
    public const uint JALBELIX_VIL_INDEX_RIGHT      = 0x00000002;
    public const uint JALBELIX_VIL_MIDDLE_RIGHT     = 0x00000004;
    public const uint JALBELIX_VIL_RING_RIGHT       = 0x00000008;
    public const uint JALBELIX_VIL_LITTLE_RIGHT     = 0x00000010;

    public const uint JALBELIX_VIL_THUMB_LEFT       = 0x00000020;
    public const uint JALBELIX_VIL_INDEX_LEFT       = 0x00000040;
    public const uint JALBELIX_VIL_MIDDLE_LEFT      = 0x00000080;
    public const uint JALBELIX_VIL_RING_LEFT        = 0x00000100;
    public const uint JALBELIX_VIL_LITTLE_LEFT      = 0x00000200;

    /// <summary>
    /// With ROLL and STATUS included, all twelve masks ORed together give 0xFFF.
    /// </summary>
    public const uint JALBELIX_VIL_ROLL             = 0x00000400;     
    public const uint JALBELIX_VIL_STATUS           = 0x00000800;
  }

  /// <summary>
  /// These are enumerated colours for a single LED, not bits, with OFF as 0.
  /// </summary>
  public class   JALBELIX_LEDColors
  {
    public const int JALBELIX_COLOR_OFF        = 0;
    public const int JALBELIX_COLOR_GREEN      = 1;
    public const int JALBELIX_COLOR_RED        = 2;
    public const int JALBELIX_COLOR_YELLOW     = 3;
  }
}

namespace JALBELIX.JALBELIX_Defines.JALBELIX_VisualInterfaceLCDDefines
{
  /// <summary>
  /// The LCD message numbers start at 5 and run in order, parallel to the diagnostic bits but not
  /// equal to them. For example JALBELIX_DM_SCANNER_FAILURE is bit 0x02 while its LCD number is 6,
  /// so convert between them by name, not by arithmetic.
  /// </summary>
  public class JALBELIX_PreloadedDiagnosticMessages
  {
    /// <summary>
    /// Nine flat messages run from 5 to 13, in the same order as the nine flat diagnostic bits. For
    /// example, the FINGER_DISPLACED_DOWN bit 0x100 has LCD number 13. The diagnostic names carry
    /// FLAT_ where these do not.
    /// </summary>
    public const byte JALBELIX_VILCD_DIAGNOSTIC_SCANNER_SURFACE_NOT_NORMA        = 5;
    public const byte JALBELIX_VILCD_DIAGNOSTIC_SCANNER_FAILURE                  = 6;
    public const byte JALBELIX_VILCD_DIAGNOSTIC_COMPOSITION_SLOW                 = 7;
    public const byte JALBELIX_VILCD_DIAGNOSTIC_FLAT_FINGER_SLIDING              = 8;
    public const byte JALBELIX_VILCD_DIAGNOSTIC_EXT_LIGHT_TOO_STRONG             = 9;
    public const byte JALBELIX_VILCD_DIAGNOSTIC_FINGER_OUT_OF_REGION_LEFT        = 10;
    public const byte JALBELIX_VILCD_DIAGNOSTIC_FINGER_OUT_OF_REGION_RIGHT       = 11;
    public const byte JALBELIX_VILCD_DIAGNOSTIC_FINGER_OUT_OF_REGION_TOP         = 12;
    public const byte JALBELIX_VILCD_DIAGNOSTIC_FINGER_DISPLACED_DOWN            = 13;

    /// <summary>
    /// Only three of the nine roll diagnostic bits have an LCD number: improper, too fast and too
    /// narrow roll (14 to 16). The border, displacement and direction bits have none.
    /// </summary>
    public const byte JALBELIX_VILCD_DIAGNOSTIC_VSROLL_IMPROPER_ROLL             = 14;
    public const byte JALBELIX_VILCD_DIAGNOSTIC_VSROLL_TOO_FAST_ROLL             = 15;
    public const byte JALBELIX_VILCD_DIAGNOSTIC_VSROLL_TOO_NARROW_ROLL           = 16;
  }
}
