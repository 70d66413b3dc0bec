/*
 * Creates an account: the server answers Registered and mails a ten-character activation code, or
 * EmailUsed or UsernameUsed when either is taken, and then sends no mail.
 */
using System;

namespace Letschat
{
    [Serializable]
    public class Register : CommunicationProtocol
    {
        private String username;
        private String password;
        private String email;
        private String displayName;
        private String fullName;

        public Register(String username, String password, String email, String displayName, String fullName)
        {
            this.username = username;
            this.password = password;
            this.email = email;
            this.displayName = displayName;
            this.fullName = fullName;
        }

        public String Username
        {
            get { return username; }
        }

        /// <summary>
        /// The tests expect the stored password column not to contain this text.
        /// </summary>
        public String Password
        {
            get { return password; }
        }

        public String Email
        {
            get { return email; }
        }

        /// <summary>
        /// The name shown to others, for example in ChatDetails and the chat list; it can be
        /// changed later through UserProfile.
        /// </summary>
        public String DisplayName
        {
            get { return displayName; }
        }

        public String FullName
        {
            get { return fullName; }
        }
    }
}
