/*
 * Serves one connected client of the chat server on two threads. userThread reads protocol objects
 * from the main connection, picks a branch by each object's exact runtime type, does the database
 * work through UserDAL, ChatDAL or DBLayer and mostly answers with a Response or a data object.
 * chatThread reads ChatContent objects from a second connection, stores each one and, when the
 * receiver is marked online, opens a fresh TCP connection to the receiver's recorded IP to pass it
 * on. The threads share dataKlien: login or registration on userThread fills it, and chatThread
 * takes the sender's id and name from it. Either thread stops and closes its connection on the
 * first exception.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net.Mail;
using Letschat;

namespace ServerApps
{
    class HandleClientConnection
    {
        /// <summary>
        /// Main request/response connection, read and written only by userThread.
        /// </summary>
        private NetworkLayer koneksiKlien = null;
        /// <summary>
        /// Second connection that carries this client's outgoing chat messages, read only by
        /// chatThread.
        /// </summary>
        private NetworkLayer chatListner = null;
        /// <summary>
        /// Session state of the user; it starts as an empty UserData, is replaced after a
        /// non-failed login and after registration, and is read by both threads.
        /// </summary>
        private UserData dataKlien = new UserData();
        private int clientNo;

        //start the user connection
        public void initialConnection( TcpClient inClientSocket, int ctr)
        {
            // Wraps the socket and starts userThread, returning to the caller without waiting.
            koneksiKlien = new NetworkLayer(inClientSocket);
            clientNo = ctr;
            Thread ctThread = new Thread(userThread);
            ctThread.Start();
        }

        public void startChatListener(TcpClient inChatListner)
        {
            // chatThread reads dataKlien as it stands when each message arrives, so sender data
            // depends on userThread's login on this same object.
            chatListner = new NetworkLayer(inChatListner);
            Thread lsChatOnline = new Thread(chatThread);
            lsChatOnline.Start();
        }

        #region threads
        //thread for user request
        private void userThread()
        {
            // Kept across loop passes; every branch that sends it assigns it first.
            Response response = null;
            while (true)
            {
                try
                {
                    // Blocks until a whole object arrives; a closed socket or a rejected type
                    // throws and ends the loop through the outer catch.
                    CommunicationProtocol data = koneksiKlien.getData();
                    //login
                    if (data.GetType() == typeof(Login))
                    {
                        Login param = (Login)data;
                        UserDAL userdal = new UserDAL(param);
                        // retrieveData gives 0 for a failed login, 1 for an activated account and
                        // any other value for one not yet activated. dataKlien is loaded in both
                        // non-zero cases, so the activation branch has a code to compare.
                        int loginResult = userdal.retrieveData();
                        //login gagal
                        if (loginResult == 0)
                        {
                            response = new Response(ResponseFlags.Failed);
                        }
                        //login succeed account activated
                        else if (loginResult == 1)
                        {
                            response = new Response(ResponseFlags.Successed);
                            dataKlien = userdal.getUserData();
                            Console.WriteLine("berhaiasdasdasdl");
                        }
                        //login but account not activated yet
                        else
                        {
                            response = new Response(ResponseFlags.Unactivate);
                            dataKlien = userdal.getUserData();
                        }
                        Console.WriteLine("berhail");
                        koneksiKlien.sendData(response);
                    }
                    //register
                    else if (data.GetType() == typeof(Register))
                    {
                        Register param = (Register)data;
                        UserDAL userdal = new UserDAL(param);
                        // Email is checked before username, so a request with both taken gets
                        // EmailUsed.
                        if (userdal.isEmailUsed(param.Email))
                        {
                            response = new Response(ResponseFlags.EmailUsed);
                        }
                        else if(userdal.isUsernameExists(param.Username))
                        {
                            response = new Response(ResponseFlags.UsernameUsed);
                        }
                        else
                        {
                            bool registeredUser = userdal.createAccount();
                            if (registeredUser)
                            {
                                Console.WriteLine("asdasd");
                                response = new Response(ResponseFlags.Registered);
                                // The activation email goes out only after the account row was
                                // created.
                                userdal.sendEmail();
                            }
                            else
                                response = new Response(ResponseFlags.RegisterFailed);
                        }
                        // Whatever the registration outcome, a login with the submitted username
                        // and password is tried, and dataKlien is loaded from UserDAL when it does
                        // not fail.
                        Login paramLogin = new Login(param.Username, param.Password);
                        userdal = new UserDAL(paramLogin);
                        if (userdal.retrieveData() != 0)
                            dataKlien = userdal.getUserData();
                        koneksiKlien.sendData(response);
                    }
                    //activation code
                    else if (data.GetType() == typeof(ActivationCode))
                    {
                        ActivationCode act = (ActivationCode)data;
                        // Compares with the code loaded at login or registration; before either,
                        // dataKlien.Code is null and no non-null code matches.
                        if (act.Code == dataKlien.Code)
                        {
                            DBLayer mysql = new DBLayer();
                            mysql.connectDatabase();
                            StringBuilder query = new StringBuilder();
                            // The row is picked by the session's username; dataKlien itself is not
                            // changed here.
                            query.Append("UPDATE user SET ActivationCode='0000000000' WHERE UserName=@username");
                            mysql.executeNonQuery(query, new MySql.Data.MySqlClient.MySqlParameter("@username", dataKlien.Username));
                            mysql.closeConnection();
                            response = new Response(ResponseFlags.ActivationSuccessed);
                        }
                        else
                            response = new Response(ResponseFlags.ActivationFailed);
                        koneksiKlien.sendData(response);
                    }
                    //open chat
                    else if (data.GetType() == typeof(Chat))
                    {
                        Chat cht = (Chat)data;
                        ChatDAL chatdal = new ChatDAL();
                        Console.WriteLine("a");
                        // Gives the partner's IP when online, otherwise "offline", and that string
                        // is passed on as the status in ChatDetails.
                        string userStatus = chatdal.getUserStatus(cht.UserIdTo);
                        Console.WriteLine("b");
                        // Creates the chatlist row if the two users have never chatted, so opening
                        // a chat always yields an id.
                        string chatid = chatdal.getChatID(dataKlien.Userid, cht.UserIdTo);
                        UserDAL userdal = new UserDAL();
                        ChatDetails chatDetail = new ChatDetails(cht.UserIdTo, userStatus, chatdal.getUserName(cht.UserIdTo), userdal.getDisplayName(cht.UserIdTo),chatid);
                        koneksiKlien.sendData(chatDetail);
                    }
                    //addfriend
                    else if (data.GetType() == typeof(Friend))
                    {
                        Friend frd = (Friend)data;
                        // IsAdd picks adding or removing. Both paths first require the username to
                        // exist, then check the existing friendship in opposite directions.
                        if (frd.IsAdd)
                        {
                            UserDAL userdal = new UserDAL(frd);
                            if (!userdal.isUsernameExists(frd.Username))
                            {
                                response = new Response(ResponseFlags.UsernameInvalid);
                            }
                            else if (userdal.checkFriendConnection())
                            {
                                response = new Response(ResponseFlags.ExistConnection);
                            }
                            else
                            {
                                bool result = userdal.makeFriend();
                                if (result)
                                {
                                    // Reloads the session's friend list after a change, so a later
                                    // GetUserSession sends the updated list.
                                    dataKlien.FriendList = userdal.loadUserFriend(dataKlien.Userid);
                                    Console.WriteLine(dataKlien.FriendList.Count);
                                    response = new Response(ResponseFlags.FriendAdded);
                                }
                                else
                                    response = new Response(ResponseFlags.FriendFailed);
                            }
                        }



                        else
                        {
                            UserDAL userdal = new UserDAL(frd);
                            if(!userdal.isUsernameExists(frd.Username))
                            {
                                response = new Response(ResponseFlags.UsernameInvalid);
                            }
                            else if (!userdal.checkFriendConnection())
                            {
                                response = new Response(ResponseFlags.NotYetFriend);
                            }
                            else
                            {
                                bool result = userdal.removeFriend();
                                if (result)
                                {
                                    dataKlien.FriendList = userdal.loadUserFriend(dataKlien.Userid);
                                    response = new Response(ResponseFlags.FriendRemoved);
                                }
                                else
                                    response = new Response(ResponseFlags.RemoveFriendFailed);
                            }

                        }
                        koneksiKlien.sendData(response);
                    }
                    //change userprofile
                    else if (data.GetType() == typeof(UserProfile))
                    {
                        UserProfile up = (UserProfile)data;
                        UserDAL userdal = new UserDAL(up);
                        // Passes whether a new password was given. A result of 1 means changed, -1
                        // a wrong password, and anything else a failure.
                        int result = userdal.setUserProfile(up.NewPassword != "");
                        if (result == 1)
                            response = new Response(ResponseFlags.UserProfileChanged);
                        else if (result == -1)
                            response = new Response(ResponseFlags.WrongPassword);
                        else
                            response = new Response(ResponseFlags.UserProfileFailed);
                        koneksiKlien.sendData(response);
                    }
                    //delete account
                    else if (data.GetType() == typeof(DeleteAccount))
                    {
                        DeleteAccount da= (DeleteAccount)data;
                        UserDAL userdal = new UserDAL(da);
                        // Only a response is sent; the session and the connection stay as they
                        // are.
                        bool result = userdal.deleteUserAccount();
                        if (result)
                            response = new Response(ResponseFlags.AccountDeleted);
                        else
                            response = new Response(ResponseFlags.AccountDeletionFailed);
                        koneksiKlien.sendData(response);
                    }
                    
                    //UseSession setelah login/register berhasil
                    //mengirim objek User
                    else if (data.GetType() == typeof(Request))
                    {
                        Request reqData = (Request)data;

                        //UserSession
                        if (reqData.RequestCode == RequestFlags.GetUserSession)
                        {
                            // Marks the user ONLINE and stores the address this connection comes
                            // from; getUserStatus and chatThread later use that address to reach
                            // the client.
                            DBLayer mysql = new DBLayer();
                            mysql.connectDatabase();
                            StringBuilder query = new StringBuilder();
                            query.Append("UPDATE user SET userSession='ONLINE', ipAddress=@ipAddress WHERE UserName=@username");
                            mysql.executeNonQuery(query,
                                new MySql.Data.MySqlClient.MySqlParameter("@ipAddress", koneksiKlien.getIpAddress()),
                                new MySql.Data.MySqlClient.MySqlParameter("@username", dataKlien.Username));
                            mysql.closeConnection();

                            Console.WriteLine("a");
                            // Built from dataKlien, so it reflects the latest login and friend
                            // list reload.
                            User user = new User(dataKlien.Userid,
                                                 dataKlien.Username,
                                                 dataKlien.Email,
                                                 dataKlien.DisplayName,
                                                 dataKlien.Status,
                                                 dataKlien.FriendList);
                            Console.WriteLine("b");
                            koneksiKlien.sendData(user);
                            Console.WriteLine("c");
                        }
                        //Re-send activation email
                        else if (reqData.RequestCode == RequestFlags.ReSendEMail)
                        { 
                            // Mail errors are only logged, so the loop keeps running. No response
                            // is sent in this branch, whether sending worked or not.
                            try
                            {
                                MailAddress from = new MailAddress("activation@mail.example", "Letschat");
                                MailAddress to = new MailAddress(dataKlien.Email, dataKlien.DisplayName);

                                // The body embeds the session's activation code, so this request
                                // needs a prior login or registration.
                                var subject = "Activate your Letschat ID";
                                //header activation email
                                String email_header = @"<html><head><title>Activate your Letschat account</title><meta  http-equiv='Content-Type' content='text/html'></head><body><table cellspacing='0' cellpadding='0' border='0' width='100%'><tr><td align='center'><table width='650px' cellspacing='0' cellpadding='3' ><tr><td colspan='4'><img src='http://media.example/logo.png'></td><td><h2>Email Address Confirmation</h2></td></tr></table></td></tr><tr><td bgcolor='#FFFFFF' align='center'><br><br><table width='650px\' cellspacing=\'0\' cellpadding=\'3\' class=\'container\'><tr><td><h1><p>Welcome to your personal Letschat Account</p></h1></td></tr><tr><td>To active your Letchat account please validate your email address. Simply paste below confirmation code:</td></tr><tr><td style='background-color: lightyellow; width:100px;'><h2>" + dataKlien.Code + "</h2></td></tr><tr><td><br><hr></td></tr></table></td></tr></table></body></html>";
                                var smtp = ServerConfig.mailServer;
                                using (var message = new MailMessage(from, to) { Subject = subject, Body = email_header, IsBodyHtml=true })
                                {
                                    smtp.Send(message);
                                }

                            }
                            catch (Exception ex)
                            {
                                Console.WriteLine(ex.ToString());
                            }

                        }
                        //read chat
                        else if (reqData.RequestCode == RequestFlags.readChat)
                        {

                            ChatDAL dal = new ChatDAL();
                            // Requestdata carries the partner's user id here.
                            ChatHistory chatHistory = new ChatHistory("",dal.getChatHistory(dataKlien.Userid, reqData.Requestdata));
                            koneksiKlien.sendData(chatHistory);
                        }
                        //request chat list
                        else if (reqData.RequestCode == RequestFlags.getChatList)
                        {
                            ChatDAL dal = new ChatDAL();
                            ChatHistory chatHistory = new ChatHistory("", dal.getChatList(dataKlien.Userid));
                            koneksiKlien.sendData(chatHistory);
                        }
                        //delete chatlist
                        else if (reqData.RequestCode == RequestFlags.deleteChatList)
                        {
                            ChatDAL dal = new ChatDAL();
                            // Requestdata carries the chat id; nothing is sent back.
                            dal.deleteChat(reqData.Requestdata, dataKlien);
                        }
                        //user logout
                        else if (reqData.RequestCode == RequestFlags.UserLogout)
                        {
                            UserDAL dal = new UserDAL();
                            // Nothing is sent back and the loop continues, so further requests on
                            // the same connection are still handled.
                            dal.logout(dataKlien.Username);
                        }
                        //user exit app
                        else if (reqData.RequestCode == RequestFlags.ApplicationExit)
                        {
                            // The only normal exit of the loop.
                            koneksiKlien.closeConnection();
                            break;
                        }
                    }
                }

                catch (Exception ex)
                {
                    // Any exception in a branch, from a dropped socket to a database error, closes
                    // the connection and ends the thread without a reply.
                    koneksiKlien.closeConnection();
                    break;
                }
            }
        }

        private void chatThread()
        {
            Console.WriteLine("thread chat listner start");
            while (true)
            {
                try
                {
                    // Anything other than a ChatContent fails the cast, and the outer catch then
                    // ends this thread.
                    ChatContent chatcontent = (ChatContent)chatListner.getData();
                    Console.WriteLine(chatcontent.Message);
                    // Sender id and name are overwritten from the session, so the values sent by
                    // the client are not used.
                    chatcontent.SenderId = dataKlien.Userid;
                    chatcontent.SenderName = dataKlien.Username;
                    ChatDAL cdal = new ChatDAL();
                    // The message is stored before delivery is tried, so it stays in the history
                    // even when the receiver cannot be reached.
                    cdal.saveChat(chatcontent);
                    UserDAL userdal = new UserDAL();
                    // ReceiverName is the key for both the online check and the IP lookup.
                    if (userdal.isUserOnline(chatcontent.ReceiverName))
                    {
                        String userIP = userdal.getUserIP(chatcontent.ReceiverName);
                        Console.WriteLine("Query sukses " + userIP);
                        // One new connection per message, to the receiver's recorded address on
                        // the ServerConfig.sendChat port; finally closes it whether sending worked
                        // or not.
                        TcpClient clientSocket = new TcpClient();
                        NetworkLayer koneksi = null;
                        Console.WriteLine("tststs");
                        try
                        {
                            Console.WriteLine("<< " + userIP + " " + ServerConfig.sendChat);
                            clientSocket.Connect(userIP, ServerConfig.sendChat);
                            koneksi = new NetworkLayer(clientSocket);
                            koneksi.sendData(chatcontent);
                            Console.WriteLine("<< " + userIP + " " + ServerConfig.sendChat);
                        }
                        catch (Exception ex)
                        {
                            // A failed delivery is only logged, and the thread goes on to the next
                            // message.
                            Console.WriteLine("ULULULU >> " + ex.StackTrace);
                        }
                        finally
                        {
                            if (clientSocket != null)
                                clientSocket.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An error outside delivery, such as a dropped listener socket, closes the
                    // connection and ends the thread.
                    chatListner.closeConnection();
                    break;
                }
            }
        }
        #endregion
    }
}
