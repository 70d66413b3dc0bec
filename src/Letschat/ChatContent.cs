/*
 * Carries a single message on the chat connection, and is reused as a row of the lists inside
 * ChatHistory.
 */
using System;

namespace Letschat
{
    //one chat message
    [Serializable]
    public class ChatContent : CommunicationProtocol
    {
        private String senderId;
        private String receiverId;
        private String senderName;
        private String receiverName;
        private String time;
        private String message;
        private String chatid;

        public ChatContent(String senderId, String receiverId, String senderName, String receiverName, String time, String message, String chatid)
        {
            this.senderId = senderId;
            this.receiverId = receiverId;
            this.senderName = senderName;
            this.receiverName = receiverName;
            this.time = time;
            this.message = message;
            this.chatid = chatid;
        }

        /// <summary>
        /// Settable, unlike most fields: the client sends it empty, yet the copy forwarded to the
        /// receiver carries the sender's id.
        /// </summary>
        public String SenderId
        {
            get { return senderId; }
            set { senderId = value; }
        }

        public String ReceiverId
        {
            get { return receiverId; }
        }

        /// <summary>
        /// Also settable; in a readChat history it holds the sender's user name, but in a
        /// getChatList entry it holds the other user's display name.
        /// </summary>
        public String SenderName
        {
            get { return senderName; }
            set { senderName = value; }
        }

        public String ReceiverName
        {
            get { return receiverName; }
        }

        public String Time
        {
            get { return time; }
        }

        public String Message
        {
            get { return message; }
        }

        /// <summary>
        /// Numeric text in practice, since the tests parse it with int.Parse.
        /// </summary>
        public String Chatid
        {
            get { return chatid; }
        }
    }
}
