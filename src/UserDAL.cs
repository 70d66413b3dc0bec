/*
 * Carries out the server's user-account database work: login lookup, registration with an emailed
 * activation code, friend links, profile edits and account deletion. Each constructor takes one
 * kind of request object and fills only the fields that request's methods read, so the caller must
 * use the methods that match the constructor. Every method opens its own DBLayer connection,
 * builds SQL in the shared query field, runs it and closes the connection. Passwords are checked
 * by deriving the salted hash again with hashPassword and comparing the whole stored string inside
 * the SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using MySql.Data.MySqlClient;
using System.Text;
using System.Security.Cryptography;
using System.Net.Mail;
using Letschat;

namespace ServerApps
{
    class UserDAL
    {
        /// <summary>
        /// Set only by retrieveData when a matching row is read, and read by getUserData. It stays
        /// null until then.
        /// </summary>
        private UserData dataKlien;
        private String username;
        private string password;
        private string email;
        private string displayName;
        private string fullname;
        private string code;
        /// <summary>
        /// Shared by most methods and replaced on each call, like mysql, so these fields only hold
        /// the last query and connection used.
        /// </summary>
        private StringBuilder query;
        private Friend newFriend;
        private UserProfile userProfile;
        private DeleteAccount delAcc;

        DBLayer mysql = null;

        public UserDAL()
        {
            
        }

        /// <summary>
        /// Null passes through unchanged. Concatenating null in C# adds nothing, so a null value
        /// becomes an empty SQL literal ''. Other values are escaped for placement inside single
        /// quotes.
        /// </summary>
        private static string escape(string value)
        {
            return value == null ? null : MySqlHelper.EscapeString(value);
        }

        //PBKDF2 hash of a password as "salt:hash" in base64, with the salt stored with the user's account (a new salt for a new user)
        private static string hashPassword(string user, string password)
        {
            // This random 16-byte salt is used only when no row exists for the user, as on first
            // registration.
            byte[] salt = RandomNumberGenerator.GetBytes(16);
            DBLayer mysql = new DBLayer();
            mysql.connectDatabase();
            StringBuilder query = new StringBuilder();
            query.Append("SELECT Password FROM user WHERE UserName=@username");
            MySqlDataReader dr = mysql.executeReader(query, new MySqlParameter("@username", user));
            // When the user already has a row, the salt is decoded from the part of the stored
            // password before the first ':', so the same password yields exactly the stored
            // string. Text there that is not valid base64 makes FromBase64String throw.
            if (dr.Read())
                salt = Convert.FromBase64String(dr.GetString(0).Split(':')[0]);
            mysql.closeConnection();
            // PBKDF2 with SHA-256, 100000 iterations and a 32-byte output.
            byte[] hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, 100000, HashAlgorithmName.SHA256, 32);
            // A 16-byte salt encodes to 24 base64 characters and a 32-byte hash to 44, so every
            // stored password is 69 characters long.
            return Convert.ToBase64String(salt) + ":" + Convert.ToBase64String(hash);
        }

        public Boolean isUsernameExists(string inUser)
        {
            Console.WriteLine("username exist start");
            mysql = new DBLayer();
            mysql.connectDatabase();
            query = new StringBuilder();
            // COUNT(*) always returns one row, so LIMIT 1 does not cap the count. The method
            // returns true only when the count is exactly 1.
            query.Append("SELECT COUNT(*) FROM user WHERE username='" + escape(inUser) + "' LIMIT 1;");
            Console.WriteLine(query.ToString());
            int x = mysql.executeScalar(query);
            mysql.closeConnection();
            Console.WriteLine("username exist end");
            if (x == 1)
                return true;
            else
                return false;
        }

        public Boolean isEmailUsed(string inEmail)
        {
            Console.WriteLine("email exist start");
            mysql = new DBLayer();
            mysql.connectDatabase();
            query = new StringBuilder();
            query.Append("SELECT COUNT(*) FROM user WHERE email='" + escape(inEmail) + "' LIMIT 1;");
            // As with usernames, a count of 0, or of 2 or more rows sharing the email, returns
            // false.
            int x = mysql.executeScalar(query);
            mysql.closeConnection();
            Console.WriteLine("email exist end");
            if (x == 1)
                return true;
            else
                return false;
        }

        public String getUserId(string user)
        {
            mysql = new DBLayer();
            mysql.connectDatabase();
            query = new StringBuilder();
            query.Append("SELECT UserId FROM user WHERE username='" + escape(user) + "';");
            // executeScalar returns an int, so the id comes back as its decimal string.
            // checkFriendConnection, makeFriend and removeFriend put it into SQL without quotes.
            String userid = mysql.executeScalar(query).ToString();
            mysql.closeConnection();
            return userid;
        }

        public String getUserIP(string user)
        {
            mysql = new DBLayer();
            mysql.connectDatabase();
            query = new StringBuilder();
            query.Append("SELECT ipaddress FROM user WHERE username='" + escape(user) + "';");
            Console.WriteLine(query);

            String ip;
            MySqlDataReader dr = mysql.executeReader(query);
            // An unknown username gives an empty string.
            ip = dr.Read() ? dr.GetString(0) : "";
            Console.WriteLine(ip);
            mysql.closeConnection();
            return ip;
        }

        public Boolean isUserOnline(string user)
        {
            mysql = new DBLayer();
            mysql.connectDatabase();
            query = new StringBuilder();
            query.Append("SELECT usersession FROM user WHERE username='" + escape(user) + "';");
            Console.WriteLine(query);

            MySqlDataReader dr = mysql.executeReader(query);
            // True only when a row exists and its session text equals "ONLINE" exactly, with
            // matching case. The && stops GetString from running when there is no row.
            Boolean isOnline = dr.Read() && dr.GetString(0).Equals("ONLINE");
            mysql.closeConnection();
            return isOnline;
        }

        public String getDisplayName(string userid)
        {
            mysql = new DBLayer();
            mysql.connectDatabase();
            query = new StringBuilder();
            // The lookup is by user id, not username, unlike the methods above.
            query.Append("SELECT displayname FROM user WHERE userid='" + escape(userid) + "';");
            Console.WriteLine(query);

            String displayName;
            MySqlDataReader dr = mysql.executeReader(query);
            displayName = dr.Read() ? dr.GetString(0) : "";
            Console.WriteLine(displayName);
            mysql.closeConnection();
            return displayName;
        }

        /// <summary>
        /// Login request: only username and password are filled, for retrieveData.
        /// </summary>
        public UserDAL(Login user)
        {
            this.username = user.Username;
            this.password = user.Password;
        }

        public int retrieveData()
        {

            mysql = new DBLayer();
            mysql.connectDatabase();
            query = new StringBuilder();
            // The password is hashed with the user's stored salt, so the SQL equality matches only
            // the correct password.
            query.Append("SELECT * FROM user WHERE username='" + escape(username) + "' AND password='" + escape(hashPassword(username, password)) + "' LIMIT 1;");

            MySqlDataReader dr = mysql.executeReader(query);

            // 0 means no match. Otherwise it is 1 when the stored code equals "0000000000" and 2
            // for any other code. LIMIT 1 makes the loop run at most once.
            int output = 0;

            while (dr.Read())
            {
                dataKlien = new UserData();
                // With SELECT *, these ordinals (0, 1, 4, 5, 6, 7, 9) follow the user table's
                // column order. Reordering the table's columns changes which value lands in each
                // property.
                dataKlien.Userid = dr.GetString(0);
                dataKlien.Username = dr.GetString(1);
                dataKlien.Email = dr.GetString(4);
                dataKlien.DisplayName = dr.GetString(5);
                dataKlien.Status = dr.GetString(6);
                dataKlien.Code = dr.GetString(7);
                dataKlien.IpAddress = dr.GetString(9);

                if (dataKlien.Code == "0000000000")
                    output = 1;
                else
                    output = 2;
            }
            mysql.closeConnection();
            return output;
        }

        public List<FriendListDetails> loadUserFriend(string Userid)
        {
            List<FriendListDetails> temp = new List<FriendListDetails>();
            mysql = new DBLayer();
            mysql.connectDatabase();
            query = new StringBuilder();
            // A friendship is one friendlist row with the two ids in either slot. This first query
            // finds rows where the user is UserId1 and returns the UserId2 side. The second query
            // below covers the reverse case.
            query.Append("SELECT u.UserId, u.Username, u.Status, u.displayname FROM user u RIGHT JOIN friendlist fl " +
                "ON u.UserId = fl.UserId2 WHERE fl.UserId1='" + escape(Userid) + "'");
            // The RIGHT JOIN keeps a friendlist row even without a matching user. Its user columns
            // are then NULL, and GetString throws on them.
            MySqlDataReader dr = mysql.executeReader(query);

            Console.WriteLine("Query 1: " + query.ToString());

            while (dr.Read())
            {
                // The constructor receives columns in the order id, username, display name,
                // status. That is why index 3 comes before index 2.
                temp.Add(new FriendListDetails(dr.GetString(0), dr.GetString(1), dr.GetString(3), dr.GetString(2)));
                Console.WriteLine("==> " + dr.GetString(0));
            }
            mysql.closeConnection();
            // The same builder is cleared and reused for the second query. Without Clear, the
            // second query would be appended to the first.
            query.Clear();

            mysql = new DBLayer();
            mysql.connectDatabase();
            query.Append("SELECT u.UserId, u.Username, u.Status, u.displayName FROM user u RIGHT JOIN friendlist fl " +
                "ON u.UserId = fl.UserId1 WHERE fl.UserId2='" + escape(Userid) + "'");
            dr = mysql.executeReader(query);

            Console.WriteLine("Query 2: " + query.ToString());

            while (dr.Read())
            {
                temp.Add(new FriendListDetails(dr.GetString(0), dr.GetString(1), dr.GetString(3), dr.GetString(2)));
                Console.WriteLine("===> " + dr.GetString(0));
            }
            mysql.closeConnection();
            

            return temp;
        }

        public UserData getUserData()
        {
            // Call this only after retrieveData returned 1 or 2. Otherwise dataKlien is null and
            // this line throws.
            dataKlien.FriendList = this.loadUserFriend(dataKlien.Userid);
            return dataKlien;
        }

        public void logout(string username)
        {
            mysql = new DBLayer();
            mysql.connectDatabase();
            query = new StringBuilder();
            // Writes the 'OFFLINE' value. isUserOnline treats anything other than "ONLINE" as
            // offline.
            query.Append("UPDATE user SET userSession='OFFLINE' WHERE UserName='" + escape(username) + "'");
            mysql.executeNonQuery(query);
            mysql.closeConnection();
        }

        /// <summary>
        /// Registration request. The activation code is generated once here, so createAccount
        /// stores and sendEmail mails the same code.
        /// </summary>
        public UserDAL(Register data)
        {
            this.username = data.Username;
            this.password = data.Password;
            this.email = data.Email;
            this.displayName = data.DisplayName;
            this.fullname = data.FullName;
            this.code = generateCode();
        }

        public void sendEmail()
        {

            // Every failure, including an invalid address in MailAddress or an SMTP error, is
            // caught and printed. The method returns normally either way, so callers cannot tell
            // whether the mail was sent.
            try
            {
                MailAddress fromAddress = new MailAddress(ServerConfig.emailAddress, ServerConfig.name);
                MailAddress toAddress = new MailAddress(email, fullname);

                String body = "<html>" +
                "<head>" +
                    "<title>Activate your Letschat account</title>" +
                    "<meta  http-equiv='Content-Type' content='text/html'>" +
                "</head>" +
                "<body>" +
                "<table cellspacing='0' cellpadding='0' border='0' width='100%'>" +
                    "<tr>" +
                        "<td align='center'>" +
                           "<table width='650px' cellspacing='0' cellpadding='3' >" +
                                "<tr>" +
                                    "<td colspan='4'><img src='http://images.example/logo.png'></td>" +
                                    "<td><h2>Email Address Confirmation</h2></td>" +
                                "</tr>" +
                            "</table>" +
                        "</td>" +
                    "</tr>" +
                    "<tr>" +
                        "<td bgcolor='#FFFFFF' align='center'>" +
                            "<br><br><table width='650px' cellspacing='0' cellpadding='3' class='container'>" +
                                "<tr>" +
                                    "<td>" +
                                        "<h1><p>Welcome to your personal Letschat Account</p></h1>" +
                                    "</td>" +
                                "</tr>" +
                                "<tr>" +
                                    "<td>" +
                                        "To active your Letchat account please validate your email address. Simply paste below confirmation code:" +
                                    "</td>" +
                                "</tr>" +
                                "<tr>" +
                                    "<td style='background-color: lightyellow; width:100px;'>" +
                                        "<h2>" + code + "</h2>" +
                                    "</td>" +
                                "</tr>" +
                                "<tr>" +
                                    "<td>" +
                                        "<br><hr>" +
                                    "</td>" +
                                "</tr>" +
                             "</table>" +
                        "</td>" +
                    "</tr>" +
                "</table>" +
                "</body>" +
                "</html>";

                SmtpClient smtp = ServerConfig.mailServer;

                // The using block disposes the message once Send returns or throws.
                using (MailMessage message = new MailMessage(fromAddress, toAddress)
                { IsBodyHtml = true, Subject = "Activate your Letschat ID", Body = body })
                {
                    smtp.Send(message);
                }
            }
            catch (Exception x)
            {
                Console.WriteLine(x.ToString());
            }
        }

        private string generateCode()
        {
            // The result is 10 characters drawn from a 36-character alphabet of A–Z and then 0–9.
            int length = 10;
            StringBuilder result = new StringBuilder();
            string characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider())
            {
                byte[] uintBuffer = new byte[sizeof(uint)];

                // The post-decrement test sees 10, 9 … 1, so the loop runs exactly 10 times.
                while (length-- > 0)
                {
                    rng.GetBytes(uintBuffer);
                    uint num = BitConverter.ToUInt32(uintBuffer, 0);
                    // Each character is picked by taking a random uint modulo 36. For example, num
                    // = 100 gives 100 % 36 = 28. Index 26 is '0', so 28 is '2'.
                    result.Append(characters[(int)(num % (uint)characters.Length)]);
                }
            }

            return result.ToString();
        }

        public Boolean createAccount()
        {
            mysql = new DBLayer();
            mysql.connectDatabase();
            StringBuilder query = new StringBuilder();
            query.Append("INSERT INTO user (username, password, fullname, email, displayname, activationcode) " +
                "VALUES ('" + escape(this.username) + "', '" + escape(hashPassword(this.username, this.password)) + "', '" + escape(this.fullname) + "', '" + escape(this.email)
                + "', '" + escape(this.displayName) + "', '" + this.code + "')");
            int queryResult = mysql.executeNonQuery(query);
            mysql.closeConnection();
            // True when the insert affected at least one row.
            if (queryResult > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Friend request: ThisUser is the acting user and Username is the other user.
        /// </summary>
        public UserDAL(Friend newFriend)
        {
            this.newFriend = newFriend;
        }

        public Boolean checkFriendConnection()
        {
            // Each getUserId call opens its own connection, so this method opens three in turn.
            String userid1 = this.getUserId(newFriend.ThisUser);
            String userid2 = this.getUserId(newFriend.Username);
            mysql = new DBLayer();
            mysql.connectDatabase();
            query = new StringBuilder();
            // The pair is matched in either order, and the method returns true only when exactly
            // one row links the two users.
            query.Append("SELECT COUNT(*) FROM friendlist WHERE (UserId1=" + userid1 + " AND UserId2=" +
                userid2 + ") OR (UserId1=" + userid2 + " AND UserId2=" + userid1 + ")");

            // check friend list
            int check = mysql.executeScalar(query);
            mysql.closeConnection();
            if (check == 1)
                return true;
            else
                return false;

        }

        public Boolean makeFriend()
        {
            String userid1 = this.getUserId(newFriend.ThisUser);
            String userid2 = this.getUserId(newFriend.Username);
            mysql = new DBLayer();
            mysql.connectDatabase();
            query = new StringBuilder();
            // The acting user is always stored as UserId1. loadUserFriend's two queries still find
            // the link from both users' sides.
            query.Append("INSERT INTO friendlist (UserId1, UserId2) " +
                "VALUES (" + userid1 + "," + userid2 + ")");

            int check = mysql.executeNonQuery(query);
            mysql.closeConnection();
            if (check == 1)
                return true;
            else
                return false;
        }

        public Boolean removeFriend()
        {
            String userid1 = this.getUserId(newFriend.ThisUser);
            String userid2 = this.getUserId(newFriend.Username);
            mysql = new DBLayer();
            mysql.connectDatabase();
            query = new StringBuilder();
            // Deletes the link in either order. The method returns true only when exactly one row
            // was removed.
            query.Append("DELETE FROM friendlist WHERE (UserId1=" + userid1 + " AND UserId2=" +
                userid2 + ") OR (UserId1=" + userid2 + " AND UserId2=" + userid1 + ");");
            Console.WriteLine(query.ToString());
            int check = mysql.executeNonQuery(query);
            mysql.closeConnection();
            if (check == 1)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Profile request. getUserIdWithPwd fills its UserId before any update is made.
        /// </summary>
        public UserDAL(UserProfile userProfile)
        {
            this.userProfile = userProfile;
        }

        public int setUserProfile(Boolean withnewpassword)
        {
            // This checks the current password first, and writes the user id, or "0" on no match,
            // back into userProfile.
            getUserIdWithPwd();
            // The id "0" is the value getUserIdWithPwd stores when the name and password do not
            // match.
            if (userProfile.UserId == "0")
                return -1; //UserName and Password Invalid
            else
            {
                Console.WriteLine("setUserProfile");

                mysql = new DBLayer();
                mysql.connectDatabase();
                query = new StringBuilder();

                if (withnewpassword)
                {
                    query.Append("UPDATE user SET DisplayName = '" + escape(userProfile.DisplayName) + "', Status = '"
                     + escape(userProfile.Status) + "', Password = '" + escape(hashPassword(userProfile.Username, userProfile.NewPassword)) + "' WHERE UserId = " + userProfile.UserId);
                    Console.WriteLine("setUserProfile - With Pass");
                }
                else
                {
                    query.Append("UPDATE user SET DisplayName = '" + escape(userProfile.DisplayName) + "', Status = '"
                     + escape(userProfile.Status) + "' WHERE UserId = " + userProfile.UserId);
                    Console.WriteLine("setUserProfile - Without Pass");
                }
                int check = mysql.executeNonQuery(query);
                mysql.closeConnection();
                if (check > 0)
                    return 1; //success
                else
                    return 0; //failed, ex. editing same profile
            }
        }

        public void getUserIdWithPwd()
        {
            Console.WriteLine("getUserIdFromPwd");
            mysql = new DBLayer();
            mysql.connectDatabase();
            query = new StringBuilder();
            query.Append("SELECT UserId FROM user WHERE UserName = '" + escape(userProfile.Username) + "' AND Password = '" + escape(hashPassword(userProfile.Username, userProfile.Password)) + "'");

            MySqlDataReader dr = mysql.executeReader(query);
            // A matching row must hold an id greater than 0. GetInt32 requires the column to read
            // as an integer.
            if (dr.Read() && dr.GetInt32(0) > 0)
            {
                userProfile.UserId = dr.GetInt32(0).ToString();
            }
            else
                userProfile.UserId = "0";
            mysql.closeConnection();
        }

        /// <summary>
        /// Deletion request: id, username, email and password must all match one row.
        /// </summary>
        public UserDAL(DeleteAccount delAcc)
        {
            this.delAcc = delAcc;
        }

        public Boolean deleteUserAccount()
        {
            Console.WriteLine("Delete Account");
            mysql = new DBLayer();
            mysql.connectDatabase();
            query = new StringBuilder();
            // Only a row matching all four values is deleted. The password is compared through its
            // salted hash, as at login.
            query.Append("DELETE FROM user WHERE Userid = '" + escape(delAcc.UserId) + "' AND Username = '" + escape(delAcc.Username)
                 + "' AND email = '" + escape(delAcc.Email) + "' AND Password = '" + escape(hashPassword(delAcc.Username, delAcc.Password)) + "'");
            int check = mysql.executeNonQuery(query);
            mysql.closeConnection();

            // True when at least one row was deleted. A wrong value in any of the four fields
            // deletes nothing and returns false.
            if (check > 0)
                return true;
            else
                return false;
        }

    }
}
