// Stand-in for OleMailproc (OLE attachment stream extraction from .msg files): reads a message file written by
// RDOMail.SaveAs and writes the data of one of its attachments to a file.
using System.IO;
using LocalStore;

namespace OleMailproc
{
    public static class OleStorage
    {
        /// <summary>Writes the data of attachment number attachmentIndex (1-based) of msgFile to outputFile; nothing when it has none.</summary>
        public static void SaveOLEStreamTofile(string msgFile, string outputFile, string workingDirectory, int attachmentIndex, string dllLocation)
        {
            StoreItem m;
            using (var f = File.OpenRead(msgFile)) m = (StoreItem)Redemption.RDOMail.Serializer.Deserialize(f);
            byte[] data = attachmentIndex <= m.Attachments.Count ? m.Attachments[attachmentIndex - 1].Get("Data") as byte[] : null;
            if (data != null) File.WriteAllBytes(outputFile, data);
        }
    }
}
