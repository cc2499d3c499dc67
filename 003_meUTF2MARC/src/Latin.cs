using System.Collections;
using System.Text;

namespace meUTF2MARC {
    /// <summary>
    /// Returns strings because a precomposed letter becomes two characters, the accent code
    /// followed by the base letter.
    /// </summary>
    public class Latin {

        private Hashtable hashChars = new Hashtable(128);

        public Latin() {

            // Keys here must be unique; Hashtable.Add throws on a duplicate.
            hashChars.Add('¡', "Æ");   //inverted exclamation mark
            hashChars.Add('£', "\xb9");   //pound sign
            hashChars.Add('¨', "\xe8");   //umlaut
            hashChars.Add('©', "\xc3");   //copyright sign
            hashChars.Add('®', "\xaa");   //registered sign
            hashChars.Add('¯', "\xe5");   //macron
            hashChars.Add('°', "\xc0");   //degree sign
            hashChars.Add('±', "\xab");   //plus-minus sign
            hashChars.Add('´', "\xe2");   //acute
            hashChars.Add('·', "\xa8");   //middle dot
            hashChars.Add('¿', "\xc5");   //inverted question mark
            hashChars.Add('À', "\u00e1A");  //A withgrave
            hashChars.Add('Á', "\u00e2A");  //A withacute
            hashChars.Add('Â', "\u00e3A");  //A withcircumflex
            hashChars.Add('Ã', "\u00e4A");  //A withtilde
            hashChars.Add('Ä', "\u00e8A");  //A withumlaut
            hashChars.Add('Å', "\u00eaA");  //A withring
            // Ligatures, eth, thorn and slashed O are single codes with no base letter after them.
            hashChars.Add('Æ', "\xa5");   //AE ligature
            hashChars.Add('Ç', "\u00f0C");  //C withcedilla
            hashChars.Add('È', "\u00e1E");  //E withgrave
            hashChars.Add('É', "\u00e2E");  //E withacute
            hashChars.Add('Ê', "\u00e3E");  //E withcircumflex
            hashChars.Add('Ë', "\u00e8E");  //E umlaut
            hashChars.Add('Ì', "\xe1I");  //I withgrave
            hashChars.Add('Í', "\xe2I");  //I withacute
            hashChars.Add('Î', "\xe3I");  //I withcircumflex
            hashChars.Add('Ï', "\xe8I");  //I withumlaut
            hashChars.Add('Ð', "\xa3");   //eth, Icelandic
            hashChars.Add('Ñ', "\xe4N");  //N withtilde
            hashChars.Add('Ò', "\xe1O");  //O withgrave
            hashChars.Add('Ó', "\xe2O");  //O withacute
            hashChars.Add('Ô', "\xe3O");  //O withcircumflex
            hashChars.Add('Õ', "\xe4O");  //O withtilde
            hashChars.Add('Ö', "\xe8O");  //O withumlaut
            hashChars.Add('Ø', "\xa2");   //O withslash - upper case
            hashChars.Add('Ù', "\xe1U");  //U withgrave
            hashChars.Add('Ú', "\xe2U");  //U withacute
            hashChars.Add('Û', "\xe3U");  //U withcircumflex
            hashChars.Add('Ü', "\xe8U");  //U withumlaut
            hashChars.Add('Ý', "\xe2Y");  //Y withacute
            hashChars.Add('Þ', "\xa4");   //thorn, Icelandic
            hashChars.Add('ß', "\xc7");   //es-zed or sharp s
            hashChars.Add('à', "\u00e1a");  //a withgrave
            hashChars.Add('á', "\u00e2a");  //a withacute
            hashChars.Add('â', "\u00e3a");  //a withcircumflex
            hashChars.Add('ã', "\u00e4a");  //a withtilde
            hashChars.Add('ä', "\u00e8a");  //a withumlaut
            hashChars.Add('å', "\u00eaa");  //a withring
            hashChars.Add('æ', "\xb5");   //ae ligature
            hashChars.Add('ç', "\u00f0c");  //c withcedilla
            hashChars.Add('è', "\u00e1e");  //e withgrave
            hashChars.Add('é', "\u00e2e");  //e withacute
            hashChars.Add('ê', "\u00e3e");  //e withcircumflex
            hashChars.Add('ë', "\u00e8e");  //e withumlaut
            hashChars.Add('ì', "\xe1i");  //i withgrave
            hashChars.Add('í', "\xe2i");  //i withacute
            hashChars.Add('î', "\xe3i");  //i withcircumflex
            hashChars.Add('ï', "\xe8i");  //i withumlaut
            hashChars.Add('ð', "\xb3");   //eth, Icelandic
            hashChars.Add('ñ', "\xe4n");  //n withtilde
            hashChars.Add('ò', "\xe1o");  //o withgrave  
            hashChars.Add('ó', "\xe2o");  //o withacute
            hashChars.Add('ô', "\xe3o");  //o withcircumflex
            hashChars.Add('õ', "\xe4o");  //o withtilde
            hashChars.Add('ö', "\xe8o");  //o withumlaut
            hashChars.Add('ø', "\xb2");   //o withslash - lower case
            hashChars.Add('ù', "\xe1u");  //u withgrave
            hashChars.Add('ú', "\xe2u");  //u withacute
            hashChars.Add('û', "\xe3u");  //u withcircumflex
            hashChars.Add('ü', "\xe8u");  //u withumlaut
            hashChars.Add('ý', "\xe2y");  //y withacute
            hashChars.Add('þ', "\xb4");   //thorn, Icelandic
            hashChars.Add('ÿ', "\xe8y");  //y withumlaut

            // The value is the character that Windows-1252 decodes from byte 0x8E;
            // GetEncoding(1252) needs the code pages provider registered on .NET Standard.
            hashChars.Add('\u200C', Encoding.GetEncoding(1252).GetString(new byte[]{0x8e}));      //zero width non-joiner
        }
        
        /// <summary>
        /// Table entries are checked first, so mapped characters override the pass-through below.
        /// </summary>
        public bool Character_Lookup(char c, out string f) {

            if (hashChars.ContainsKey(c)) {
                f = (string)hashChars[c];
                return true;
            }

            // Any character below 128 without an entry is passed through as itself, so this lookup
            // never fails for ASCII.
            if (c < 128) {
                f = c.ToString();
                return true;
            }

            // Returns false with "\x0" only for non-ASCII characters that have no entry.
            f = "\x0";
            return false;            
        }
    }
}
