using System;

namespace Letschat
{
    //base class of every object sent between client and server
    [Serializable]
    public class CommunicationProtocol
    {
    }
}
