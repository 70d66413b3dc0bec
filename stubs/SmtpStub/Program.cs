// Stand-in for the mail server that the Letschat server sends activation codes through
// (ServerConfig.mailServer). It is not a mail server: it listens on a loopback port, takes
// EHLO/HELO, MAIL FROM, RCPT TO, DATA and QUIT without AUTH or TLS, delivers nothing and
// writes each message that it receives, as received, to a file of its own in a folder.
// Usage: SmtpStub PORT FOLDER
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SmtpStub
{
    class Program
    {
        private static string folder;
        private static int counter = 0;

        private static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            folder = args[1];
            Directory.CreateDirectory(folder);
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SMTP STUB: listening at port: " + port + ", writing mails to " + folder);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => handleClient(client)).Start();
            }
        }

        private static void handleClient(TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
                    writer.WriteLine("220 localhost SMTP stub");
                    String line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        String command = line.ToUpperInvariant();
                        // Addresses are not checked, EHLO lists no extensions, and DATA is
                        // accepted without a prior MAIL FROM or RCPT TO, where a real SMTP server
                        // answers 503. RSET, NOOP and every other command get 502, though RFC 5321
                        // requires servers to implement RSET and NOOP.
                        if (command.StartsWith("EHLO") || command.StartsWith("HELO"))
                            writer.WriteLine("250 localhost");
                        else if (command.StartsWith("MAIL FROM:") || command.StartsWith("RCPT TO:"))
                            writer.WriteLine("250 OK");
                        else if (command == "DATA")
                        {
                            writer.WriteLine("354 End data with <CR><LF>.<CR><LF>");
                            StringBuilder message = new StringBuilder();
                            while ((line = reader.ReadLine()) != null && line != ".")
                                message.Append(line.StartsWith(".") ? line.Substring(1) : line).Append("\r\n");
                            saveMessage(message.ToString());
                            writer.WriteLine("250 OK");
                        }
                        else if (command == "QUIT")
                        {
                            writer.WriteLine("221 Bye");
                            break;
                        }
                        else
                            writer.WriteLine("502 Command not implemented");
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("SMTP STUB: " + e.Message);
            }
        }

        private static void saveMessage(String message)
        {
            String file = Path.Combine(folder, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + Interlocked.Increment(ref counter) + ".eml");
            File.WriteAllText(file, message);
            Console.WriteLine("SMTP STUB: mail written to " + file);
        }
    }
}
