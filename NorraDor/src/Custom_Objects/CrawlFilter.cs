namespace NorraDor.Custom_Objects
{
    using System;

    /// <summary>
    /// Filter settings for crawling items, covering the received-time range, subject text and size,
    /// each switched on by its own flag.
    /// </summary>
    public class crawlFilter
    {
        public Boolean ReceivedTimeFilter { get; set; }

        public Boolean SubjectFitler { get; set; }

        public Boolean SubjectContains { get; set; }

        public Boolean SizeFilter { get; set; }

        public SizeCheckType SizeCheckType { get; set; }

        public System.DateTime LowDateTime { get; set; }

        public System.DateTime HighDateTime { get; set; }

        public String Subject { get; set; }

        public decimal Size { get; set; }
    }
}
