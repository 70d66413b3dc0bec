/*
 * Holds the server's fixed settings: listening ports, database host and name, and the mail sender
 * identity. It also reads database credentials from environment variables, with fallbacks when
 * they are unset. The mailServer property builds a new SMTP client on each read, taking host, port
 * and SSL from the environment with defaults. A port or SSL value that int.Parse or bool.Parse
 * rejects makes that read throw.
 */
using System;
using System.Net.Mail;

namespace ServerApps
{
    class ServerConfig
    {
        public const String VERSION = "0.3";
        public const int inTCPport = 1410;
        public const int outTCPport = 1411;
        public const int listenChat = 10001;
        public const int sendChat = 10002;
        public const String SERVER = "localhost";
        public const String DBASE = "letschatdb";
        /// <summary>
        /// The static readonly values are read once, when the type is first used, so changing the
        /// variable later has no effect until the process restarts.
        /// </summary>
        public static readonly String USER = Environment.GetEnvironmentVariable("LETSCHAT_DB_USER") ?? "root";
        public static readonly String PASS = Environment.GetEnvironmentVariable("LETSCHAT_DB_PASS") ?? "";
        public const String emailAddress = "noreply@letschat.example";
        public const String emailPassword = "YOUR_EMAIL_PASSWORD";
        public const string name = "Letschat";

        //a new client for each mail, since one SmtpClient sends one mail at a time
        public static SmtpClient mailServer => new SmtpClient
        {
            Host = Environment.GetEnvironmentVariable("LETSCHAT_SMTP_HOST") ?? "smtp.gmail.com",
            Port = int.Parse(Environment.GetEnvironmentVariable("LETSCHAT_SMTP_PORT") ?? "587"),
            EnableSsl = bool.Parse(Environment.GetEnvironmentVariable("LETSCHAT_SMTP_SSL") ?? "true"),
            DeliveryMethod = SmtpDeliveryMethod.Network,
            UseDefaultCredentials = false,
            Credentials = new System.Net.NetworkCredential(emailAddress, emailPassword),
            Timeout = 20000
        };
    }
}
