namespace craftsMgt.Database
{
    using System;
    using System.Collections.Generic;
    using saRecordLib;

    /// <summary>
    /// The work of the database procedures dbo.itcproc_Datanorm_* that the Datanorm import calls
    /// (SqlCsvReader), done on the tables of the crafts database: articles (Stammpositionen), their
    /// accessories (Kleinteile), metal surcharges (NeZuschlaege), services (Leistungen), dimension
    /// texts and long texts. Parameters are the procedures' @P_ values by name.
    /// </summary>
    public static class DatanormProcedures
    {
        delegate void Procedure(ClassicDatabase db, Dictionary<string, string> p);

        static readonly Dictionary<string, Procedure> s_Procedures = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase)
        {
            { "itcproc_Datanorm_A", Datanorm_A },
            { "itcproc_Datanorm_B", Datanorm_B },
            { "itcproc_Datanorm_P", Datanorm_P },
            { "itcproc_Datanorm_C_Montage", Datanorm_C_Montage },
            { "itcproc_Datanorm_Z_Ne", Datanorm_Z_Ne },
            { "itcproc_Datanorm_J_Zubehoer", Datanorm_J_Zubehoer },
            { "itcproc_Datanorm_J", Datanorm_J },
            { "itcproc_Datanorm_D_Del", (db, p) => DeleteKeyRange(db.Dimensionstexte(), K(p, "Lkz", 2) + K(p, "Artnr", 18)) },
            { "itcproc_Datanorm_D", Datanorm_D },
            { "itcproc_Datanorm_T_Del", (db, p) => DeleteKeyRange(db.Langtextzeilen(), K(p, "Art", 2) + K(p, "Lkz", 2) + K(p, "Artnr", 18)) },
            { "itcproc_Datanorm_T", Datanorm_T },
        };

        /// <summary>
        /// Runs the procedure; false when there is no procedure of that name.
        /// </summary>
        public static bool Execute(ClassicDatabase db, string bsName, Dictionary<string, string> p)
        {
            Procedure proc;
            if (!s_Procedures.TryGetValue(bsName, out proc)) return false;
            proc(db, p);
            return true;
        }

        static string S(Dictionary<string, string> p, string bsName)
        {
            string bsValue;
            return p.TryGetValue(bsName, out bsValue) ? bsValue : "";
        }
        static string K(Dictionary<string, string> p, string bsName, int nLen) { return craftsMgtTools.KeyStr(S(p, bsName), nLen); }
        static int I(Dictionary<string, string> p, string bsName) { return craftsMgtTools.StringToInt(S(p, bsName)); }
        static double D(Dictionary<string, string> p, string bsName) { return craftsMgtTools.StringToDouble(S(p, bsName)); }
        static bool B(Dictionary<string, string> p, string bsName) { return craftsMgtTools.StringToBool(S(p, bsName)); }

        /// <summary>
        /// Deletes every row whose key 0 starts with bsKey.
        /// </summary>
        public static void DeleteKeyRange(IsaRecord rec, string bsKey)
        {
            rec.CurrentKey = 0;
            while (rec.FindFirst(bsKey, bsKey.Length))
                rec.Delete();
        }

        /// <summary>
        /// The article Lkz/Artnr; a new one (Recno 0, initialised, key set) when it is missing.
        /// </summary>
        static CStammpositionen Article(ClassicDatabase db, Dictionary<string, string> p)
        {
            var art = db.Stammpositionen();
            art.CurrentKey = 0;
            if (!art.FindFirst(K(p, "Lkz", 2) + K(p, "Artnr", 18), 20))
            {
                art.Init();
                art.m_LKZ = S(p, "Lkz");
                art.m_ARTNR = S(p, "Artnr");
            }
            return art;
        }

        static void Save(IsaRecord rec)
        {
            if (rec.Recno != 0) rec.Update();
            else rec.Insert();
        }

        /// <summary>
        /// Article record: L deletes the article, X renumbers it to Ktxt1, N and A store it. The price
        /// is the gross price unless Preiskz is 2 (net); with ChgVkm2 it is also the second sales price.
        /// </summary>
        static void Datanorm_A(ClassicDatabase db, Dictionary<string, string> p)
        {
            var art = Article(db, p);
            switch (S(p, "Vkz"))
            {
                case "L":
                    if (art.Recno != 0) art.Delete();
                    return;
                case "X":
                    if (art.Recno != 0) { art.m_ARTNR = S(p, "Ktxt1"); art.Update(); }
                    return;
            }
            art.m_KZDRK1 = I(p, "KzDrk1");
            art.m_BEZ1 = S(p, "Ktxt1");
            art.m_BEZ2 = S(p, "Ktxt2");
            art.m_PREISKZ = S(p, "Preiskz");
            art.m_PE = I(p, "PE");
            art.m_EINHEIT = I(p, "ME");
            if (S(p, "Preiskz") == "2") art.m_NETTOEK = D(p, "Preis");
            else art.m_BRUTTOEK = D(p, "Preis");
            if (B(p, "ChgVkm2")) art.m_VK2 = D(p, "Preis");
            art.m_RABGRU = S(p, "Rabgru");
            art.m_HWGRU = S(p, "HWgru");
            art.m_TEXTNR = S(p, "TextNr");
            Save(art);
        }

