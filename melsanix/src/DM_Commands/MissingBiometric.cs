/*
 * Names one absent biometric position as an XML attribute.
 */
using System;
using System.Xml.Serialization;

namespace melsanix.DM_Commands
{
    public class MissingBiometric
    {
        [XmlAttribute]
        public String biometricPosition;
    }
}
