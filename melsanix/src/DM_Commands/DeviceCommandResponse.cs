/*
 * XML root DeviceCommandResponse carrying the request id and a Return result; State and Video stay
 * null unless assigned after construction.
 */
using System;
using System.Xml.Serialization;

namespace melsanix.DM_Commands
{
    [XmlRoot("DeviceCommandResponse")]
    public class DeviceCommandResponse
    {
        [XmlAttribute]
        public Guid requestId;

        [XmlElement]
        public Return Return;
        [XmlElement]
        public State State;
        [XmlElement]
        public Video Video;


        private DeviceCommandResponse() { }

        public DeviceCommandResponse(Guid reqId, Return Ret)
        {
            requestId = reqId;
            Return = Ret;
        }
    }
}
