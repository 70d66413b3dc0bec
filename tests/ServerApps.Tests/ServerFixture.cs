/*
 * Starts the SMTP stub and then the server as dotnet child processes, waiting for each to print
 * its ready line before going on. xunit builds one fixture for the collection "server" and
 * disposes it after the last test, which kills both processes and deletes the mail folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ServerApps.Tests
{
    //starts the built server once for the test run, with the SMTP stand-in of stubs/ as its mail server
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// A fresh temp folder per run, static so the tests can read the mails the stub writes
        /// there.
        /// </summary>
        public static readonly String MailFolder = Path.Combine(Path.GetTempPath(), "letschat-mail-" + Guid.NewGuid().ToString("N"));
        private Process smtp;
        private Process server;

        public ServerFixture()
        {
            String root = AppContext.BaseDirectory;
            // Climbs from the test output folder until a folder holding stubs is found; TrimEnd
            // makes GetDirectoryName drop the last folder instead of only the trailing slash.
            while (!Directory.Exists(Path.Combine(root, "stubs")))
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            // Rebuilds the relative output path, for example bin/Debug/net10.0, from the
            // configuration folder of the test build itself.
            String build = Path.Combine("bin", new DirectoryInfo(AppContext.BaseDirectory).Parent.Name, "net10.0");
            smtp = start(Path.Combine(root, "stubs/SmtpStub", build, "SmtpStub.dll") + " 2525 " + MailFolder, "listening at port");
            server = start(Path.Combine(root, "src", build, "ServerApps.dll"), "listening at port: 10001");
        }

        private static Process start(String arguments, String readyLine)
        {
            ProcessStartInfo info = new ProcessStartInfo("dotnet", arguments) { RedirectStandardOutput = true };
            info.Environment["LETSCHAT_SMTP_HOST"] = "127.0.0.1";
            info.Environment["LETSCHAT_SMTP_PORT"] = "2525";
            info.Environment["LETSCHAT_SMTP_SSL"] = "false";
            ManualResetEventSlim ready = new ManualResetEventSlim();
            Process process = new Process { StartInfo = info };
            process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data != null && e.Data.Contains(readyLine))
                    ready.Set();
            };
            process.Start();
            process.BeginOutputReadLine();
            if (!ready.Wait(30000))
                throw new Exception("not started: " + arguments);
            return process;
        }

        public void Dispose()
        {
            server.Kill();
            smtp.Kill();
            Directory.Delete(MailFolder, true);
        }
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
