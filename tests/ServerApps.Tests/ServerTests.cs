/*
 * Drives the running server over real sockets as clients do, and checks the replies, the rows in
 * the letschatdb MySQL database and the mails the SMTP stub saved. Helpers build each step:
 * register creates a fresh account with unique names so tests never share users, online logs an
 * account in on a new Client, openChat and say set up a chat, and db reads one value back. Tests
 * run one at a time against the shared server, so fixed ports such as 10002 do not clash.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Letschat;
using MySql.Data.MySqlClient;
using Xunit;

namespace ServerApps.Tests
{
    /// <summary>
    /// Plain record of a test account: its id read from the database, the credentials used, and the
    /// activation code from its mail.
    /// </summary>
    public class Account
    {
        public String Id, Username, Password, Email, DisplayName, Code;
    }

    //each request of the server, tried as a client uses it
    [Collection("server")]
    public class ServerTests
    {
        /// <summary>
        /// Direct connection to the server's database at localhost, used only to read back what the
        /// server stored.
        /// </summary>
        private const String connection = "Server=localhost;Database=letschatdb;Uid=root;Pwd=;";

        private static String db(String sql, params object[] values)
        {
            // Values bind by position to @p0, @p1 and so on; the result is the first column of the
            // first row as text, or null when there is no row.
            MySqlParameter[] parameters = values.Select((v, i) => new MySqlParameter("@p" + i, v)).ToArray();
            return MySqlHelper.ExecuteScalar(connection, sql, parameters)?.ToString();
        }

        private static void waitFor(Func<bool> condition)
        {
            // Polls up to 100 times, 100 ms apart (about 10 s), then asserts once more so a
            // timeout fails with an assertion.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            Assert.True(condition());
        }

        //the mails that the SMTP stand-in received for this address, soft line breaks of quoted-printable undone
        private static String[] mailsTo(String email)
        {
            // A mail matches if it has a To header with the address, or the address in angle
            // brackets anywhere.
            return Directory.GetFiles(ServerFixture.MailFolder).Select(f => File.ReadAllText(f).Replace("=\r\n", ""))
                .Where(m => m.Contains("To: " + email) || m.Contains("<" + email + ">")).ToArray();
        }

        private static String codeOf(String mail)
        {
            // Takes the ten capital letters or digits inside the first h2 element; without a match
            // it returns an empty string.
            return Regex.Match(mail, "<h2>([A-Z0-9]{10})</h2>").Groups[1].Value;
        }

        //registers a new account on c, which is then logged in as it; activates it with the code of its mail
        private static Account register(Client c, bool activate = true)
        {
            // Twelve hex characters of a new GUID make the name unique per run, for example
            // u3f9a0c1b2d4e.
            String name = "u" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Account a = new Account { Username = name, Password = "pw" + name, Email = name + "@mail.test", DisplayName = "Name " + name };
            Assert.Equal(ResponseFlags.Registered, c.answer(new Register(a.Username, a.Password, a.Email, a.DisplayName, "Full " + name)));
            a.Id = db("SELECT UserId FROM user WHERE UserName=@p0", name);
            // Assert.Single requires exactly one mail for this new address, so a duplicate or
            // missing mail fails here.
            a.Code = codeOf(Assert.Single(mailsTo(a.Email)));
            if (activate)
                Assert.Equal(ResponseFlags.ActivationSuccessed, c.answer(new ActivationCode(a.Code)));
            return a;
        }

        private static Client online(Account a)
        {
            Client c = new Client();
            Assert.Equal(ResponseFlags.Successed, c.answer(new Login(a.Username, a.Password)));
            // GetUserSession is what the server needs before it marks the user online and reports
            // its address; the User reply is read and dropped.
            c.ask<User>(new Request(RequestFlags.GetUserSession, ""));
            return c;
        }

        private static String openChat(Client c, Account to)
        {
            // Returns only the chat id of the ChatDetails reply.
            return c.ask<ChatDetails>(new Chat(to.Id)).ChatId;
        }

        //sends a message on the chat connection and waits until the server saved it
        private static void say(Client c, Account to, String chatId, String text)
        {
            // Sender id, sender name and time go out empty; the content carries only receiver,
            // text and chat id.
            c.sendChat(new ChatContent("", to.Id, "", to.Username, "", text, chatId));
            // Counts rows in this chat with this text; texts differ within a test, so one row
            // means this message was stored.
            waitFor(() => db("SELECT COUNT(*) FROM chatreply WHERE chatlistId=@p0 AND text=@p1", chatId, text) == "1");
        }

        private static ChatHistory chatList(Client c)
        {
            // getChatList takes no data; its reply is the user's conversations as a ChatHistory.
            return c.ask<ChatHistory>(new Request(RequestFlags.getChatList, ""));
        }

        [Fact]
        public void loginAnswersByAccountState()
        {
            using Client c = new Client();
            // Registered but not activated, so the first login is refused as Unactivate.
            Account a = register(c, false);
            Assert.Equal(ResponseFlags.Unactivate, c.answer(new Login(a.Username, a.Password)));
            // Activation works on the same connection after the refused login.
            Assert.Equal(ResponseFlags.ActivationSuccessed, c.answer(new ActivationCode(a.Code)));
            Assert.Equal(ResponseFlags.Successed, c.answer(new Login(a.Username, a.Password)));
            // A wrong password gives Failed even after a success on this connection.
            Assert.Equal(ResponseFlags.Failed, c.answer(new Login(a.Username, "wrong")));
        }

        [Fact]
        public void registerStoresAccountAndMailsCode()
        {
            using Client c = new Client();
            Account a = register(c, false);
            // CONCAT_WS joins the stored fields with '|'; a fresh account has UserSession OFFLINE.
            Assert.Equal(a.Username + "|Full " + a.Username + "|" + a.Email + "|" + a.DisplayName + "|OFFLINE",
                db("SELECT CONCAT_WS('|', UserName, FullName, Email, DisplayName, UserSession) FROM user WHERE UserId=@p0", a.Id));
            // The stored password must not contain the plain password.
            Assert.DoesNotContain(a.Password, db("SELECT Password FROM user WHERE UserId=@p0", a.Id));
            Assert.Equal(db("SELECT ActivationCode FROM user WHERE UserId=@p0", a.Id), a.Code);
            Assert.Matches("^[A-Z0-9]{10}$", a.Code);

            //taken email or user name: answered, and the connection stays open
            Assert.Equal(ResponseFlags.EmailUsed, c.answer(new Register("x" + a.Username, "other", a.Email, "x", "x")));
            // With a new email but the taken name, the answer is UsernameUsed.
            Assert.Equal(ResponseFlags.UsernameUsed, c.answer(new Register(a.Username, "other", "x" + a.Email, "x", "x")));
            // Both refusals leave the connection working and the account unactivated, and no
            // second mail is sent.
            Assert.Equal(ResponseFlags.Unactivate, c.answer(new Login(a.Username, a.Password)));
            Assert.Single(mailsTo(a.Email));

            //clients that register at the same time each get their mail
            Client[] together = Enumerable.Range(0, 6).Select(i => new Client()).ToArray();
            // All six registers go out before any reply is read, so the server handles them at
            // once; the index prefix keeps names and addresses distinct, for example 0u... and
            // 1u....
            for (int i = 0; i < together.Length; i++)
                together[i].send(new Register(i + a.Username, "pw", i + a.Email, "x", "x"));
            for (int i = 0; i < together.Length; i++)
            {
                Assert.Equal(ResponseFlags.Registered, together[i].receive<Response>().ResponseCode);
                // Each client gets exactly one mail, so parallel handling neither loses nor mixes
                // up mails.
                Assert.Single(mailsTo(i + a.Email));
                together[i].Dispose();
            }
        }

        [Fact]
        public void activationCodeFromMailActivatesAfterLogin()
        {
            Account a;
            // Registered on one connection and logged in on another, so the code is applied in a
            // later session.
            using (Client first = new Client())
                a = register(first, false);
            using Client c = new Client();
            Assert.Equal(ResponseFlags.Unactivate, c.answer(new Login(a.Username, a.Password)));
            // ReSendEMail gets no reply, so the test waits for the second mail instead of reading.
            c.send(new Request(RequestFlags.ReSendEMail, ""));
            waitFor(() => mailsTo(a.Email).Length == 2);
            // Both mails carry the same code; resending does not make a new one.
            Assert.All(mailsTo(a.Email), m => Assert.Equal(a.Code, codeOf(m)));
            Assert.Equal(ResponseFlags.ActivationFailed, c.answer(new ActivationCode("WRONG00000")));
            Assert.Equal(ResponseFlags.ActivationSuccessed, c.answer(new ActivationCode(a.Code)));
            Assert.Equal("0000000000", db("SELECT ActivationCode FROM user WHERE UserId=@p0", a.Id));
        }

        [Fact]
        public void userSessionSendsUserAndMarksOnline()
        {
            using Client c = new Client();
            Account b = register(c);
            Account a = register(c);
            // a adds b, so b must appear in a's friend list.
            Assert.Equal(ResponseFlags.FriendAdded, c.answer(new Friend(b.Username, a.Username, true)));
            User user = c.ask<User>(new Request(RequestFlags.GetUserSession, ""));
            // Status is empty for a new account, while the database already says ONLINE with the
            // loopback address.
            Assert.Equal(new[] { a.Id, a.Username, a.Email, a.DisplayName, "" }, new[] { user.UserId, user.Username, user.Email, user.DisplayName, user.Status });
            FriendListDetails friend = Assert.Single(user.FriendList);
            Assert.Equal(new[] { b.Id, b.Username, b.DisplayName }, new[] { friend.UserId, friend.Username, friend.DisplayName });
            Assert.Equal("ONLINE 127.0.0.1", db("SELECT CONCAT(UserSession, ' ', IpAddress) FROM user WHERE UserId=@p0", a.Id));
        }

        [Fact]
        public void addFriend()
        {
            using Client c = new Client();
            Account b = register(c);
            Account a = register(c);
            Assert.Equal(ResponseFlags.FriendAdded, c.answer(new Friend(b.Username, a.Username, true)));
            // The link is stored once, with the adding user as UserId1.
            Assert.Equal("1", db("SELECT COUNT(*) FROM friendlist WHERE UserId1=@p0 AND UserId2=@p1", a.Id, b.Id));
            Assert.Equal(ResponseFlags.ExistConnection, c.answer(new Friend(b.Username, a.Username, true)));
            // Adding back from the other side is refused too, so one row covers both directions.
            Assert.Equal(ResponseFlags.ExistConnection, c.answer(new Friend(a.Username, b.Username, true)));
            // A user name with no account gives UsernameInvalid.
            Assert.Equal(ResponseFlags.UsernameInvalid, c.answer(new Friend("nobody" + a.Username, a.Username, true)));
        }

        [Fact]
        public void removeFriend()
        {
            using Client c = new Client();
            Account b = register(c);
            Account a = register(c);
            // Removing before any link exists gives NotYetFriend.
            Assert.Equal(ResponseFlags.NotYetFriend, c.answer(new Friend(b.Username, a.Username, false)));
            // Here b adds a, yet a can remove b: removal finds the link in either direction.
            c.answer(new Friend(a.Username, b.Username, true));
            Assert.Equal(ResponseFlags.FriendRemoved, c.answer(new Friend(b.Username, a.Username, false)));
            // No row with a on either side remains.
            Assert.Equal("0", db("SELECT COUNT(*) FROM friendlist WHERE UserId1=@p0 OR UserId2=@p0", a.Id));
            Assert.Equal(ResponseFlags.UsernameInvalid, c.answer(new Friend("nobody" + a.Username, a.Username, false)));
        }

        [Fact]
        public void openChatSendsChatDetails()
        {
            using Client cb = new Client();
            Account b = register(cb);
            using Client ca = new Client();
            Account a = register(ca);
            // b has registered but not asked for a session, so b still counts as offline.
            ChatDetails offline = ca.ask<ChatDetails>(new Chat(b.Id));
            Assert.Equal(new[] { b.Id, "offline", b.Username, b.DisplayName }, new[] { offline.UserId, offline.UserStatus, offline.UserName, offline.DisplayName });
            // The chat row has the requester as user1 and the other user as user2.
            Assert.Equal(db("SELECT ChatListId FROM chatlist WHERE user1=@p0 AND user2=@p1", a.Id, b.Id), offline.ChatId);

            // GetUserSession on b's connection makes b online; the status then is b's address.
            cb.ask<User>(new Request(RequestFlags.GetUserSession, ""));
            ChatDetails online = ca.ask<ChatDetails>(new Chat(b.Id));
            Assert.Equal("127.0.0.1", online.UserStatus);
            Assert.Equal(offline.ChatId, online.ChatId);

            //an id with no account is offline, and the connection stays open
            Assert.Equal("offline", ca.ask<ChatDetails>(new Chat("999999999")).UserStatus);
            // The same connection still answers, with the chat id unchanged.
            Assert.Equal(offline.ChatId, openChat(ca, b));
        }

        [Fact]
        public void chatMessageIsSavedAndForwardedToOnlineReceiver()
        {
            Account a, b;
            // Accounts are set up on a throwaway connection, so both users then log in fresh
            // through online.
            using (Client c = new Client())
            {
                b = register(c);
                a = register(c);
            }
            using Client cb = online(b);
            using Client ca = online(a);
            String chatId = openChat(ca, b);
            // The test itself plays b's chat client: the server forwards to port 10002 on the
            // address it has for b, which is loopback here.
            TcpListener receiver = new TcpListener(IPAddress.Loopback, 10002);
            // Listening starts before sending, so the server's connect attempt is not refused.
            receiver.Start();
            try
            {
                ca.sendChat(new ChatContent("", b.Id, "", b.Username, "", "hello b", chatId));
                Task<TcpClient> accepted = receiver.AcceptTcpClientAsync();
                // Allows up to 20 s for the server to connect.
                Assert.True(accepted.Wait(20000));
                using TcpClient forwarded = accepted.Result;
                ChatContent got = (ChatContent)new BinaryFormatter().Deserialize(forwarded.GetStream());
                // The client sent sender id and name empty; the forwarded copy has them filled
                // with a's id and user name.
                Assert.Equal(new[] { a.Id, a.Username, "hello b", chatId }, new[] { got.SenderId, got.SenderName, got.Message, got.Chatid });
            }
            finally
            {
                // Stops listening in every case, so port 10002 is free for later tests.
                receiver.Stop();
            }
            // The message was also saved with a as sender.
            Assert.Equal(a.Id, db("SELECT senderId FROM chatreply WHERE chatlistId=@p0 AND text='hello b'", chatId));
        }

        [Fact]
        public void readChatSendsConversationInOrder()
        {
            using Client cb = new Client();
            Account b = register(cb);
            using Client ca = new Client();
            Account a = register(ca);
            String chatId = openChat(ca, b);
            // say waits for each save, so the three messages are stored in this order.
            say(ca, b, chatId, "one");
            say(cb, a, chatId, "two");
            say(ca, b, chatId, "three");
            // readChat takes the other user's id, not the chat id.
            ChatHistory history = ca.ask<ChatHistory>(new Request(RequestFlags.readChat, b.Id));
            // SenderName here is the sender's user name, for messages from either side.
            Assert.Equal(new[] { a.Username + ": one", b.Username + ": two", a.Username + ": three" },
                history.ChatContents.Select(m => m.SenderName + ": " + m.Message));
            Assert.All(history.ChatContents, m => Assert.Equal(chatId, m.Chatid));
        }

        [Fact]
        public void chatListShowsEachConversationWithLastMessage()
        {
            using Client c = new Client();
            Account b = register(c);
            Account d = register(c);
            Account a = register(c);
            String withB = openChat(c, b);
            String withD = openChat(c, d);
            say(c, b, withB, "hi b");
            say(c, d, withD, "hi d");
            say(c, b, withB, "bye b");
            // One entry per chat with its last message; SenderName holds the other user's display
            // name, not the sender's.
            Assert.Equal(new[] { withB + " " + b.DisplayName + ": bye b", withD + " " + d.DisplayName + ": hi d" },
                chatList(c).ChatContents.OrderBy(m => int.Parse(m.Chatid)).Select(m => m.Chatid + " " + m.SenderName + ": " + m.Message));
        }

        [Fact]
        public void deleteChatListHidesChatForThatUserOnly()
        {
            using Client cb = new Client();
            Account b = register(cb);
            using Client ca = new Client();
            Account a = register(ca);
            String chatId = openChat(ca, b);
            say(ca, b, chatId, "hello");

            // An unknown chat id is sent first, and it produces neither a reply nor a broken
            // connection.
            cb.send(new Request(RequestFlags.deleteChatList, "999999999"));
            cb.send(new Request(RequestFlags.deleteChatList, chatId));
            // deleteChatList gets no reply, so the next object read is this chat list, now empty
            // for b.
            Assert.Empty(chatList(cb).ChatContents);
            // a still sees the chat: deleting hides it only for the user who asked.
            Assert.Equal(chatId, Assert.Single(chatList(ca).ChatContents).Chatid);

            ca.send(new Request(RequestFlags.deleteChatList, chatId));
            Assert.Empty(chatList(ca).ChatContents);
        }

        [Fact]
        public void changeProfile()
        {
            using Client c = new Client();
            Account a = register(c);
            // An empty new password changes display name and status only.
            Assert.Equal(ResponseFlags.UserProfileChanged, c.answer(new UserProfile(a.Username, a.Password, "", "New name", "busy")));
            Assert.Equal("New name|busy", db("SELECT CONCAT_WS('|', DisplayName, Status) FROM user WHERE UserId=@p0", a.Id));
            Assert.Equal(ResponseFlags.UserProfileChanged, c.answer(new UserProfile(a.Username, a.Password, "newpw", "New name", "away")));
            // After a password change, only the new password logs in.
            Assert.Equal(ResponseFlags.Successed, c.answer(new Login(a.Username, "newpw")));
            Assert.Equal(ResponseFlags.Failed, c.answer(new Login(a.Username, a.Password)));
            // The old password is now wrong, so nothing changes and the answer is WrongPassword.
            Assert.Equal(ResponseFlags.WrongPassword, c.answer(new UserProfile(a.Username, a.Password, "", "Other", "x")));
        }

        [Fact]
        public void deleteAccount()
        {
            using Client c = new Client();
            Account a = register(c);
            // A wrong password leaves the account in place.
            Assert.Equal(ResponseFlags.AccountDeletionFailed, c.answer(new DeleteAccount(a.Id, a.Username, a.Email, "wrong")));
            Assert.Equal(ResponseFlags.AccountDeleted, c.answer(new DeleteAccount(a.Id, a.Username, a.Email, a.Password)));
            // The user row is gone, so logging in again fails.
            Assert.Equal("0", db("SELECT COUNT(*) FROM user WHERE UserId=@p0", a.Id));
            Assert.Equal(ResponseFlags.Failed, c.answer(new Login(a.Username, a.Password)));
        }

        [Fact]
        public void logoutMarksUserOffline()
        {
            Account a;
            using (Client first = new Client())
                a = register(first);
            using Client c = online(a);
            Assert.Equal("ONLINE", db("SELECT UserSession FROM user WHERE UserId=@p0", a.Id));
            // UserLogout gets no reply; the database turns OFFLINE some time later, hence the
            // polling.
            c.send(new Request(RequestFlags.UserLogout, ""));
            waitFor(() => db("SELECT UserSession FROM user WHERE UserId=@p0", a.Id) == "OFFLINE");
        }

        [Fact]
        public void applicationExitClosesConnection()
        {
            using Client c = new Client();
            c.send(new Request(RequestFlags.ApplicationExit, ""));
            // True only if the server closes the connection; if it stays open, the read times out
            // after 20 s and the test fails.
            Assert.True(c.isClosedByServer());
        }
    }
}
