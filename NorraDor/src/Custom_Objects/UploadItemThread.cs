using System;

namespace NorraDor.Custom_Objects
{
    /// <summary>
    /// Bundles what one upload worker needs into a single object: credentials, the target EWS
    /// folder, whether to track errors, an id string, the queued item and a batch size.
    /// </summary>
    public class UploadItemThread
    {
        private System.Net.NetworkCredential intncCredentials;
        public System.Net.NetworkCredential Credentials
        {
            get { return intncCredentials; }
            set { intncCredentials = value; }
        }
        private Microsoft.Exchange.WebServices.Data.Folder intewsFolder;
        public Microsoft.Exchange.WebServices.Data.Folder ewsFolder
        {
            get { return intewsFolder; }
            set { intewsFolder = value; }
        }
        private bool intTrackError;
        public bool TrackError
        {
            get { return intTrackError; }
            set { intTrackError = value; }
        }
        /// <summary>
        /// Inside this class the name Guid resolves to this string property, so the System.Guid
        /// type must be written out in full here.
        /// </summary>
        private string intGuid;
        public string Guid
        {
            get { return intGuid; }
            set { intGuid = value; }
        }
        private ImportQueueItem intQueuetItem;
        public ImportQueueItem QueuetItem
        {
            get { return intQueuetItem; }
            set { intQueuetItem = value; }
        }
        private int intBatchSize;
        public int BatchSize
        {
            get { return intBatchSize; }
            set { intBatchSize = value; }
        }
    }
}
