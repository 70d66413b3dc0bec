/*
 * Each Client opens both connections at construction and talks over the request connection with
 * BinaryFormatter, one serialized object per message. ask pairs a send with the next receive, so
 * replies are matched by order alone, and a request that gets no reply must not be followed by a
 * receive.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using Letschat;

namespace ServerApps.Tests
{
    //a chat client: its request connection (1410), then its chat connection (10001)
    public class Client : IDisposable
    {
        private TcpClient requests = new TcpClient();
        private TcpClient chat = new TcpClient();

        public Client()
        {
            requests.Connect("127.0.0.1", 1410);
            chat.Connect("127.0.0.1", 10001);
            // Only reads on the request connection time out, after 20 s; a read that times out
            // throws IOException.
            requests.ReceiveTimeout = 20000;
        }

        public void send(CommunicationProtocol data)
        {
            new BinaryFormatter().Serialize(requests.GetStream(), data);
        }

        public T ask<T>(CommunicationProtocol data)
        {
            send(data);
            return receive<T>();
        }

        public T receive<T>()
        {
            return (T)new BinaryFormatter().Deserialize(requests.GetStream());
        }

        public ResponseFlags answer(CommunicationProtocol data)
        {
            return ask<Response>(data).ResponseCode;
        }

        public void sendChat(ChatContent content)
        {
            new BinaryFormatter().Serialize(chat.GetStream(), content);
        }

        public bool isClosedByServer()
        {
            try
            {
                // Reads one byte: 0 means the server closed its end, and a timeout gives false.
                return requests.GetStream().Read(new byte[1], 0, 1) == 0;
            }
            catch (IOException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            requests.Close();
            chat.Close();
        }
    }
}
