/*
 * XML wrapper holding one Message element. The second public constructor builds that Message from
 * its position, action and description strings.
 */
using System.Xml.Serialization;

namespace melsanix.DM_Commands
{
    public class UserFeedback
    {
        [XmlElement]
        public Message Message;

        // Custom ctor's:  
        private UserFeedback()
        {
        }

        public UserFeedback(Message msg)
        {
            this.Message = msg;
        }

        public UserFeedback(string bp, string acn, string desc)
        {
            this.Message = new Message(bp,acn,desc);
        }
    }
}
