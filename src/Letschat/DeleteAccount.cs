/*
 * Asks the server to remove an account: a wrong password gives AccountDeletionFailed, and the
 * right one gives AccountDeleted and removes the user row, after which login fails.
 */
using System;

namespace Letschat
{
    [Serializable]
    public class DeleteAccount : CommunicationProtocol
    {
        private String userId;
        private String username;
        private String email;
        private String password;

        public DeleteAccount(String userId, String username, String email, String password)
        {
            this.userId = userId;
            this.username = username;
            this.email = email;
            this.password = password;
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

        /// <summary>
        /// Sent as typed and checked by the server before anything is removed.
        /// </summary>
        public String Password
        {
            get { return password; }
        }
    }
}
