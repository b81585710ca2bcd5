using Redemption;

namespace NorraDor.RedemptionCode
{
    /// <summary>
    /// PST split: the export goes on in a new PST file that holds the same folder tree as the full one.
    /// </summary>
    internal static class RDOFactor
    {
        internal static RDOPstStore SyncPSTToPSTFolders(RDOPstStore psPstStore, string fnFileName, string snStoreName, RDOSession rdRDOSession)
        {
            RDOPstStore newPstStore = rdRDOSession.Stores.AddPSTStore(fnFileName, 2, snStoreName);
            CopyFolders(psPstStore.IPMRootFolder, newPstStore.IPMRootFolder);
            return newPstStore;
        }

        private static void CopyFolders(RDOFolder sfSourceFolder, RDOFolder tfTargetFolder)
        {
            foreach (RDOFolder folder in sfSourceFolder.Folders)
            {
                RDOFolder newFolder = tfTargetFolder.Folders.Add(folder.Name);
                newFolder.set_Fields(0x3613001E, folder.get_Fields(0x3613001E));
                newFolder.Save();
                CopyFolders(folder, newFolder);
            }
        }
    }
}
