/*
 * Holds a logged-in user's own details and friends, sent in reply to a GetUserSession request;
 * asking for it is also what marks the user online in the database.
 */
using System;
using System.Collections.Generic;

namespace Letschat
{
    //the logged in user's session
    [Serializable]
    public class User : CommunicationProtocol
    {
        private String userId;
        private String username;
        private String email;
        private String displayName;
        private String status;
        private List<FriendListDetails> friendList;

        public User(String userId, String username, String email, String displayName, String status, List<FriendListDetails> friendList)
        {
            this.userId = userId;
            this.username = username;
            this.email = email;
            this.displayName = displayName;
            this.status = status;
            this.friendList = friendList;
        }

        public String UserId
        {
            get { return userId; }
        }

        public String Username
        {
            get { return username; }
        }

        public String Email
        {
            get { return email; }
        }

        public String DisplayName
        {
            get { return displayName; }
        }

        public String Status
        {
            // Not the online flag: a newly logged-in user gets an empty string here while the
            // database already says ONLINE.
            get { return status; }
        }

        public List<FriendListDetails> FriendList
        {
            // One FriendListDetails per friend of this user.
            get { return friendList; }
        }
    }
}
