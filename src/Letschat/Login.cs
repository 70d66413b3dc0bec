/*
 * Carries a user name and password; the server answers Successed, Unactivate for an account not
 * yet activated, or Failed for a wrong password.
 */
using System;

namespace Letschat
{
    [Serializable]
    public class Login : CommunicationProtocol
    {
        private String username;
        private String password;

        public Login(String username, String password)
        {
            this.username = username;
            this.password = password;
        }

        public String Username
        {
            get { return username; }
        }

        public String Password
        {
            get { return password; }
        }
    }
}
