/*
 * XML result with a value attribute and a failureReason attribute; the public constructor sets
 * both.
 */
using System;
using System.Xml.Serialization;

namespace melsanix.DM_Commands
{
    public class Return
    {
        [XmlAttribute]
        public String value;
        [XmlAttribute]
        public String failureReason;

        private Return() { }

        public Return(string val, string fr)
        {
            value = val;
            failureReason = fr;
        }
    }
}
