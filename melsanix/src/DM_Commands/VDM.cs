/*
 * Identifies the vendor, name and version as XML attributes, all fixed by their initializers.
 */
using System;
using System.Xml.Serialization;

namespace melsanix.DM_Commands
{
    public class VDM
    {
        [XmlAttribute]
        public String vendor = "RenbeVex";
        [XmlAttribute]
        public String vdmName = "RenbeVex CMITech Iris";
        [XmlAttribute]
        public String vdmVersion = "1.0.0.0";
    }
}
