using System;
using System.Collections.Generic;

namespace NorraDor
{
    /// <summary>
    /// A licence as read from a licence file by MainForm.GetLicence.
    /// </summary>
    public class CyleRiaLicense
    {
        public bool isValid { get; set; }
        public List<string> Domains { get; set; } = new List<string>();
        public int SeatCount { get; set; }
        public DateTime ValidStart { get; set; }
        public DateTime ValidEnd { get; set; }
        public DateTime ApplicationExpriy { get; set; }
    }
}
