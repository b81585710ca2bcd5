using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using NorraDor.Custom_Objects;
using NorraDor.Utilities;

namespace NorraDor
{
    public partial class MainForm
    {
        /// <summary>
        /// The cmdlet module's run: "Export" or "Import", the Base64 queue ("-": one line on standard input, where the
        /// cmdlets send it, as it holds the credentials) and the Base64 cmdletOptions with the pipe handle. The queue
        /// runs through the same routines as the wizard's Start; each queue item's result goes back through the pipe
        /// as a Base64 ExportResults or ImportResults line, and "End" closes the exchange.
        /// </summary>
        private void RunCommandLine(string[] args)
        {
            bool export = args[0] == "Export";
            cmdletOptions options = args.Length > 2 ? FromBase64<cmdletOptions>(args[2]) : new cmdletOptions();
            pipeserverHandle = options.PipeHandle;
            FilterString = options.FilterString;
            MapiUpload = options.MAPIUpload;
            UseDirectDiscover = options.DirectDiscover;
            UseExisting.Checked = options.UseExistingPST;
            CloseOnFinish = true;
            _outboundMessageWriter = new StreamWriter(new AnonymousPipeClientStream(PipeDirection.Out, pipeserverHandle)) { AutoFlush = true };
            ProcessThread = new Thread(() =>
            {
                DateTime started = DateTime.Now;
                string queue = args[1] == "-" ? Console.In.ReadLine() : args[1];
                try
                {
                    if (export)
                    {
                        pstExportList = FromBase64<Dictionary<string, ExportQueueItem>>(queue);
                        ExportQueueItem first = pstExportList.Values.First();
                        // The wizard's licence rule at Start: a licensed export runs only for a domain of the licence.
                        string domain = first.Credentials.UserName.Substring(first.Credentials.UserName.IndexOf('@') + 1);
                        if (!Beta && IsLicenced && !LicencedDomains.ContainsKey(domain.ToLower()) && !Freebie)
                            throw new Exception("There is no license for the domain " + domain + ". Please contact info@pridavex.com to obtain a license key for this domain.");
                        MainExportEWSAndMAPI(first.Credentials.UserName, first.Credentials.Password, true, FilterString);
                        foreach (ExportQueueItem item in pstExportList.Values)
                            WriteResult(new ExportResults { Result = item.Status, Log = LogString, FileName = Path.Combine(item.DestinationDirectory, item.ExportMailbox + (item.ExpMailbox || !item.ExpArchive ? "" : "-Archive") + ".pst"), TotalItemsProcessed = (int)TotalItemCount, TotalMinutes = (int)(DateTime.Now - started).TotalMinutes, ErrorCount = errorCount });
                    }
                    else
                    {
                        pstImportList = FromBase64<Dictionary<string, ImportQueueItem>>(queue);
                        ImportQueueItem first = pstImportList.Values.First();
                        MainImportRoutineOnPrem2010(first.Credentials.UserName, first.Credentials.Password, true, FilterString);
                        foreach (ImportQueueItem item in pstImportList.Values)
                            WriteResult(new ImportResults { Result = item.Status, Log = LogString, TotalItemsProcessed = (int)TotalItemCount, TotalMinutes = (int)(DateTime.Now - started).TotalMinutes, OverSizeCount = overSizeCount, ErrorCount = errorCount });
                    }
                }
                catch (Exception ex)
                {
                    Utils.DebugLog("Command line run failed " + ex.Message, false);
                    if (export) WriteResult(new ExportResults { Result = "Failed", Log = ex.Message, ErrorCount = errorCount + 1 });
                    else WriteResult(new ImportResults { Result = "Failed", Log = ex.Message, ErrorCount = errorCount + 1 });
                }
                _outboundMessageWriter.WriteLine("End");
                _outboundMessageWriter.Close();
                allDone.Set();
                BeginInvoke(new Action(Close));
            });
            ProcessThread.IsBackground = true;
            ProcessThread.Start();
        }

        private static T FromBase64<T>(string value)
        {
            // A NetworkCredential's SecurePassword travels empty and, read after Password, would blank it: it is dropped.
            XDocument document = XDocument.Load(new MemoryStream(Convert.FromBase64String(value)));
            document.Descendants().Where(e => e.Name.LocalName == "SecurePassword").Remove();
            using (XmlReader reader = document.CreateReader())
                return (T)new DataContractSerializer(typeof(T)).ReadObject(reader);
        }

        private static void WriteResult(object result)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new DataContractSerializer(result.GetType()).WriteObject(stream, result);
                _outboundMessageWriter.WriteLine(Convert.ToBase64String(stream.ToArray()));
            }
        }
    }
}
