/*
 * XML ping message whose only content is the vdmName attribute.
 */
using System.Xml.Serialization;

namespace melsanix.DM_Commands
{
    public class Ping
    {
        [XmlAttribute]
        public string vdmName = "RenbeVex CMITech Iris";
    }
}
