/*
 * Unpacks a positional object array into message type, request code and request Guid; element
 * order is fixed.
 */
using System;

namespace melsanix.DM_Commands
{
    public class StreamRequest
    {
        public int messageType;
        public int requestCode;
        public Guid requestId;

        public StreamRequest(Object[] objRequest)
        {
            messageType = (int)objRequest[0];
            requestCode = (int)objRequest[1];
            // Guid.Parse throws FormatException on malformed text.
            requestId = Guid.Parse((string)objRequest[2]);
        }
    }
}