        /// <summary>
        /// Matchcode record: search word and EAN only where the supplier allows it (ChgSuchen, ChgEAN).
        /// </summary>
        static void Datanorm_B(ClassicDatabase db, Dictionary<string, string> p)
        {
            var art = Article(db, p);
            if (B(p, "ChgSuchen")) art.m_SUCHEN = S(p, "Matchcode");
            art.m_BSTNR = S(p, "Bstnr");
            art.m_KATALOGSEI = S(p, "Katalogseite");
            art.m_MERKMAL = I(p, "CuMerker");
            art.m_CUBASIS = I(p, "CuBasispreis");
            art.m_GEWICHT = D(p, "CuGewicht");
            if (B(p, "ChgEAN")) art.m_EANCODE = S(p, "EANcode");
            art.m_ANBINDENR = S(p, "AnbindeNr");
            if (S(p, "Warengruppe") != "") art.m_WARGRU = S(p, "Warengruppe");
            art.m_KOSTENART = S(p, "Kostenart");
            art.m_VPE = I(p, "VPE");
            Save(art);
        }

        /// <summary>
        /// Price record of an existing article: price kind 1 gross, 2 net; discounts whose kind is
        /// known (not -1).
        /// </summary>
        static void Datanorm_P(ClassicDatabase db, Dictionary<string, string> p)
        {
            var art = Article(db, p);
            if (art.Recno == 0) return;
            switch (I(p, "Preiskz"))
            {
                case 1:
                    art.m_BRUTTOEK = D(p, "Preis");
                    if (B(p, "ChgVkm2")) art.m_VK2 = D(p, "Preis");
                    break;
                case 2:
                    art.m_NETTOEK = D(p, "Preis");
                    break;
            }
            if (I(p, "Rabkz1") >= 0) art.m_RABATT1 = D(p, "Rabatt1");
            if (I(p, "Rabkz2") >= 0) art.m_RABATT2 = D(p, "Rabatt2");
            art.Update();
        }

        static void Datanorm_C_Montage(ClassicDatabase db, Dictionary<string, string> p)
        {
            var art = Article(db, p);
            if (art.Recno == 0) return;
            art.m_ZEIT = D(p, "Minuten");
            art.Update();
        }

        static void Datanorm_Z_Ne(ClassicDatabase db, Dictionary<string, string> p)
        {
            var ne = db.NeZuschlaege();
            ne.CurrentKey = 0;
            if (!ne.FindFirst(K(p, "Lkz", 2) + K(p, "Artnr", 18) + K(p, "Art", 2), 22))
            {
                ne.Init();
                ne.m_LKZ = S(p, "Lkz");
                ne.m_ARTNR = S(p, "Artnr");
                ne.m_NEKZ = S(p, "Art");
            }
            ne.m_JEMENGE = D(p, "JeMenge");
            ne.m_BASISPREIS = D(p, "BasisPreis");
            ne.m_KGJEBASIS = D(p, "KgJeBasis");
            ne.m_KGNE = D(p, "KgNe");
            Save(ne);
        }

        static void Datanorm_J_Zubehoer(ClassicDatabase db, Dictionary<string, string> p)
        {
            var kt = db.Kleinteile();
            kt.CurrentKey = 0;
            if (!kt.FindFirst(K(p, "Lkz", 2) + K(p, "Artnr", 18) + K(p, "LfdNr", 2), 22))
            {
                kt.Init();
                kt.m_LKZ = S(p, "Lkz");
                kt.m_ARTNR = S(p, "Artnr");
                kt.m_LFDNR = S(p, "LfdNr");
            }
            kt.m_REFLKZ = S(p, "RefLkz");
            kt.m_REFARTNR = S(p, "RefArtnr");
            kt.m_REFMENGE = D(p, "RefMenge");
            Save(kt);
        }

        /// <summary>
        /// Service record: L deletes the service with all its lines, otherwise the line is stored.
        /// </summary>
        static void Datanorm_J(ClassicDatabase db, Dictionary<string, string> p)
        {
            var ls = db.Leistungen();
            if (S(p, "Vkz") == "L")
            {
                DeleteKeyRange(ls, K(p, "PktNr", 20));
                return;
            }
            ls.CurrentKey = 0;
            if (!ls.FindFirst(K(p, "PktNr", 20) + K(p, "LfdNr", 3), 23))
            {
                ls.Init();
                ls.m_PKTNR = S(p, "PktNr");
                ls.m_LFDNR = S(p, "LfdNr");
            }
            ls.m_SUCHEN = S(p, "Suchen");
            ls.m_TXT1 = S(p, "Txt1");
            ls.m_ARTLKZ = S(p, "ArtLkz");
            ls.m_ARTNR = S(p, "ArtNr");
            ls.m_AUFWAND = D(p, "Aufwand");
            Save(ls);
        }

        static void Datanorm_D(ClassicDatabase db, Dictionary<string, string> p)
        {
            var dt = db.Dimensionstexte();
            dt.Init();
            dt.m_LKZ = S(p, "Lkz");
            dt.m_ARTNR = S(p, "Artnr");
            dt.m_ZEILE = I(p, "Zeile");
            dt.m_KENNUNG = S(p, "Kennung");
            dt.m_TEXTNR = S(p, "TextNr");
            dt.m_TEXTZEILE = S(p, "Text");
            dt.Insert();
        }

        static void Datanorm_T(ClassicDatabase db, Dictionary<string, string> p)
        {
            var lt = db.Langtextzeilen();
            lt.Init();
            lt.m_ART = S(p, "Art");
            lt.m_LKZ = S(p, "Lkz");
            lt.m_ARTNR = S(p, "Artnr");
            lt.m_ZEILE = I(p, "Zeile");
            lt.m_ABSATZ = I(p, "Absatz");
            lt.m_DATEN = S(p, "Text");
            lt.Insert();
        }
    }
}
