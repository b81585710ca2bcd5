namespace NorraDor.Custom_Objects
{
    /// <summary>
    /// A pending upload, keyed by the item's PST entry id, with the EWS proxy upload type to use.
    /// </summary>
    public class UploadItem
    {
        private string intPSTEntryid = null;
        private string intSubject = null;
        private NorraDor.EWSProxy.UploadItemType intUploadItemType;

        public string PSTEntryid
        {
            get
            {
                return intPSTEntryid;
            }

            set
            {
                intPSTEntryid = value;
            }
        }

        public string Subject
        {
            get
            {
                return intSubject;
            }

            set
            {
                intSubject = value;
            }
        }

        public NorraDor.EWSProxy.UploadItemType UploadItemType
        {
            get
            {
                return intUploadItemType;
            }

            set
            {
                intUploadItemType = value;
            }
        }
    }
}
