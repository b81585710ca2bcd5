namespace NorraDor.Custom_Objects
{
    /// <summary>
    /// Mailbox summary. Sizes start at 0 and strings at null, MAPIEnabled defaults to true, and
    /// ArchiveEnabled and Hidden default to false.
    /// </summary>
    public class GMMailbox
    {
        private long intMailboxSize = 0;
        private long intArchiveSize = 0;
        private string intDisplayName = null;
        private string intPrimarySMTPAddress = null;

        public string DisplayName
        {
            get { return intDisplayName; }
            set { intDisplayName = value; }
        }

        public string PrimarySMTPAddress
        {
            get { return intPrimarySMTPAddress; }
            set { intPrimarySMTPAddress = value; }
        }

        private string intExchangeGuid = null;
        private bool intMAPIEnabled = true;

        public string ExchangeGuid
        {
            get { return intExchangeGuid; }
            set { intExchangeGuid = value; }
        }

        private string intOnMicrosoftAddress = null;

        public string OnMicrosoftAddress
        {
            get { return intOnMicrosoftAddress; }
            set { intOnMicrosoftAddress = value; }
        }

        public long MailboxSize
        {
            get { return intMailboxSize; }
            set { intMailboxSize = value; }
        }

        public long ArchiveSize
        {
            get { return intArchiveSize; }
            set { intArchiveSize = value; }
        }

        public bool MAPIEnabled
        {
            get { return intMAPIEnabled; }
            set { intMAPIEnabled = value; }
        }

        private bool intArchiveEnabled = false;

        public bool ArchiveEnabled
        {
            get { return intArchiveEnabled; }
            set { intArchiveEnabled = value; }
        }

        private bool intHidden = false;

        public bool Hidden
        {
            get { return intHidden; }
            set { intHidden = value; }
        }

        public long msExchVersion { get; set; }
    }
}
