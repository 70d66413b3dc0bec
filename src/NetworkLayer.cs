using System;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net;

namespace ServerApps
{
    class NetworkLayer
    {
        TcpClient clientSocket = new TcpClient();
        NetworkStream serverStream;
        IFormatter formatter;
        public NetworkLayer(TcpClient klien)
        {
            clientSocket = klien;
        }

        //mengambil data yang dikirim di jaringan
        //mengembalikan objek yang diterima
        public Letschat.CommunicationProtocol getData()
        {
            formatter = new BinaryFormatter();
            serverStream = clientSocket.GetStream();
            Letschat.CommunicationProtocol data = (Letschat.CommunicationProtocol)formatter.Deserialize(serverStream);
            return data;
        }

        /// <summary>
        /// mengirim data ke socket koneksi
        /// </summary>
        public void sendData(Letschat.CommunicationProtocol data)
        {
            formatter = new BinaryFormatter();
            serverStream = clientSocket.GetStream();
            formatter.Serialize(serverStream, data);
            serverStream.Flush();
        }

        /// <summary>
        /// Menutup koneksi
        /// </summary>
        public void closeConnection()
        {
            clientSocket.Close();
        }

        public String getIpAddress()
        {
            var endpoint = clientSocket.Client.RemoteEndPoint as IPEndPoint;
            if (endpoint == null)
                return "unknown";
            return endpoint.Address.ToString();
        }
    }

    
}
