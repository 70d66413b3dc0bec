/*
 * Carries protocol objects over one TCP connection with BinaryFormatter, using a new formatter on
 * the socket's stream for each call. Reading goes through ProtocolBinder, which binds a type only
 * if it is found by name in the assembly that defines CommunicationProtocol and the sender's
 * simple assembly name matches; any other type makes deserialization throw SerializationException.
 */
using System;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net;
using System.Reflection;

namespace ServerApps
{
    class NetworkLayer
    {
        TcpClient clientSocket;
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
            formatter.Binder = new ProtocolBinder();
            serverStream = clientSocket.GetStream();
            // Blocks until a full object is read; a closed stream or a rejected type throws to the
            // caller.
            return (Letschat.CommunicationProtocol)formatter.Deserialize(serverStream);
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
            // Returns "unknown" when the remote end is not an IP endpoint.
            if (endpoint == null)
                return "unknown";
            return endpoint.Address.ToString();
        }
    }

    //lets the formatter make only the types of the Letschat protocol out of what a peer sends
    class ProtocolBinder : SerializationBinder
    {
        public override Type BindToType(String assemblyName, String typeName)
        {
            Type type = typeof(Letschat.CommunicationProtocol).Assembly.GetType(typeName);
            // Only the simple name of the sent assembly is compared, so its version, culture and
            // key parts are ignored.
            if (type == null || new AssemblyName(assemblyName).Name != type.Assembly.GetName().Name)
                throw new SerializationException("Not a Letschat type: " + typeName + ", " + assemblyName);
            return type;
        }
    }
}
