/*
 * Holds one session's user fields as plain get/set properties. The client handler fills them from
 * UserDAL and reads them for activation, the session's User object and chat message senders.
 */
using System;
using System.Collections.Generic;

namespace ServerApps
{
    class UserData
    {
        private String userid;
        private String username;
        private String displayName;
        private String status;
        private String ipAddress;
        private String email;
        private String code;
        /// <summary>
        /// Starts as an empty list rather than null, so FriendList.Count works before any login.
        /// </summary>
        private List<Letschat.FriendListDetails> friendList = new List<Letschat.FriendListDetails>();

        public UserData()
        {

        }

        public String Userid
        {
            get { return userid; }
            set { userid = value; }
        }

        public String Username
        {
            get { return username; }
            set { username = value; }
        }

        public String DisplayName
        {
            get { return displayName; }
            set { displayName = value; }
        }

        public String Status
        {
            get { return status; }
            set { status = value; }
        }

        public String IpAddress
        {
            get { return ipAddress; }
            set { ipAddress = value; }
        }
        public String Email
        {
            get { return email; }
            set { email = value; }
        }

        /// <summary>
        /// Compared with the code a client submits to activate the account.
        /// </summary>
        public String Code
        {
            get { return code; }
            set { code = value; }
        }

        public List<Letschat.FriendListDetails> FriendList
        {
            get { return friendList; }
            set { friendList = value; }
        }

    }
}
