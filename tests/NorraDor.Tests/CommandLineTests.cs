using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Threading;
using LocalStore;
using NorraDor.Custom_Objects;
using NorraDor.RedemptionCode;
using Xunit;

namespace NorraDor.Tests
{
    public class CommandLineTests
    {
        static string ToBase64<T>(T value)
        {
            var stream = new MemoryStream();
            new DataContractSerializer(typeof(T)).WriteObject(stream, value);
            return Convert.ToBase64String(stream.ToArray());
        }

        [Fact]
        public void APublicFolderExportStartedAsTheCmdletDoesSendsItsResultsAndEndThroughThePipe()
        {
            using (var store = new TestStore())
            using (var form = new MainForm())
            {
                store.Mailbox("anna@contoso.test");
                var publicFolders = Store.OpenPublicFolders();
                var sales = publicFolders.Root.AddFolder("Sales", "IPF.Note");
                foreach (string subject in new[] { "Quarterly figures", "Price list" })
                    TestStore.AddMail(sales, subject);
                publicFolders.Save();
                string target = Path.Combine(store.Directory, "out");
                // As Export-CyleRia.PublicFolder sends it: the folder by its source key, the options with the pipe handle.
                var queue = new Dictionary<string, ExportQueueItem>
                {
                    ["1"] = new ExportQueueItem { QueueNumber = "1", Status = "Queued", ExportMailbox = "Sales", DestinationDirectory = target, Credentials = new NetworkCredential("anna@contoso.test", "secret"), Folders = new List<string> { sales.Id } }
                };
                var pipe = new AnonymousPipeServerStream(PipeDirection.In, HandleInheritability.Inheritable);
                var options = new cmdletOptions { PipeHandle = pipe.GetClientHandleAsString() };
                IntPtr handle = form.Handle;

                TestStore.Call(form, "RunCommandLine", (object)new[] { "Export", ToBase64(queue), ToBase64(options) });
                var reader = new StreamReader(pipe);
                var lines = new List<string>();
                for (string line = reader.ReadLine(); line != null && line != "End"; line = reader.ReadLine())
                    lines.Add(line);
                TestStore.Control<Thread>(form, "ProcessThread").Join();
                // In one process the program's pipe end closed the client handle itself.
                pipe.ClientSafePipeHandle.SetHandleAsInvalid();
                pipe.Dispose();

                var result = (ExportResults)new DataContractSerializer(typeof(ExportResults)).ReadObject(new MemoryStream(Convert.FromBase64String(lines.Single())));
                Assert.Equal("Successful", result.Result);
                Assert.Equal(2, result.TotalItemsProcessed);
                Assert.Equal(Path.Combine(target, "Sales.pst"), result.FileName);
                Assert.Equal(new[] { "Quarterly figures", "Price list" }, TestStore.Subjects(TestStore.OpenPst(result.FileName), @"\Sales"));
            }
        }
    }
}
