/*
 * Reads and writes users' online state, one-to-one chat threads and their replies in a MySQL
 * database for the server's client handler. Every public method opens its own DBLayer connection,
 * runs parameterized SQL, copies what it needs out of the reader and closes the connection before
 * returning. A chat thread is one chatlist row for an unordered pair of users: the queries match
 * the pair in either column order, and getChatID creates the row the first time a pair is looked
 * up. getChatHistory and getChatList turn rows into Letschat.ChatContent objects that the handler
 * sends back to a client.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ServerApps
{
    class ChatDAL
    {
        private StringBuilder query;
        /// <summary>
        /// Replaced with a new DBLayer at the start of each query and closed after it, so every
        /// query runs on its own connection.
        /// </summary>
        DBLayer mysql = null;
        public ChatDAL()
        {

        }

        /// <summary>
        /// Gives the user's recorded IP address when userSession is exactly "ONLINE", and otherwise
        /// the literal "offline", including when no row matches userId.
        /// </summary>
        public String getUserStatus(string userId)
        {
            Console.WriteLine("asdasdasdasd");
            mysql = new DBLayer();
            mysql.connectDatabase();
            query = new StringBuilder();
            query.Append("SELECT userSession, ipAddress FROM user WHERE UserId=@userId");
            Console.WriteLine(query);
            MySql.Data.MySqlClient.MySqlDataReader reader = mysql.executeReader(query, new MySql.Data.MySqlClient.MySqlParameter("@userId", userId));
            String userStatus;
            if (reader.Read() && reader.GetString(0).Equals("ONLINE"))
            {
                userStatus = reader.GetString(1);
            }
            else
                userStatus = "offline";
            mysql.closeConnection();
            return userStatus;
        }

        public String getUserName(string userId)
        {
            mysql = new DBLayer();
            mysql.connectDatabase();
            query = new StringBuilder();
            query.Append("SELECT UserName FROM user WHERE UserId=@userId");
            Console.WriteLine(query);
            MySql.Data.MySqlClient.MySqlDataReader reader = mysql.executeReader(query, new MySql.Data.MySqlClient.MySqlParameter("@userId", userId));
            // An unknown userId gives an empty string, not null.
            String userName = reader.Read() ? reader.GetString(0) : "";
            
            mysql.closeConnection();
            return userName;
        }

        /// <summary>
        /// Counts chatlist rows for the pair in either order, so (5,9) also finds a row stored as
        /// user1=9, user2=5.
        /// </summary>
        private bool isUserEverChat(string user1, string user2)
        {
            mysql = new DBLayer();
            mysql.connectDatabase();
            query = new StringBuilder();
            query.Append("SELECT COUNT(*) FROM chatlist WHERE (user1=@user1 AND user2=@user2) OR (user1=@user2 AND user2=@user1)");
            int count = mysql.executeScalar(query,
                new MySql.Data.MySqlClient.MySqlParameter("@user1", user1),
                new MySql.Data.MySqlClient.MySqlParameter("@user2", user2));

            mysql.closeConnection();
            if (count > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Returns the pair's chat id, first inserting a chatlist row with the users in the given
        /// order when none exists, so the SELECT below has a row to read.
        /// </summary>
        public String getChatID(string user1, string user2)
        {
            if (!isUserEverChat(user1, user2))
            {
                Console.WriteLine("bikin");
                mysql = new DBLayer();
                mysql.connectDatabase();
                query = new StringBuilder();
                // A new chat starts with an empty ipAddress and the database's current time.
                query.Append("INSERT INTO `chatlist` (`ChatListId`, `user1`, `user2`, `ipAddress`, `timeStart`) VALUES (NULL, @user1, @user2, '', NOW());");
                mysql.executeNonQuery(query,
                    new MySql.Data.MySqlClient.MySqlParameter("@user1", user1),
                    new MySql.Data.MySqlClient.MySqlParameter("@user2", user2));
                mysql.closeConnection();
            }
            Console.WriteLine("hallo");
            mysql = new DBLayer();
            mysql.connectDatabase();
            query = new StringBuilder();
            query.Append("SELECT ChatListId FROM chatlist WHERE (user1=@user1 AND user2=@user2) OR (user1=@user2 AND user2=@user1)");
            MySql.Data.MySqlClient.MySqlDataReader reader = mysql.executeReader(query,
                new MySql.Data.MySqlClient.MySqlParameter("@user1", user1),
                new MySql.Data.MySqlClient.MySqlParameter("@user2", user2));
            reader.Read();
            String chatID = reader.GetString(0);
            Console.WriteLine(chatID);
            mysql.closeConnection();
            Console.WriteLine("proses selesai");
            return chatID;
        }

        /// <summary>
        /// Calls getChatID first, which creates the chat row for a pair that has never talked, and
        /// stamps every returned reply with that id.
        /// </summary>
        public List<Letschat.ChatContent> getChatHistory(string userid, string targetid)
        {
            string cid = getChatID(userid, targetid);
            mysql = new DBLayer();
            mysql.connectDatabase();
            query = new StringBuilder();
            // The join keeps only replies of the chat between this pair, in either column order;
            // the subquery fills in each sender's name.
            query.Append("SELECT cr.senderid AS 'senderid', (SELECT username FROM user WHERE userid=cr.senderid) AS 'sendername', cr.text AS 'message' FROM chatreply cr LEFT JOIN chatlist cl ON cr.chatlistid = cl.ChatListId WHERE (cl.user1=@userid AND cl.user2=@targetid) OR (cl.user1=@targetid AND cl.user2=@userid);");
            Console.WriteLine(query.ToString());
            MySql.Data.MySqlClient.MySqlDataReader reader = mysql.executeReader(query,
                new MySql.Data.MySqlClient.MySqlParameter("@userid", userid),
                new MySql.Data.MySqlClient.MySqlParameter("@targetid", targetid));
            List<Letschat.ChatContent> dataContent = new List<Letschat.ChatContent>();
            while (reader.Read())
            {
                Console.WriteLine(reader.GetString(0) + " " + reader.GetString(1) + " " + reader.GetString(2));
                // The second argument is the other party: with userid "5" and targetid "9", a
                // reply sent by "9" gets "5" and one sent by "5" gets "9".
                Letschat.ChatContent data = new Letschat.ChatContent(reader.GetString(0), (reader.GetString(0).Equals(userid)?targetid:userid), reader.GetString(1),"", "",reader.GetString(2), cid);
                dataContent.Add(data);
            }
            Console.WriteLine("a");
            mysql.closeConnection();
            Console.WriteLine("b");
            return dataContent;
        }

        public List<Letschat.ChatContent> getChatList(string userid)
        {
            mysql = new DBLayer();
            mysql.connectDatabase();
            query = new StringBuilder();
            // deleteChat holds two characters, user1's first and user2's second, and a row shows
            // only when the caller's character is '1'. The CASE picks the other user's display
            // name, and the inner join drops chats whose LastReplyId matches no reply.
            query.Append("SELECT cl.ChatListId, COALESCE((SELECT DisplayName FROM user WHERE UserId = (CASE user1 WHEN @userid THEN cl.user2 ELSE cl.user1 END)), ' '), COALESCE(cr.text,' ') FROM chatlist cl JOIN chatreply cr ON(cl.LastReplyId = cr.replyId) WHERE (user1=@userid AND (deleteChat='11' OR deleteChat='10')) OR (user2=@userid AND (deleteChat='11' OR deleteChat='01'));");
            Console.WriteLine(query.ToString());
            MySql.Data.MySqlClient.MySqlDataReader reader = mysql.executeReader(query, new MySql.Data.MySqlClient.MySqlParameter("@userid", userid));
            List<Letschat.ChatContent> dataContent = new List<Letschat.ChatContent>();
            while (reader.Read())
            {
                Console.WriteLine(reader.GetString(0) + " " + reader.GetString(1) + " " + reader.GetString(2));
                // Skips rows whose reply text is the COALESCE placeholder ' '.
                if (reader.GetString(2).Equals(" "))
                    continue;
                Letschat.ChatContent data = new Letschat.ChatContent("", "", reader.GetString(1), "", "", reader.GetString(2) , reader.GetString(0));
                dataContent.Add(data);
            }
            Console.WriteLine("aabaa");
            mysql.closeConnection();
            Console.WriteLine("bbabb");
            return dataContent;
        }

        /// <summary>
        /// Hides a chat for one side only, by changing that user's deleteChat character. An unknown
        /// chatid returns with no change.
        /// </summary>
        public void deleteChat(string chatid, UserData userData)
        {
            mysql = new DBLayer();
            mysql.connectDatabase();
            query = new StringBuilder();
            query.Append("SELECT user1, user2, deletechat FROM chatlist WHERE chatlistid=@chatid");
            Console.WriteLine(query);
            MySql.Data.MySqlClient.MySqlDataReader reader = mysql.executeReader(query, new MySql.Data.MySqlClient.MySqlParameter("@chatid", chatid));
            if (!reader.Read())
            {
                mysql.closeConnection();
                return;
            }
            String deleteChat = reader.GetString(2);
            // The caller as user1 clears the first character, and anyone else clears the second:
            // "11" becomes "01" or "10". A later delete by the other side gives "00", which
            // getChatList shows to neither user.
            if (reader.GetString(0).Equals(userData.Userid))
                deleteChat = "0"+deleteChat.Remove(0,1);
            else
                deleteChat = deleteChat.Remove(1,1)+"0";
            mysql.closeConnection();

            mysql = new DBLayer();
            mysql.connectDatabase();
            query = new StringBuilder();
            query.Append("UPDATE chatlist SET deletechat=@deleteChat WHERE chatlistid=@chatid");
            Console.WriteLine(query);
            mysql.executeNonQuery(query,
                new MySql.Data.MySqlClient.MySqlParameter("@deleteChat", deleteChat),
                new MySql.Data.MySqlClient.MySqlParameter("@chatid", chatid));
            mysql.closeConnection();
        }

        //save the chat
        public void saveChat(Letschat.ChatContent chat)
        {
            mysql = new DBLayer();
            mysql.connectDatabase();
            StringBuilder query = new StringBuilder();
            // replyId is sent as NULL and senderIp as empty; the time comes from the database
            // clock.
            query.Append("INSERT INTO `chatreply` (`replyId`, `chatlistId`, `senderId`, `senderIp`, `text`, `time`) VALUES (NULL, @chatid, @senderId, '', @message, now());");
            Console.WriteLine(query);
            mysql.executeNonQuery(query,
                new MySql.Data.MySqlClient.MySqlParameter("@chatid", chat.Chatid),
                new MySql.Data.MySqlClient.MySqlParameter("@senderId", chat.SenderId),
                new MySql.Data.MySqlClient.MySqlParameter("@message", chat.Message));
            mysql.closeConnection();
        }
    }
}
