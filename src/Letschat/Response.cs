/*
 * Most requests are answered by a Response that holds only a result flag.
 */
using System;

namespace Letschat
{
    /// <summary>
    /// Values are implicit, 0 to 20 in listed order, so inserting a flag anywhere but the end
    /// renumbers every later one, and client and server must agree on the numbering.
    /// </summary>
    public enum ResponseFlags
    {
        Successed,
        Failed,
        Unactivate,
        Registered,
        RegisterFailed,
        EmailUsed,
        UsernameUsed,
        ActivationSuccessed,
        ActivationFailed,
        FriendAdded,
        FriendFailed,
        ExistConnection,
        UsernameInvalid,
        FriendRemoved,
        RemoveFriendFailed,
        NotYetFriend,
        UserProfileChanged,
        UserProfileFailed,
        WrongPassword,
        AccountDeleted,
        AccountDeletionFailed
    }

    [Serializable]
    public class Response : CommunicationProtocol
    {
        private ResponseFlags responseCode;

        public Response(ResponseFlags responseCode)
        {
            this.responseCode = responseCode;
        }

        public ResponseFlags ResponseCode
        {
            get { return responseCode; }
        }
    }
}
