/*
 * Wraps a list of ChatContent rows with a title; the list is empty, not null, when the user has no
 * chats left.
 */
using System;
using System.Collections.Generic;

namespace Letschat
{
    //reply to readChat and getChatList
    [Serializable]
    public class ChatHistory : CommunicationProtocol
    {
        private String title;
        private List<ChatContent> chatContents;

        public ChatHistory(String title, List<ChatContent> chatContents)
        {
            this.title = title;
            this.chatContents = chatContents;
        }

        public String Title
        {
            get { return title; }
        }

        /// <summary>
        /// Kept in the order the server sent; for readChat that is message order.
        /// </summary>
        public List<ChatContent> ChatContents
        {
            get { return chatContents; }
        }
    }
}
