/*
 * Decodes HTML character references in a text string, reusing the cursor of XmlHtmlTextReader. The
 * constructor makes sure the shared entity table exists and loads the text. ToString then copies
 * characters through and replaces each '&…;' sequence with one character. Named references are
 * looked up in the table built from EntityDefs, and '#' references are read as decimal numbers or,
 * after "#x", as hexadecimal ones. Anything that cannot be resolved becomes '?'.
 */
using System.Collections.Generic;
using System.Text;

namespace alvoBex.Xml
{
    public class XmlHtmlTextNodeConverter: XmlHtmlTextReader
    {
        /// <summary>
        /// Returned for every reference that cannot be resolved.
        /// </summary>
        const char Unresolved = '?';
        /// <summary>
        /// Shared by all instances and filled by InitEntities on first construction.
        /// </summary>
        static Dictionary<string, char> Entities = null;
        /// <summary>
        /// Each entry has the form "name=decimal code", which InitEntities splits at '='.
        /// </summary>
        static readonly string[] EntityDefs = 
        {
            "nbsp=160","iexcl=161","cent=162","pound=163","curren=164","yen=165","brvbar=166","sect=167","uml=168","copy=169","ordf=170","laquo=171","not=172","shy=173","reg=174","macr=175","deg=176","plusmn=177","sup2=178","sup3=179","acute=180","micro=181","para=182","middot=183","cedil=184","sup1=185","ordm=186","raquo=187","frac14=188","frac12=189","frac34=190","iquest=191",
            "Agrave=192","Aacute=193","Acirc=194","Atilde=195","Auml=196","Aring=197","AElig=198","Ccedil=199","Egrave=200","Eacute=201","Ecirc=202","Euml=203","Igrave=204","Iacute=205","Icirc=206","Iuml=207","ETH=208","Ntilde=209","Ograve=210","Oacute=211","Ocirc=212","Otilde=213","Ouml=214","times=215","Oslash=216","Ugrave=217","Uacute=218","Ucirc=219","Uuml=220","Yacute=221","THORN=222","szlig=223",
            "agrave=224","aacute=225","acirc=226","atilde=227","auml=228","aring=229","aelig=230","ccedil=231","egrave=232","eacute=233","ecirc=234","euml=235","igrave=236","iacute=237","icirc=238","iuml=239","eth=240","ntilde=241","ograve=242","oacute=243","ocirc=244","otilde=245","ouml=246","divide=247","oslash=248","ugrave=249","uacute=250","ucirc=251","uuml=252","yacute=253","thorn=254","yuml=255",
            "quot=34","amp=38","lt=60","gt=62","OElig=338","oelig=339","Scaron=352","scaron=353","Yuml=376","circ=710","tilde=732","ensp=8194","emsp=8195","thinsp=8201","zwnj=8204","zwj=8205","lrm=8206","rlm=8207","ndash=8211","mdash=8212","lsquo=8216","rsquo=8217","sbquo=8218","ldquo=8220","rdquo=8221","bdquo=8222","dagger=8224","Dagger=8225","permil=8240","lsaquo=8249","rsaquo=8250","euro=8364",
            "fnof=402","Alpha=913","Beta=914","Gamma=915","Delta=916","Epsilon=917","Zeta=918","Eta=919","Theta=920","Iota=921","Kappa=922","Lambda=923","Mu=924","Nu=925","Xi=926","Omicron=927","Pi=928","Rho=929","Sigma=931","Tau=932","Upsilon=933","Phi=934","Chi=935","Psi=936","Omega=937",
            "alpha=945","beta=946","gamma=947","delta=948","epsilon=949","zeta=950","eta=951","theta=952","iota=953","kappa=954","lambda=955","mu=956","nu=957","xi=958","omicron=959","pi=960","rho=961","sigmaf=962","sigma=963","tau=964","upsilon=965","phi=966","chi=967","psi=968","omega=969","thetasym=977","upsih=978","piv=982",
            "bull=8226","hellip=8230","prime=8242","Prime=8243","oline=8254","frasl=8260","weierp=8472","image=8465","real=8476","trade=8482","alefsym=8501","larr=8592","uarr=8593","rarr=8594","darr=8595","harr=8596","crarr=8629","lArr=8656","uArr=8657","rArr=8658","dArr=8659","hArr=8660","forall=8704","part=8706","exist=8707","empty=8709","nabla=8711","isin=8712","notin=8713","ni=8715",
            "prod=8719","sum=8721","minus=8722","lowast=8727","radic=8730","prop=8733","infin=8734","ang=8736","and=8743","or=8744","cap=8745","cup=8746","int=8747","there4=8756","sim=8764","cong=8773","asymp=8776","ne=8800","equiv=8801","le=8804","ge=8805","sub=8834","sup=8835","nsub=8836","sube=8838","supe=8839","oplus=8853","otimes=8855","perp=8869","sdot=8901","lceil=8968","rceil=8969","lfloor=8970","rfloor=8971",
            "lang=9001","rang=9002","loz=9674","spades=9824","clubs=9827","hearts=9829","diams=9830"
        };

