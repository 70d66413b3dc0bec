/*
 * Changes a user's display name, status text and optionally password; the current password must be
 * right, else the answer is WrongPassword.
 */
using System;

namespace Letschat
{
    [Serializable]
    public class UserProfile : CommunicationProtocol
    {
        private String userId;
        private String username;
        private String password;
        private String newPassword;
        private String displayName;
        private String status;

        public UserProfile(String username, String password, String newPassword, String displayName, String status)
        {
            this.username = username;
            this.password = password;
            this.newPassword = newPassword;
            this.displayName = displayName;
            this.status = status;
        }

        /// <summary>
        /// The constructor leaves this null; only the setter fills it.
        /// </summary>
        public String UserId
        {
            get { return userId; }
            set { userId = value; }
        }

        public String Username
        {
            get { return username; }
        }

        public String Password
        {
            get { return password; }
        }

        /// <summary>
        /// An empty string keeps the current password; any other value replaces it, so later logins
        /// need the new one.
        /// </summary>
        public String NewPassword
        {
            get { return newPassword; }
        }

        public String DisplayName
        {
            get { return displayName; }
        }

        public String Status
        {
            get { return status; }
        }
    }
}
