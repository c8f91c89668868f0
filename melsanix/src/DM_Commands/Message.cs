using System;
using System.Xml.Serialization;

namespace melsanix.DM_Commands
{	
	/// <summary>
	/// All three attributes are strings; a null value leaves its attribute out of the serialized
	/// XML.
	/// </summary>
	public class Message
	{
        [XmlAttribute]
		public String biometricPosition;
        [XmlAttribute]
		public String action;
        [XmlAttribute]
		public String description;

        // Custom ctor's:  (1) Empty ctor.  Use when consuming an existing object from xml loaded from file
        private Message() { }

        // (2) "By Value" ctor.  Use when we are producing a NEW kind of message
        public Message(String bp, String acn, String desc)
        {
            biometricPosition = bp;
            action = acn;
            description = desc;
        }		
	}
}
