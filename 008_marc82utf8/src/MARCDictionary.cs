/*
 * Converts a MARC-8 string, carried one byte per character, to Unicode text with CharacterFactory.
 * The result is returned unchanged while UTFNormalize is FormD and is normalized to any other form
 * that is set.
 */
using System;
using System.Text;

namespace marc82utf8
{
    public class MARCDictionary
    {
        private NormalizationForm pUTFNormalize = NormalizationForm.FormD;

        public MARCDictionary()
        {
            // Makes code page 1252 available on runtimes that ship it only through this provider;
            // the char-set lookups use the same code page.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// MARC8 to Unicode characters As
        ///  iso8859_1 or cp1252 or ms1252
        /// </summary>
        public string MARC8UTF8(string s)
        {
            CharacterFactory oCharFactory = new CharacterFactory();
            string retUTF8;

            // Each input character is turned back into its one byte via code page 1252 before
            // conversion.
            retUTF8 = oCharFactory.MARC8toUTF8(Encoding.GetEncoding(1252).GetBytes(s));
            string retVal;
            if (UTFNormalize != NormalizationForm.FormD)
            {
                try
                {
                    retVal = retUTF8.Normalize(UTFNormalize);
                }
                catch
                {
                    // If Normalize throws, the unnormalized text is returned instead.
                    retVal = retUTF8;
                }
            }
            else
            {
                return retUTF8;
            }


            return retVal;
        }

        public NormalizationForm UTFNormalize
        {
            get
            {
                return this.pUTFNormalize;
            }
            set
            {
                this.pUTFNormalize = value;
            }
        }
    }
}
