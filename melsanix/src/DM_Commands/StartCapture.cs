/*
 * XML start-capture command attributes; unless changed, manual capture is allowed and both format
 * ids default to 1.
 */
using System.Xml.Serialization;
using System.Xml;

namespace melsanix.DM_Commands {
	public class StartCapture {
		[XmlAttribute()] public string biometricPosition;
		[XmlElement()] public MissingBiometrics MissingBiometrics;
		[XmlAttribute()] public bool allowManualCapture = true;
		[XmlAttribute()] public int videoFormatId = 1;
		[XmlAttribute()] public int sampleFormatId = 1;
	}
}
