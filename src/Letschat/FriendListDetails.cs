/*
 * Describes one friend inside User.FriendList; it does not derive from CommunicationProtocol, so
 * it travels only inside another message.
 */
using System;

namespace Letschat
{
    [Serializable]
    public class FriendListDetails
    {
        private String userId;
        private String username;
        private String displayName;
        private String status;

        public FriendListDetails(String userId, String username, String displayName, String status)
        {
            this.userId = userId;
            this.username = username;
            this.displayName = displayName;
            this.status = status;
        }

        public String UserId
        {
            get { return userId; }
        }

        public String Username
        {
            get { return username; }
        }

        public String DisplayName
        {
            get { return displayName; }
        }

        /// <summary>
        /// Not checked by the tests, unlike the id, user name and display name of each friend.
        /// </summary>
        public String Status
        {
            get { return status; }
        }
    }
}
