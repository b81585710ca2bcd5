namespace NorraDor.Custom_Objects
{
    /// <summary>
    /// Pairs a folder id with an upload folder value. Both are null until set.
    /// </summary>
    public class LargeUpload
    {
        private string intFolderId = null;
        private string intExUploadFolder = null;

        public string FolderId
        {
            get
            {
                return intFolderId;
            }

            set
            {
                intFolderId = value;
            }
        }

        public string ExUploadFolder
        {
            get
            {
                return intExUploadFolder;
            }

            set
            {
                intExUploadFolder = value;
            }
        }
    }
}
