/*
 * Names each scannable area, from single fingers and finger slaps to palm regions and a photo, as
 * public static string fields used as display text. The fields are reassignable rather than
 * constant.
 */
namespace ZalteRo
{
	/// <summary>Scannable types strings</summary>
	public class ScannableTypesStrings
	{
	  public static string RollSingleFinger = "ROLL SINGLE FINGER";
	  public static string FlatSingleFinger = "FLAT SINGLE FINGER";
	  public static string FlatSlap4        = "FLAT 4 SLAP";
	  public static string FlatSlap2        = "FLAT 2 SLAP";
	  public static string FlatThumbs2      = "FLAT 2 THUMBS";
	  public static string FlatIndexes2     = "FLAT 2 INDEXES";
	  public static string FlatLHP          = "FLAT LOWER HALF PALM";
	  public static string FlatUHP          = "FLAT UPPER HALF PALM";
	  public static string FlatWP           = "FLAT WRITER PALM";
	  public static string Photo            = "PHOTO";
	};
}
