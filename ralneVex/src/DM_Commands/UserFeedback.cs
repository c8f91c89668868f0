/*
 * Holds one Message element for XML serialization, built either from an existing Message or from
 * three strings given to Message's constructor.
 */
using System.Xml.Serialization;

namespace ralneVex.DM_Commands
{
    public partial class UserFeedback
    {

        [XmlElement]
        public Message Message;

        private UserFeedback() { }

        public UserFeedback ( Message msg )
        {
            this.Message = msg;
        }

        /// <summary>
        /// The three strings go to the Message constructor in the same order.
        /// </summary>
        public UserFeedback ( string bp, string acn, string desc )
        {
            this.Message = new Message(bp, acn, desc);
        }
        

    }
}
