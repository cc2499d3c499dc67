/*
 * Reads the first line of a Datanorm file, works out its format from the line's length and fixed
 * markers, splits that header into named fields, and picks a line reader for the format.
 * SelectFileInteractiv chains these steps for the user dialog: ReadVSatz, then
 * GetVersionFromVSatz, then GetInfoFromVSatz. GetInfoFromVSatz works out the version again and
 * hands the line to one of the two split helpers. CreateReader repeats the header check without a
 * dialog and returns null for formats it has no reader for. No state is kept between calls.
 */
namespace CraftsStammDatanorm
{
    using craftsMgt;
    using System;
    using System.Text;

    class DatanormFileHelper
    {
        public static string SelectFileInteractiv()
        {
            // A null or empty name from the dialog skips every check and ends in the final return
            // null.
            string bsFileName = craftsMgt.craftsMgtTools.AskOpenFileName("*.*", "*");
            if (!string.IsNullOrEmpty(bsFileName))
            {
                string VSatz = ReadVSatz(bsFileName);
                int nFormat = GetVersionFromVSatz(VSatz);
                // Version 30 and 0 (unrecognised header) are rejected here. Only 40 and 50 reach
                // the confirmation, and these are the two formats CreateReader can build a reader
                // for.
                if (nFormat < 40)
                {
                    craftsMgt.craftsMgtTools.Confirm2("", "Diese Datei kann nicht verarbeitet werden.", VSatz);
                    return null;
                }
                else
                {
                    StringBuilder sb = new StringBuilder();
                    // The version here is 40 or 50, so GetInfoFromVSatz takes a split branch
                    // rather than its null default.
                    craftsMgt.craftsMgtTokenDictionary tokens = GetInfoFromVSatz(VSatz);
                    foreach (var key in tokens.Keys)
                    {
                        sb.AppendFormat("{0}: {1}\r\n", key, tokens[key]);
                    }
                    // The file name is returned only on a "Yes" answer. Any other answer falls
                    // through to null.
                    if (craftsMgt.craftsMgtTools.Confirm2("YesNo", "Datei zur Einlesung hinzufügen", sb.ToString()) == "Yes")
                    {
                        return bsFileName;
                    }
                }
            }
            return null;
        }

        public static string ReadVSatz(string bsFileName)
        {
            craftsMgt.craftsMgtTextFile textFile = new craftsMgt.craftsMgtTextFile();
            // The header is read with the same OEMCode setting that DatanormThread uses for the
            // full file, so the text matches what the readers later see.
            textFile.OEMCode = true;
            textFile.FileName = bsFileName;
            if (textFile.Open(false))
            {
                // Only the first line is read, and the file is closed right away. A file that
                // cannot be opened gives "", which CreateReader treats as no reader.
                string NextLine = textFile.NextLine;
                textFile.Close();
                return NextLine;
            }
            return "";
        }

        public static int GetVersionFromVSatz(string VSatz)
        {
            // A fixed-width header must be exactly 128 characters long, and its version sits at
            // zero-based offsets 123 and 124. "04" gives 40 and two blanks give 30. Any other pair
            // falls through to 0.
            if (VSatz.Length == 128 && VSatz.Substring(0, 2) == "V ")
            {   // Datanorm 3.0 / 4.0
                switch (VSatz.Substring(123, 2))
                {
                    case "04": return 40;  // Datanorm 4.0
                    case "  ": return 30;  // Datanorm 3.0
                }
            }
            else if (VSatz.Length > 20 && VSatz.Substring(0, 6) == "V;050;")  // Datanorm 5.0 (csv)
            {
                // The CSV form needs more than 20 characters and the literal prefix "V;050;". The
                // rest of the line is not checked.
                return 50;  // Datanorm 5.0
            }
            // 0 marks an unrecognised header. SelectFileInteractiv rejects it, and
            // GetInfoFromVSatz and CreateReader return null for it.
            return 0;
        }

        /// <summary>
        /// Reads a Vsatz (for version 3.0, 4.0 or 5.0) and returns extended info for this file as a token dictionary
        /// </summary>
        public static craftsMgtTokenDictionary GetInfoFromVSatz(string VSatz)
        {
            int nFormat = GetVersionFromVSatz(VSatz);
            switch (nFormat)
            {
                case 30:
                    // The widths add up to 1+1+6+40+40+40 = 128, so the whole header is consumed.
                    return SplitFixedLine(VSatz, "Satzart,1;Frei,1;Datum,6;Info1,40;Info2,40;Info3,40");
                case 40:
                    // The widths are 1+1+6+40+40+35+2+3 = 128. Version starts at offset
                    // 1+1+6+40+40+35 = 123, the same two characters GetVersionFromVSatz tested.
                    return SplitFixedLine(VSatz, "Satzart,1;Frei,1;Datum,6;Info1,40;Info2,40;Info3,35;Version,2;Waehrung,3");
                case 50:
                    // Fields are matched to these names by position after splitting on ';'.
                    return SplitVariableLine(VSatz, "Satzart;Version;Datenkennzeichen;Datum;Waehrung;Beschreibung;Copyright;Kuerzel;Name1;Name2;Name3;Strasse;Land;Plz;Ort");
                default:
                    return null;
            }
        }

        public static craftsMgtTokenDictionary SplitFixedLine(string bsData, string bsDescr)
        {
            craftsMgtTokenDictionary result = new craftsMgtTokenDictionary();
            // Each entry has the form "name,length", and fields follow each other from offset 0.
            // With "Satzart,1;Frei,1;Datum,6", Satzart is at 0, Frei at 1 and Datum at 2..7.
            // Substring throws if the widths run past the data. GetInfoFromVSatz passes only
            // 128-character lines with layouts that add up to 128.
            string[] desc = bsDescr.Split(';');
            int off = 0;
            foreach (string tok in desc)
            {
                string[] parts = tok.Split(',');
                string name = parts[0];
                int len = Int32.Parse(parts[1]);
                string value = bsData.Substring(off, len);
                result.Add(name, value);
                off += len;
            }
            return result;
        }
        
        public static craftsMgtTokenDictionary SplitVariableLine(string bsData, string bsDescr)
        {
            craftsMgtTokenDictionary result = new craftsMgtTokenDictionary();
            // The i-th value goes to the i-th name, and quotes are not handled. Names without a
            // value get "", and surplus values are dropped. "V;050;A" gives Satzart=V,
            // Version=050, Datenkennzeichen=A and "" for all later names.
            string[] data = bsData.Split(';');
            string[] desc = bsDescr.Split(';');
            int nOff = 0;
            int nLastPos = data.Length;
            foreach (string tok in desc)
            {
                string val = (nOff < nLastPos) ? data[nOff] : "";
                result.Add(tok, val);
                nOff++;
            }
            return result;
        }
        public static IDatanormFileReader CreateReader(string bsFileName)
        {
            IDatanormFileReader result = null;
            // The reader is chosen from the header alone and is not given the file name. An empty
            // header, version 30 or version 0 leaves result null.
            string VSatz = ReadVSatz(bsFileName);
            if (!string.IsNullOrEmpty(VSatz))
            {
                int Version = DatanormFileHelper.GetVersionFromVSatz(VSatz);
                switch (Version)
                {
                    case 40:
                        result = new Datanorm40Reader();
                        break;
                    case 50:
                        result = new Datanorm50Reader();
                        break;
                }
            }
            return result;
        }
    }
}
