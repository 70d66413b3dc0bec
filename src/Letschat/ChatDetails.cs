/*
 * Describes the other side of a chat that Chat opened: whether that user is online, and the id
 * that later messages and deleteChatList refer to.
 */
using System;

namespace Letschat
{
    //reply to Chat: the other user and the chat id
    [Serializable]
    public class ChatDetails : CommunicationProtocol
    {
        private String userId;
        private String userStatus;
        private String userName;
        private String displayName;
        private String chatId;

        public ChatDetails(String userId, String userStatus, String userName, String displayName, String chatId)
        {
            this.userId = userId;
            this.userStatus = userStatus;
            this.userName = userName;
            this.displayName = displayName;
            this.chatId = chatId;
        }

        public String UserId
        {
            get { return userId; }
        }

        //ip address when online, else "offline"
        public String UserStatus
        {
            // An id with no account also gives "offline", not an error.
            get { return userStatus; }
        }

        public String UserName
        {
            get { return userName; }
        }

        public String DisplayName
        {
            get { return displayName; }
        }

        public String ChatId
        {
            // Asking again for the same user returns the same id, whether that user is online or
            // not.
            get { return chatId; }
        }
    }
}
