using System;

namespace NorraDor.Custom_Objects
{
    /// <summary>
    /// One flag per filter kind, matching those in crawlFilter.
    /// </summary>
    public class crawlFilterResult
    {
        public Boolean ReceivedTimeFilter { get; set; }
        public Boolean SubjectFitler { get; set; }
        public Boolean SizeFilter { get; set; }

    }
}
