namespace NorraDor.Custom_Objects
{
    using System;

    /// <summary>
    /// Identifies a source item in a PST by pstEntryId, for use during import.
    /// </summary>
    public class ImportItem
    {
        public Int32 MessageSize { get; set; }
        public String Subject { get; set; }
        public String pstEntryId { get; set; }
        public String ReceivedTime { get; set; }
        public Boolean SkipLargeSize { get; set; }
    }
}
