namespace NorraDor.Custom_Objects
{
    using System;

    /// <summary>
    /// Links an address to an SMTP address and a received date. RecievedDate defaults to
    /// DateTime.MinValue.
    /// </summary>
    public class AddressItem
    {
        private String intexAddress;
        private String intSMTPAddress;
        private DateTime intRecievedDate;

        public String exAddress
        {
            get
            {
                return this.intexAddress;
            }

            set
            {
                this.intexAddress = value;
            }
        }

        public String SMTPAddress
        {
            get
            {
                return this.intSMTPAddress;
            }

            set
            {
                this.intSMTPAddress = value;
            }
        }

        public DateTime RecievedDate
        {
            get
            {
                return this.intRecievedDate;
            }

            set
            {
                this.intRecievedDate = value;
            }
        }
    }
}
