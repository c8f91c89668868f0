/*
 * Holds the display text for three device features as public static, reassignable string fields.
 */
namespace ZalteRo
{
	/// <summary>Device features strings</summary>
	public class DeviceFeaturesStrings
	{
	  public static string MultipleUSBConnectionsAllowed = "MULTIPLE USB CONNECTIONS ALLOWED";
	  public static string AutoCaptureBlocking           = "AUTO-CAPTURE-BLOCKING";
	  public static string Resolution1000DPI             = "1000 DPI RESOLUTION";
	};
}
