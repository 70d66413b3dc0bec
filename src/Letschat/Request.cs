/*
 * Pairs a request flag with one string of data; the flag picks what the server does and whether it
 * replies.
 */
using System;

namespace Letschat
{
    public enum RequestFlags
    {
        GetUserSession,
        ReSendEMail,
        /// <summary>
        /// readChat takes the other user's id as data and gets a ChatHistory back; deleteChatList
        /// takes a chat id and gets no reply.
        /// </summary>
        readChat,
        getChatList,
        deleteChatList,
        UserLogout,
        ApplicationExit
    }

    [Serializable]
    public class Request : CommunicationProtocol
    {
        private RequestFlags requestCode;
        private String requestdata;

        public Request(RequestFlags requestCode, String requestdata)
        {
            this.requestCode = requestCode;
            this.requestdata = requestdata;
        }

        public RequestFlags RequestCode
        {
            get { return requestCode; }
        }

        public String Requestdata
        {
            get { return requestdata; }
        }
    }
}
