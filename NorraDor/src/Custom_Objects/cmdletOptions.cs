/*
 * Groups options passed to the cmdlets: MAPI upload, a pipe handle string, a filter string, direct
 * discovery and reuse of an existing PST, each readable and writable with no checks.
 */
namespace NorraDor.Custom_Objects
{
    public class cmdletOptions
    {
        private bool intMAPIUpload;
        public bool MAPIUpload
        {
            get { return intMAPIUpload; }
            set { intMAPIUpload = value; }
        }
        private string intPipeHandle;
        public string PipeHandle
        {
            get { return intPipeHandle; }
            set { intPipeHandle = value; }
        }
        /// <summary>
        /// FilterString is the only member that starts as a string rather than null, so reading its
        /// Length before any assignment does not throw.
        /// </summary>
        private string intFilterString = "";
        public string FilterString
        {
            get { return intFilterString; }
            set { intFilterString = value; }
        }
        private bool intDirectDiscover;
        public bool DirectDiscover
        {
            get { return intDirectDiscover; }
            set { intDirectDiscover = value; }
        }
        private bool intUseExistingPST;
        public bool UseExistingPST
        {
            get { return intUseExistingPST; }
            set { intUseExistingPST = value; }
        }
    }
}
