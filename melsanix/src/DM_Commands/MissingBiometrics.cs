/*
 * Array items are written as repeated MissingBiometric elements with no wrapper element.
 */
using System.Xml.Serialization;

namespace melsanix.DM_Commands
{
    public class MissingBiometrics
    {
        [XmlElement]
        public MissingBiometric[] MissingBiometric;
    }
}
