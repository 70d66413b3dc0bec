/*
 * Starts the chat server. It opens two TCP listeners, then loops forever. Each pass accepts one
 * connection on each port in turn and hands the pair to a new HandleClientConnection. A client
 * gets its number when it connects to the first port. The loop then blocks until a connection
 * arrives on the second port, so a client's two sockets are paired only by the order in which they
 * arrive.
 */
using System;
using MySql.Data.MySqlClient;
using System.Net.Sockets;


namespace ServerApps
{
    class ProgramMain
    {
        private static void Main(string[] args)
        {
            Console.WriteLine(" ==============================================");
            Console.WriteLine("|                                              |");
            Console.WriteLine("|               Lets Chat Server               | ");
            Console.WriteLine("|                                              |");
            Console.WriteLine(" ==============================================\n");
            Console.WriteLine("Version " + ServerConfig.VERSION + "\n");

            //* Chat engine

            Console.WriteLine("SERVER: Starting server..");
            // The TcpListener constructor that takes only a port listens on all local interfaces.
            // Nothing is bound until Start is called below.
            TcpListener serverSocket = new TcpListener(ServerConfig.inTCPport);
            TcpClient clientSocket = null;

            TcpListener chatListenerSocket = new TcpListener(ServerConfig.listenChat);
            TcpClient chatInterfaceSocket = null;

            try
            {
                serverSocket.Start();
                Console.WriteLine("SERVER: Server start listening at port: " + ServerConfig.inTCPport.ToString());
                chatListenerSocket.Start();
                Console.WriteLine("SERVER: Server start listening at port: " + ServerConfig.listenChat.ToString());
            }
            catch (Exception e)
            {
                Console.WriteLine("SERVER: " + e.ToString());
                // If either port cannot be opened, for example because it is already in use, the
                // process ends with exit code 1 and never reaches the accept loop.
                Environment.Exit(1);
            }
            int counter = 0;
            while (true)
            {
                // The counter only numbers connections in the console log and in
                // initialConnection. It goes up before the blocking accept, so the first client is
                // number 1.
                counter++;
                clientSocket = serverSocket.AcceptTcpClient();
                Console.WriteLine(" >> Client No:" + Convert.ToString(counter) + " started!");

                chatInterfaceSocket = chatListenerSocket.AcceptTcpClient();
                Console.WriteLine(" >> Chat listener client no:" + Convert.ToString(counter) + " started!");

                HandleClientConnection client = new HandleClientConnection();
                client.initialConnection(clientSocket, counter);
                client.startChatListener(chatInterfaceSocket);
            }
        }
    }
}
