/*
 * Carries the activation code a user got by mail; the server answers it with ActivationSuccessed
 * or ActivationFailed.
 */
using System;

namespace Letschat
{
    [Serializable]
    public class ActivationCode : CommunicationProtocol
    {
        private String code;

        public ActivationCode(String code)
        {
            this.code = code;
        }

        public String Code
        {
            get { return code; }
        }
    }
}
