namespace melinked_data
{
    public static class KnownValues
    {
        /// <summary>
        /// Search the entire VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_ALL_VIAF = "";

        /// <summary>
        /// Search the National Library of Australia VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_AUSTRALIA = "nla";

        /// <summary>
        /// Search the Flemish Community(Belgium) VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_BELGIUM_FLEMISH = "vlacc";

        /// <summary>
        /// Search the Library and Archives Canada VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_CANADA = "lac";

        /// <summary>
        /// Search the Biblioteca de Catalunya VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_CATALUNYA = "bnc";

        /// <summary>
        /// Search the National and University Library, Zagreb (Croatia) VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_CROATIA = "nsk";

        /// <summary>
        /// Search the Czech National Library VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_CZECH = "nkc";

        /// <summary>
        /// Search the Danish Bibliographic Center VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_DENMARK = "dbc";

        /// <summary>
        /// Search the Bibliotheca Alexandrina(Egypt) VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_EGYPT = "egaxa";

        /// <summary>
        /// Search the BnF (France) VIAF file 
        /// </summary>
        public static readonly string VIAF_INDEX_FRANCE_BFN = "bnf";

        /// <summary>
        /// Search the SUDOC (France) VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_FRANCE_SUDOC = "sudoc";

        /// <summary>
        /// Search the German National Library VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_GERMANY = "dnb";

        /// <summary>
        /// Search the Getty Union List of Artist Names VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_GETTY_ULAN = "jpg";

        /// <summary>
        /// Search the Biblioteca de Catalunya and Biblioteca Nacional de España VIAF files
        /// </summary>
        public static readonly string VIAF_INDEX_HISPANICA = "bnc+bne";

        /// <summary>
        /// Search the National Széchenyi Library (Hungary) VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_HUNGARY = "nszl";

        /// <summary>
        /// Search ISNI-registered parties in the VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_ISNI = "isni";

        /// <summary>
        /// Search the National Diet Library (Japan) VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_JAPAN_NDL = "ndl";

        /// <summary>
        /// Search the National Library of Israel VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_ISRAEL = "nli";

        /// <summary>
        /// Search the Italian SBN file
        /// </summary>
        public static readonly string VIAF_INDEX_ITALY = "iccu";

        /// <summary>
        /// Search the Latvian National Library VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_LATVIA = "LNB";

        /// <summary>
        /// Search the Lebanon National Library VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_LEBANNON = "LNL";

        /// <summary>
        /// Search the Library of Congress (NACO participants) VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_LC_NACO = "lc";

        /// <summary>
        /// Search the Nederlands(Netherlands) VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_NETHERLANDS = "nta";

        /// <summary>
        /// Search the Norway(Bibsys) VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_NORWAY = "bibsys";

        /// <summary>
        /// Search the Tufts University VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_PERSEUS = "perseus";

        /// <summary>
        /// Search the Polish National Library VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_POLAND_NATIONAL_LIBRARY = "nlp";

        /// <summary>
        /// Search the Nukat(Poland) VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_POLAND_NUKAT = "nukat";

        /// <summary>
        /// Search the National Library of Portugal VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_PORTUGAL = "ptbnp";

        /// <summary>
        /// Search the National Library Board, Singapore VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_SINGAPORE = "nlb";

        /// <summary>
        /// Search the. Biblioteca Nacional de España (Spain) VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_SPAIN = "bne";

        /// <summary>
        /// Search the Sweden(LIBRIS) VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_SWEDEN = "selibr";

        /// <summary>
        /// Search the Swiss National Library VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_SWISS_NATIONAL_LIBRARY = "swnl";

        /// <summary>
        /// Search the Syriac Academic Library(USA) VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_SYRIAC = "srp";

        /// <summary>
        /// Search the RERO (Réseau des Bibliothèeques Romandes) VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_SWISS_RERO = "rero";

        /// <summary>
        /// Search the. Russian State Library VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_RUSSIA = "rsl";

        /// <summary>
        /// Search the. Vatican Library VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_VATICAN = "bav";

        /// <summary>
        /// Search Wikipedia Persons VIAF file
        /// </summary>
        public static readonly string VIAF_INDEX_WIKIPEDIA = "wkp";

        /// <summary>
        /// Search the xA data
        /// </summary>
        public static readonly string VIAF_INDEX_XA = "xa";

        /// <summary>
        /// Search the xR data
        /// </summary>
        public static readonly string VIAF_INDEX_XR = "xr";
    }
}
