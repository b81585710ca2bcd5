using System;
using System.IO;
using LocalStore;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NorraDor.Tests
{
    /// <summary>A fresh local mailbox store in a temporary folder, named by NORRADOR_STORE for the test's length.</summary>
    public sealed class TestStore : IDisposable
    {
        public readonly string Directory = Path.Combine(Path.GetTempPath(), "norrador-" + Guid.NewGuid().ToString("N"));

        /// <summary>The local Exchange stand-in, started once on a free port for the autodiscover and EWS calls.</summary>
        static readonly int Port = StartExchange();

        static int StartExchange()
        {
            var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            probe.Start();
            int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            LocalExchange.Server.Start(port);
            return port;
        }

        public TestStore()
        {
            Environment.SetEnvironmentVariable("NORRADOR_AUTODISCOVER_URL", "http://localhost:" + Port + "/autodiscover/autodiscover.xml");
            Environment.SetEnvironmentVariable("NORRADOR_EWS_URL", "http://localhost:" + Port + "/EWS/Exchange.asmx");
            System.IO.Directory.CreateDirectory(Directory);
            Environment.SetEnvironmentVariable("NORRADOR_STORE", Directory);
            Environment.SetEnvironmentVariable("userprofile", Directory);
            // A form closed by an earlier test stops every later job, as quitting the program would.
            MainForm.ApplicationStop = false;
        }

        /// <summary>Makes a mailbox with this password and returns its store.</summary>
        public Store Mailbox(string smtp, string password = "secret")
        {
            System.IO.Directory.CreateDirectory(Store.MailboxDirectory(smtp));
            File.WriteAllText(Path.Combine(Store.MailboxDirectory(smtp), "password.txt"), password);
            return Store.OpenMailbox(smtp);
        }

        public void Dispose()
        {
            try { System.IO.Directory.Delete(Directory, true); } catch (IOException) { }
        }
    }
}
