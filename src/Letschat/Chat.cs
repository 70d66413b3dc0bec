/*
 * Asks the server for a chat with the user of this id; the reply is a ChatDetails.
 */
using System;

namespace Letschat
{
    //open a chat with another user
    [Serializable]
    public class Chat : CommunicationProtocol
    {
        private String userIdTo;

        public Chat(String userIdTo)
        {
            this.userIdTo = userIdTo;
        }

        public String UserIdTo
        {
            get { return userIdTo; }
        }
    }
}