        public XmlHtmlTextNodeConverter(string bsHtml)
        {
            InitEntities();
            SourceText = bsHtml;
        }

        /// <summary>
        /// Consumes the cursor, so a second call on the same instance returns an empty string.
        /// </summary>
        public override string ToString()  
        {
            var result = new StringBuilder();

            while (PeekChar() != 0)
            {
                var cur = GetChar();
                if (cur != '&' )
                    result.Append(cur);
                else
                    result.Append(ParseEntity());
            }

            return result.ToString();
        }

        /// <summary>
        /// Reads the name after '&amp;' up to ';' and lowercases it before resolving. A '&amp;'
        /// with no later ';' consumes the rest of the text and yields a single '?', e.g. "a &amp;
        /// b" becomes "a ?".
        /// </summary>
        char ParseEntity()
        {
            var entity = new StringBuilder();

            while (PeekChar() != 0)
            {
                var cur = GetChar();
                if (cur == ';' )
                    return ResolveEntity(entity.ToString().ToLowerInvariant());

                entity.Append(cur);
            }

            return Unresolved;
        }

        /// <summary>
        /// Names shorter than two characters, such as those from "&amp;;" or "&amp;#;", resolve to
        /// '?'. Example: "&amp;#x41;" gives "#x41", which goes to ResolveHex("41"); "&amp;#65;"
        /// goes to ResolveInt("65").
        /// </summary>
        char ResolveEntity(string bsName)  
        {
            if (bsName.Length < 2)
                return Unresolved;
            if (bsName[0] != '#')
                return !Entities.ContainsKey(bsName) ? Unresolved : Entities[bsName];
            if (bsName[1] == 'x')
                return ResolveHex(bsName.Substring(2));
            return ResolveInt(bsName.Substring(1));
        }

        /// <summary>
        /// Accumulates base-10 digits, e.g. "65" gives 6*10+5 = 65. Any non-digit turns the whole
        /// reference into '?'.
        /// </summary>
        char ResolveInt(string bsText)  {

            int n = 0;
            foreach (var cur in bsText)
            {
                if (cur < '0' || cur > '9')
                    return Unresolved;
                n *= 10;
                n += cur - '0';
            }

            // Only codes 1 through 0x7fff (32767) are returned; anything else gives '?'.
            if (n <= 0 || n > 0x7fff)
                return Unresolved;

            return (char)n;
        }

        /// <summary>
        /// Base-16 accumulation, e.g. "41" gives 4*16+1 = 65 and "ff" gives 15*16+15 = 255. Only
        /// lowercase a–f are accepted, which also covers uppercase input because ParseEntity
        /// lowercased the name.
        /// </summary>
        char ResolveHex(string bsText)  
        {
            int n = 0;
            foreach (var cur in bsText)
            {
                if (cur >= '0' && cur <= '9')
                {
                    n *= 16;
                    n += cur - '0';
                }
                else if (cur >= 'a' && cur <= 'f')
                {
                    n *= 16;
                    n += 10 + cur - 'a';
                }
                else
                    return Unresolved;
            }

            if (n <= 0 || n > 0x7fff)
                return Unresolved;

            return (char)n;
        }

        /// <summary>
        /// Runs on each construction but builds the table only while it is still null. Entries that
        /// do not split into exactly two parts are skipped, and int.Parse throws on a non-numeric
        /// code.
        /// </summary>
        static void InitEntities()
        {
            if (Entities != null)
                return;
            Entities = new Dictionary<string, char>();
            foreach (var def in EntityDefs)
            {
                var tmp = def.Split('=');
                if (tmp.Length == 2)
                    Entities.Add(tmp[0], (char)int.Parse(tmp[1]));
            }
        }
    }


}
