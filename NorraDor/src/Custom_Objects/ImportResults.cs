/*
 * Holds the outcome of one import run: result and log text, plus counts of items processed, whole
 * minutes taken, oversize items and errors. Unlike the export result, it has no file name.
 */
namespace NorraDor.Custom_Objects
{
    public class ImportResults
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
        private int intTotalItemsProcessed;
        public int TotalItemsProcessed
        {
            get { return intTotalItemsProcessed; }
            set { intTotalItemsProcessed = value; }
        }
        private int intTotalMinutes;
        public int TotalMinutes
        {
            get { return intTotalMinutes; }
            set { intTotalMinutes = value; }
        }
        /// <summary>
        /// OverSizeCount is kept apart from ErrorCount, and nothing here adds one into the other,
        /// so a total of problem items needs both.
        /// </summary>
        private int intOverSizeCount;
        public int OverSizeCount
        {
            get { return intOverSizeCount; }
            set { intOverSizeCount = value; }
        }
        private int intErrorCount;
        public int ErrorCount
        {
            get { return intErrorCount; }
            set { intErrorCount = value; }
        }
    }
}
