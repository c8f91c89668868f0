/*
 * Holds the display text for each auto-capture phase as public static string fields, which any
 * code can reassign because they are not constants.
 */
namespace ZalteRo
{
	/// <summary>Auto capture phase strings</summary>
	public class AutoCapturePhaseStrings
	{
	  public static string AutoCaptureOffString         = "OFF";
	  public static string AutoCaptureWaitFingerString  = "WAIT FINGER";  
	  public static string AutoCaptureSelectImageString = "SELECT IMAGE";
	  public static string AutoCaptureBestImageStop     = "BEST IMAGE STOP"; 
	  public static string AutoCaptureBlocked           = "BLOCKED"; 
	};

}
