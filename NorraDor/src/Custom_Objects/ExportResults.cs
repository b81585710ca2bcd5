/*
 * Holds the outcome of one export run: result and log text, the output file name, and counts of
 * items processed, whole minutes taken and errors.
 */
namespace NorraDor.Custom_Objects
{
    public class ExportResults
    {
        private string intResult;
        public string Result
        {
            get { return intResult; }
            set { intResult = value; }
        }
        private string intLog;
        public string Log
        {
            get { return intLog; }
            set { intLog = value; }
        }
        private string intFileName;
        public string FileName
        {
            get { return intFileName; }
            set { intFileName = value; }
        }
        private int intTotalItemsProcessed;
        public int TotalItemsProcessed
        {
            get { return intTotalItemsProcessed; }
            set { intTotalItemsProcessed = value; }
        }
        /// <summary>
        /// TotalMinutes is an int, so whoever sets it must drop or round any part-minute.
        /// </summary>
        private int intTotalMinutes;
        public int TotalMinutes
        {
            get { return intTotalMinutes; }
            set { intTotalMinutes = value; }
        }
        private int intErrorCount;
        public int ErrorCount
        {
            get { return intErrorCount; }
            set { intErrorCount = value; }
        }
    }
}
