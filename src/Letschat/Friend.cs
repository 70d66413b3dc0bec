/*
 * Both names are user names, not ids; the answer is FriendAdded, ExistConnection, UsernameInvalid,
 * FriendRemoved or NotYetFriend.
 */
using System;

namespace Letschat
{
    //add (IsAdd) or remove the friend Username of ThisUser
    [Serializable]
    public class Friend : CommunicationProtocol
    {
        private String username;
        private String thisUser;
        private Boolean isAdd;

        public Friend(String username, String thisUser, Boolean isAdd)
        {
            this.username = username;
            this.thisUser = thisUser;
            this.isAdd = isAdd;
        }

        public String Username
        {
            get { return username; }
        }

        public String ThisUser
        {
            get { return thisUser; }
        }

        /// <summary>
        /// ExistConnection also comes when the pair is already linked in the other direction.
        /// </summary>
        public Boolean IsAdd
        {
            get { return isAdd; }
        }
    }
}
