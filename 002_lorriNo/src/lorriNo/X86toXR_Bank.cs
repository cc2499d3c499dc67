/*
 * One bank account entry of an address. Every field starts as an empty string, so callers can Trim
 * it without checking for null.
 */
using System.Runtime.InteropServices;

namespace lorriNo
{
    [ComVisible(true)]

    public class X86toXR_Bank
    {
        public string LblBank { set; get; }
        public string BIC { set; get; }
        public string IBAN { set; get; }

        public X86toXR_Bank()
        {
            LblBank = "";
            BIC = "";
            IBAN = "";
        }
    }
}
