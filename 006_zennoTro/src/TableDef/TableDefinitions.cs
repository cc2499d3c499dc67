/*
 * Parses comma-separated field and key descriptions into table metadata, then turns that metadata
 * into type names, code-generation fragments and SQL Server script text. Each field's one-letter
 * type code selects its SQL column type, parameter expressions, C# type, csv helper names and
 * fox-style type strings. A key description names fields that must already be in a field
 * dictionary. From it the key builds index DDL, ORDER BY clauses and navigation stored procedures
 * over table ut_<alias>. Scripts are returned as text with GO batch separators, and nothing is
 * executed here.
 */
using System;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using Microsoft.Win32;

namespace zennoTro.TableDef
{
    public class TableDefinition_Field
    {
        #region property - internal

        public string FieldName { get; set; }
        public string FieldType { get; set; }
        public int FieldLen { get; set; }
        public int FieldDec { get; set; }
        public string FieldPrompt { get; set; }
        /// <summary>
        /// Not set by the constructor; it keeps 0 until assigned elsewhere in the assembly.
        /// </summary>
        internal int Offset { get; set; }

        #endregion

        #region property - sql

        /// <summary>
        /// Maps the type code to a column type. N with 0 decimals becomes integer, and N with
        /// decimals becomes float. D becomes datetime, L becomes tinyint, and lowercase c becomes
        /// varchar(len). Every other code, including C and u, becomes char(len). Example: a field
        /// "P,N,10,2" gives float, and "NAME,C,30" gives char(30).
        /// </summary>
        public string sqlFieldType
        { get
            {
                switch (FieldType)
                {
                    case "N": if (FieldDec == 0) return "integer";
                              else return "float";
                    case "D": return "datetime";
                    case "L": return "tinyint";
                    case "c": return "varchar(" + FieldLen.ToString() + ")";
                    default: return "char(" + FieldLen.ToString() + ")";
                }
            }
        }
        /// <summary>
        /// Column default literal: 0 for N and L, and a fixed 1900-01-01 datetime for D, converted
        /// with ODBC style 120. Every other type gets an empty string literal.
        /// </summary>
        public string sqlFieldDefault
        {
            get
            {
                switch (FieldType)
                {
                    case "N": return "0";
                    case "D": return "CONVERT(datetime,'1900-01-01',120)";
                    case "L": return "0";
                    default: return "''";
                }
            }
        }
        public string sqlParamDef { get { return "@Param_" + FieldName + " " + sqlFieldType; } }
        /// <summary>
        /// Declares the same parameter name as varchar of the field length, whatever the type. It
        /// pairs with sqlParamValue2, which converts the text back through dbo.itcfunc_ functions.
        /// </summary>
        public string sqlParamDef2 { get { return "@Param_" + FieldName + " varchar(" + FieldLen.ToString() + ")"; } }
        /// <summary>
        /// Value expression for a parameter typed by sqlParamDef. The character types C and c are
        /// right-trimmed, u is also uppercased, and any other type is used as is.
        /// </summary>
        public string sqlParamValue 
        {
            get
            {
                switch (FieldType)
                {
                    case "C": return "RTRIM(@Param_" + FieldName + ")";
                    case "c": return "RTRIM(@Param_" + FieldName + ")";
                    case "u": return "UPPER(RTRIM(@Param_" + FieldName + "))";
                    default: return "@Param_" + FieldName;
                }
            }
        }
        /// <summary>
        /// Value expression for the varchar parameter from sqlParamDef2. L and integer N go through
        /// the integer converter, decimal N through the float converter, and D through the datetime
        /// converter. The character types get the same trimming and uppercasing as in
        /// sqlParamValue.
        /// </summary>
        public string sqlParamValue2
        {
            get
            {
                switch (FieldType)
                {
                    case "L": return "dbo.itcfunc_integer(@Param_" + FieldName + ")";
                    case "N": if (FieldDec == 0) return "dbo.itcfunc_integer(@Param_" + FieldName + ")";
                                else return "dbo.itcfunc_float(@Param_" + FieldName + ")";
                    case "D": return "dbo.itcfunc_datetime(@Param_" + FieldName + ")";
                    case "C": return "RTRIM(@Param_" + FieldName + ")";
                    case "c": return "RTRIM(@Param_" + FieldName + ")";
                    case "u": return "UPPER(RTRIM(@Param_" + FieldName + "))";
                    default: return "@Param_" + FieldName;
                }
            }
        }
        /// <summary>
        /// Chooses the function that extracts this field's slice from a packed search key in the
        /// generated find procedures. The result depends only on the type code; any type other than
        /// L, N and D uses the varchar variant.
        /// </summary>
        public string sqlKeyTokenFunctionName(bool bOrder)
        {
                switch (FieldType)
                {
                    case "L": return "dbo.itcfunc_KeyToken_integer";
                    case "N": if (FieldDec == 0) return "dbo.itcfunc_KeyToken_integer";
                                else return "dbo.itcfunc_KeyToken_float";
                    case "D": return "dbo.itcfunc_KeyToken_datetime";
                    default: return "dbo.itcfunc_KeyToken_varchar";
                }
        }
        public string sqlKeyTokenCompare(string bsVarName, bool fComplete, bool bOrder)
        {
            if (fComplete) return this.FieldName + " = " + bsVarName;
            else
            if (!bOrder) return this.FieldName + (bOrder ? " <= " : " >= ") + bsVarName + " AND SUBSTRING(" + this.FieldName + ",1,LEN(" + bsVarName + ")) = " + bsVarName;
            else return "SUBSTRING(" + this.FieldName + ",1,LEN(" + bsVarName + ")) = " + bsVarName;
        }
        /// <summary>
        /// Only the character types C, u and c allow a prefix match. Find's second pass emits no
        /// branch for any other field.
        /// </summary>
        public bool sqlKeyTokenPartialEnabled()
        {
            return (FieldType == "C") || (FieldType == "u") || (FieldType == "c");
        }

        #endregion

        #region property - csv

        /// <summary>
        /// C# type for generated code. D maps to string, not a date type, in line with its text
        /// form elsewhere.
        /// </summary>
        public string csFieldType
        {
            get
            {
                switch (FieldType)
                {
                    case "N": if (FieldDec == 0) return "int";
                              else return "double";
                    case "D": return "string";
                    case "L": return "bool";
                    default: return "string";
                }
            }
        }
        /// <summary>
        /// Returns a helper method name as text for generated code; nothing is called here.
        /// </summary>
        public string csvDecodeProc
        {
            get
            {
                switch (FieldType)
                {
                    case "N": if (FieldDec == 0) return "craftsMgtTools.StringToInt";
                              else return "craftsMgtTools.StringToDouble";
                    case "D": return "craftsMgtTools.DateStr_ODBC";
                    case "L": return "craftsMgtTools.StringToBool";
                    default: return "craftsMgtTools.csvDecode";
                }
            }
        }
        /// <summary>
        /// For character types the name leaves one call open: csvEncode( wraps NormalizeString.
        /// csvEncodeExtraParamter then supplies ",&lt;len&gt;)" to close it, so the two strings
        /// must be emitted together.
        /// </summary>
        public string csvEncodeProc
        {
            get
            {
                switch (FieldType)
                {
                    case "N": if (FieldDec == 0) return "craftsMgtTools.IntToString";
                              else return "craftsMgtTools.DoubleToCoreString_EN";
                    case "D": return "craftsMgtTools.DateStr_ODBC";
                    case "L": return "craftsMgtTools.BoolToString";
                    default: return "craftsMgtTools.csvEncode(craftsMgtTools.NormalizeString";
                }
            }
        }
        /// <summary>
        /// Empty for N, D and L, whose encode helpers take no length. For any other type it adds
        /// the field length and closes the call opened by csvEncodeProc.
        /// </summary>
        public string csvEncodeExtraParamter
        {
            get
            {
                switch (FieldType)
                {
                    case "N": return "";
                    case "D": return "";
                    case "L": return "";
                    default: return "," + FieldLen.ToString() + ")";
                }
            }
        }

        #endregion

        #region property - fox

        /// <summary>
        /// Format is "type;len;dec;". D is stored as 10-character text and L as a 1-wide logical.
        /// Any other non-N code becomes character data of the field length.
        /// </summary>
        public string foxFieldType
        {
            get
            {
                switch (FieldType)
                {
                    case "N": return "N;" + FieldLen.ToString() + ";" + FieldDec.ToString() + ";";
                    case "D": return "C;10;0;";
                    case "L": return "L;1;0;";
                    default: return "C;" + FieldLen.ToString() + ";0;";
                }
            }
        }

        /// <summary>
        /// Gives the same strings as foxFieldType for every type code.
        /// </summary>
        public string foxFieldTypeIndexed
        {
            get
            {
                switch (FieldType)
                {
                    case "N": return "N;" + FieldLen.ToString() + ";" + FieldDec.ToString() + ";";
                    case "D": return "C;10;0;";
                    case "L": return "L;1;0;";
                    default: return "C;" + FieldLen.ToString() + ";0;";
                }
            }
        }

        /// <summary>
        /// Index expression per field. N goes through STR with its length and decimals, so numbers
        /// index as fixed-width text. D text is reordered from positions 7–10, 4–5 and 1–2, so
        /// "31.12.2024" becomes "2024-12-31". L and any unlisted code yield "undefined".
        /// </summary>
        public string foxIndexToken
        {
            get
            {
                switch (FieldType)
                {
                    case "N": return "STR(" + this.FieldName + "," + FieldLen.ToString() + "," + FieldDec.ToString() + ")";
                    case "C": return this.FieldName;
                    case "c": return this.FieldName;
                    case "u": return this.FieldName;
                    case "D": return "SUBSTR(" + this.FieldName + ",7,4)+\"-\"+SUBSTR(" + this.FieldName + ",4,2)+\"-\"+SUBSTR(" + this.FieldName + ",1,2)";
                    default: return "undefined";
                }
            }
        }

        #endregion

        #region utility functions

        /// <summary>
        /// A description "name[,type[,len[,dec]]]" with only a name gives type C, length 20 and 0
        /// decimals. D forces length 10 and L forces length 1, ignoring any given length. Other
        /// types read the length from the third item if it is non-empty, and only N reads decimals
        /// from the fourth. Int32.Parse throws on non-numeric text. Example: "PREIS,N,10,2" gives
        /// N, 10, 2.
        /// </summary>
        public TableDefinition_Field(string bsDescription)
        {
            string[] a = bsDescription.Split(',');

            FieldName = a[0];
            FieldType = "C";
            FieldLen = 20;
            FieldDec = 0;
            FieldPrompt = "";

            if (a.Length > 1)
            {
                FieldType = a[1];
                switch (FieldType)
                {
                    case "D":
                        FieldLen = 10;
                        break;
                    case "L":
                        FieldLen = 1;
                        break;
                    default:
                        if ((a.Length > 2) && (!String.IsNullOrEmpty(a[2]))) FieldLen = Int32.Parse(a[2]);
                        if ((a.Length > 3) && (FieldType == "N") && (!String.IsNullOrEmpty(a[3]))) FieldDec = Int32.Parse(a[3]);
                        break;
                }
            }
        }

        /// <summary>
        /// Always writes all four items, e.g. "NAME,C,20,0", which the constructor can parse back.
        /// The prompt is not included.
        /// </summary>
        public override string ToString()
        {
            return this.FieldName + "," + this.FieldType + "," + this.FieldLen.ToString() + "," + this.FieldDec.ToString();
        }

        #endregion
    }

    /// <summary>
    /// Field lookup keyed by field name with the default case-sensitive comparison; the key
    /// constructor resolves its field names through it.
    /// </summary>
    public class TableDefinition_Field_Dict : Dictionary<string, TableDefinition_Field>
    {
        public TableDefinition_Field_Dict()
        {
        }

    }

    public class TableDefinition_Key
    {
        public string KeyName { get; private set; } = "";
        public string KeyFilter { get; private set; } = "";
        public List<TableDefinition_Field> KeyFields { get; private set; }

        public String SqlKeyFields { get; set; } = "";
        public String SqlKeyHint { get; set; } = "";
        /// <summary>
        /// Translates the escape tokens in the stored filter: \+ becomes "1 =", \- becomes "0 =",
        /// \&amp; becomes AND and \| becomes OR. Example: "\+AKTIV" gives "1 =AKTIV". It returns
        /// null when no filter is set, and callers test for that before adding a WHERE clause.
        /// </summary>
        public String SqlFilter
        {
            get
            {
                if (!String.IsNullOrEmpty(KeyFilter))
                    return KeyFilter.Replace(@"\+", "1 =").Replace(@"\-", "0 =").Replace(@"\&", "AND").Replace(@"\|", "OR");
                else return null;
            }
        }
        public String SqlKeyName { get { return "Ik_" + KeyName; } }

        public bool IsUnique { get; private set; }
        public bool SqlOnly { get; set; }
        /// <summary>
        /// Sum of the key fields' lengths, computed in the constructor.
        /// </summary>
        public int Length { get; private set; }

        /// <summary>
        /// The part before the first ';' holds the key name followed by field names; the part after
        /// it, if any, is the filter. A field missing from TableFields throws with the whole
        /// description in the message. Example: "K1,NAME,ORT;\+AKTIV" gives SqlKeyFields
        /// "NAME,ORT,RecId" and the hint "WITH(INDEX = Ik_K1)".
        /// </summary>
        public TableDefinition_Key(string bsDescription, bool bIsUnique, TableDefinition_Field_Dict TableFields)
        {
            string[] lpa = bsDescription.Split(';');
            string[] lsa = lpa[0].Split(',');
            KeyName = lsa[0];
            KeyFields = new List<TableDefinition_Field>();

            string lsDel = "";
            for (int i = 1; i < lsa.Length; i++)
            {
                string lsField = lsa[i];
                if (!TableFields.ContainsKey(lsField))
                    throw new System.Exception("Das Schlüsselfeld " + lsField + " ist nicht vorhanden.\r\n" + bsDescription);
                TableDefinition_Field lpField = TableFields[lsField];
                KeyFields.Add(lpField);
                Length += lpField.FieldLen;
                SqlKeyFields = SqlKeyFields + lsDel + lpField.FieldName;
                lsDel = ",";
            }
            // RecId closes the index column list, matching the tiebreaker used by getSqlOrder.
            SqlKeyFields += ",RecId";

            KeyFilter = (lpa.Length > 1) ? lpa[1] : null;
            SqlKeyHint = "WITH(INDEX = " + SqlKeyName + ")";
            IsUnique = bIsUnique;
        }

        /// <summary>
        /// Rebuilds the description in the form the constructor reads, including the raw,
        /// untranslated filter.
        /// </summary>
        public override string ToString()
        {
            StringBuilder lsDef = new StringBuilder();
            lsDef.Append(this.KeyName);
            foreach (TableDefinition_Field lpField in this.KeyFields)
            {
                lsDef.Append("," + lpField.FieldName);
            }
            if (!String.IsNullOrEmpty(this.KeyFilter)) lsDef.Append(";" + this.KeyFilter);
            return lsDef.ToString();
        }

        /// <summary>
        /// Substring(1) removes the leading comma, so at least one key field is required; with
        /// none, Substring throws.
        /// </summary>
        public string GetKeyExpression()
        {
            StringBuilder lsDef = new StringBuilder();
            foreach (TableDefinition_Field lpField in this.KeyFields)
            {
                lsDef.Append("," + lpField.FieldName);
            }
            return lsDef.ToString().Substring(1);
        }

        /// <summary>
        /// Builds a one-line summary: index name, columns, hint, translated filter and ascending
        /// order.
        /// </summary>
        public string ToStringWithSqlFilter()
        {
            StringBuilder lsDef = new StringBuilder("Ik_" + this.KeyName);
            if (!String.IsNullOrEmpty(SqlKeyFields)) lsDef.Append("(" + SqlKeyFields + ")");
            if (!String.IsNullOrEmpty(SqlKeyHint)) lsDef.Append(" " + SqlKeyHint);
            if (!String.IsNullOrEmpty(this.KeyFilter)) lsDef.Append(" WHERE " + this.SqlFilter);
            lsDef.Append(this.getSqlOrder(false));
            return lsDef.ToString();
        }
 
        /// <summary>
        /// Every key column gets the same direction, and RecId is always the last tiebreaker. The
        /// leading space allows appending straight after other SQL. Example: NAME, ORT with desc
        /// gives " ORDER BY NAME desc,ORT desc,RecId desc".
        /// </summary>
        public string getSqlOrder(bool desc)
        {
            string Satzzeiger = " ORDER BY ";
            string lsDel = "";
            foreach (TableDefinition_Field lpField in KeyFields)
            {
                Satzzeiger += lsDel + lpField.FieldName + (desc ? " desc" : "");
                lsDel = ",";
            }
            Satzzeiger += lsDel + "RecId" + (desc ? " desc" : "");
            return Satzzeiger;
        }

        /// <summary>
        /// The catalog checks on sysindexes and sysobjects make the script safe to re-run. With
        /// EnableDrop false, an existing Ik_ index is kept as it is, even if its columns differ.
        /// </summary>
        public string sqlCode4Key(TableDefinition td, bool EnableDrop)
        {
            StringBuilder lsCode = new StringBuilder("-- logical key " + this.getSqlOrder(false) + "\r\n");
            if (EnableDrop)
            {
                lsCode.AppendFormat(@"IF 0 < (select count(*) from sysindexes si inner join sysobjects so on so.[xtype] = 'U' and so.[name] = 'ut_{0}' and so.[id] = si.[id] and si.[name] = '{1}')
  DROP INDEX [{1}] ON [dbo].[ut_{0}]
GO
", td.Alias, this.SqlKeyName);
            }
            if (!String.IsNullOrEmpty(SqlKeyFields))
            {
                lsCode.AppendFormat(@"IF 0 = (select count(*) from sysindexes si inner join sysobjects so on so.[xtype] = 'U' and so.[name] = 'ut_{0}' and so.[id] = si.[id] and si.[name] = '{1}')
  CREATE INDEX [{1}] ON [dbo].[ut_{0}] ({2})
GO
", td.Alias, this.SqlKeyName, this.SqlKeyFields);
            }
            return lsCode.ToString();
        }

        /// <summary>
        /// Emits eight procedure scripts for table ut_&lt;alias&gt;; bOrder true means descending,
        /// used by Last, Prior and FindL. Example: alias ART with key K1 gives up_First_ART_K1 and
        /// up_Prior_ART_K1. The Next50 and Prior50 scripts only drop old procedures.
        /// </summary>
        public string sqlCode4Functions(TableDefinition td)
        {
            StringBuilder lsCode = new StringBuilder();
            lsCode.AppendLine(sqlCode4Function_First(td, "First_" + td.Alias + "_" + this.KeyName, 1, false, "RecId"));
            lsCode.AppendLine(sqlCode4Function_First(td, "Last_" + td.Alias + "_" + this.KeyName, 1, true, "RecId"));
            lsCode.AppendLine(sqlCode4Function_Next(td, "Next_" + td.Alias + "_" + this.KeyName, false));
            lsCode.AppendLine(sqlCode4Function_Next(td, "Prior_" + td.Alias + "_" + this.KeyName, true));
            lsCode.AppendLine(sqlCode4Function_NextN(td, "Next50_" + td.Alias + "_" + this.KeyName, 50, false, "RecId"));
            lsCode.AppendLine(sqlCode4Function_NextN(td, "Prior50_" + td.Alias + "_" + this.KeyName, 50, true, "RecId"));
            lsCode.AppendLine(sqlCode4Function_Find(td, "FindF_" + td.Alias + "_" + this.KeyName, 1, false, "RecId"));
            lsCode.AppendLine(sqlCode4Function_Find(td, "FindL_" + td.Alias + "_" + this.KeyName, 1, true, "RecId"));
            return lsCode.ToString();
        }

        /// <summary>
        /// Recreates up_&lt;name&gt; as a TOP n select with the index hint, filter and order. The
        /// qp_ wrapper is only altered to call up_ when it already exists; it is never created
        /// here.
        /// </summary>
        private string sqlCode4Function_First(TableDefinition td, string bsProcName, int nTop, bool bOrder, string bsFieldList)
        {
            StringBuilder lsCode = new StringBuilder();
            string lsFilter = String.IsNullOrEmpty(this.SqlFilter) ? "" : " WHERE " + this.SqlFilter;

            lsCode.AppendFormat(@"IF 0 < (SELECT count(*) from [sysobjects] where [xtype] = 'P'   and [name] = 'up_{0}')
  DROP PROCEDURE [dbo].[up_{0}]
GO
", bsProcName);

            lsCode.AppendFormat(@"CREATE PROCEDURE [dbo].[up_{0}] AS
  SELECT TOP {5} {6} FROM [dbo].[ut_{1}] {2}{3}{4}
GO
", bsProcName, td.Alias, SqlKeyHint, lsFilter, getSqlOrder(bOrder), nTop, bsFieldList);
            lsCode.AppendFormat(@"IF 0 < (SELECT count(*) from [sysobjects] where [xtype] = 'P'   and [name] = 'qp_{0}')
  EXEC('ALTER PROCEDURE [dbo].[qp_{0}] AS EXECUTE [dbo].[up_{0}]')
GO
", bsProcName);
            return lsCode.ToString();
        }

        private string sqlCode4Function_Next(TableDefinition td, string bsProcName, bool bOrder)
        {
            StringBuilder lsCode = new StringBuilder();
            int i, j;

            lsCode.AppendFormat(@"IF 0 < (SELECT count(*) from [sysobjects] where [xtype] = 'P'   and [name] = 'up_{0}')
  DROP PROCEDURE [dbo].[up_{0}]
GO
", bsProcName);
   
            lsCode.AppendFormat(@"CREATE PROCEDURE [dbo].[up_{0}] @oldRecId integer AS
", bsProcName);

            string lsSelect = "";
            foreach (TableDefinition_Field lpField in this.KeyFields)
            {
                lsCode.AppendFormat(@"  DECLARE @old{0} {1}
", lpField.FieldName, td.Fields[lpField.FieldName].sqlFieldType);
                if (lsSelect != "") lsSelect += ", ";
                lsSelect += "@old" + lpField.FieldName + " = " + lpField.FieldName;
            }
            lsCode.AppendFormat(@"  SELECT {0} FROM [dbo].[ut_{1}] WHERE RecId = @oldRecId
", lsSelect, td.Alias);

            lsCode.AppendFormat(@"
  DECLARE @newRecId integer
");
            // A unique key starts one level lower: no other row can share every key value, so the
            // RecId tiebreak step would find nothing. Example with non-unique A,B: i=2 tests A, B
            // equal and RecId after; i=1 tests A equal and B after; i=0 tests A after.
            i = (this.IsUnique) ? this.KeyFields.Count - 1: this.KeyFields.Count;
            for (; i >= 0; i--)
            {
                string lsWhere = "";
                string lsDel = "";
                for (j = 0; j < i; j++)
                {
                    lsWhere += lsDel + "(" + this.KeyFields[j].FieldName + " = @old" + this.KeyFields[j].FieldName + ")";
                    lsDel = " AND ";
                }
                // j reaches the field count only at the top level, where all key fields are equal
                // and RecId decides.
                if (j == this.KeyFields.Count)
                    lsWhere += lsDel + "(RecId " + (bOrder ? "<" : ">" ) + " @oldRecId)";
                else
                    lsWhere += lsDel + "(" + this.KeyFields[j].FieldName + " " + (bOrder ? "<" : ">" ) + " @old" + this.KeyFields[j].FieldName + ")";

                if (!String.IsNullOrEmpty(this.SqlFilter))
                    lsWhere = "(" + lsWhere + ") AND (" + this.SqlFilter + ")";

                // When no row matches, the assignment select leaves @newRecId unchanged, starting
                // as NULL. NULL <> 0 is not true, so control falls through to the next, looser
                // level.
                lsCode.AppendFormat(@"
  SELECT TOP 1 @newRecId = ISNULL(RecId,0) FROM [dbo].[ut_{0}] {1}
    WHERE {2}
   {3}
  IF @newRecId <> 0 BEGIN
    SELECT @newRecId AS RecId
    RETURN
  END
", td.Alias, this.SqlKeyHint, lsWhere, this.getSqlOrder(bOrder));
            }
            lsCode.AppendFormat(@"
  SELECT 0 AS RecId
GO
");

            lsCode.AppendFormat(@"IF 0 < (SELECT count(*) from [sysobjects] where [xtype] = 'P'   and [name] = 'qp_{0}')
  EXEC('ALTER PROCEDURE [dbo].[qp_{0}] @oldRecId integer AS EXECUTE [dbo].[up_{0}] @oldRecId')
GO
", bsProcName);
            return lsCode.ToString();
        }

        /// <summary>
        /// Only drops any existing up_ and qp_ procedures of this name; no procedure is created.
        /// </summary>
        private string sqlCode4Function_NextN(TableDefinition td, string bsProcName, int nTop, bool bOrder, string bsFieldList)
        {
            StringBuilder lsCode = new StringBuilder();

            lsCode.AppendFormat(@"IF 0 < (SELECT count(*) from [sysobjects] where [xtype] = 'P'   and [name] = 'up_{0}')
  DROP PROCEDURE [dbo].[up_{0}]
GO
", bsProcName);

            lsCode.AppendFormat(@"IF 0 < (SELECT count(*) from [sysobjects] where [xtype] = 'P'   and [name] = 'qp_{0}')
  DROP PROCEDURE [dbo].[qp_{0}]
GO
", bsProcName);
            return lsCode.ToString();
        }

        private string sqlCode4Function_Find(TableDefinition td, string bsProcName, int nTop, bool bOrder, string bsFieldList)
        {
            StringBuilder lsCode = new StringBuilder();
            int i, j, k;

            lsCode.AppendFormat(@"IF 0 < (SELECT count(*) from [sysobjects] where [xtype] = 'P'   and [name] = 'up_{0}')
  DROP PROCEDURE [dbo].[up_{0}]
GO
", bsProcName);

            lsCode.AppendFormat(@"CREATE PROCEDURE [dbo].[up_{0}] @xKey char(250), @xLen integer AS
", bsProcName);

            k = 1;
            foreach (TableDefinition_Field lpField in this.KeyFields)
            {
                string lsComputation;
                int n = lpField.FieldLen;
                lsComputation = lpField.sqlKeyTokenFunctionName(bOrder) + "(@xKey,@xLen," + k.ToString() + "," + n.ToString() + ")";

                lsCode.AppendFormat(@"  DECLARE @m{0} {1} = {2}
", lpField.FieldName, lpField.sqlFieldType, lsComputation);
                k += n;
            }

            // Pass 1 handles an entered length that exactly equals the total length of the first
            // i+1 fields, requiring equality on all of them. With NAME(30) and ORT(20), 50 matches
            // both fields and 30 matches NAME alone.
            lsCode.AppendLine(@"
  -- pass 1 -- Abfrage mit vollständigen Feldern (absteigende Vergleichslänge)");
            int TotalLength = 0;
            for (i = 0; i < this.KeyFields.Count; i++)
            {
                TableDefinition_Field lpField = this.KeyFields[i];
                TotalLength += lpField.FieldLen;
            }
            for (i = this.KeyFields.Count - 1; i >= 0; i--)
            {
                lsCode.AppendLine();
                string lsUnequal = "";
                TableDefinition_Field lpField_i = this.KeyFields[i];
                for (j = 0; j < i; j++)
                {
                    TableDefinition_Field lpField_j = this.KeyFields[j];
                    lsUnequal += "\r\n      " + lpField_j.sqlKeyTokenCompare("@m" + lpField_j.FieldName, true, bOrder) + " AND ";
                }
                string lsWhere = lsUnequal + "\r\n      " + lpField_i.sqlKeyTokenCompare("@m" + lpField_i.FieldName, true, bOrder);
                if (!String.IsNullOrEmpty(this.SqlFilter))
                    lsWhere = lsWhere + "\r\n      AND (" + this.SqlFilter + ")";

                lsCode.AppendFormat(@"  IF @xLen = {0} BEGIN
    SELECT TOP {1} {2} FROM [dbo].[ut_{3}] {4} WHERE {5}
     {6}
    RETURN
  END
", TotalLength, nTop, bsFieldList, td.Alias, this.SqlKeyHint, lsWhere, this.getSqlOrder(bOrder));
                TotalLength -= lpField_i.FieldLen;
            }

            // Pass 2 runs in ascending order, so the first cumulative length above @xLen wins:
            // earlier fields must be equal and field i matches by prefix. In the example, 10 gives
            // a NAME prefix and 40 gives NAME equal plus an ORT prefix. Non-character fields get
            // no branch.
            lsCode.AppendLine(@"
  -- pass 2 -- Abfrage mit teilweise unkompletten Felder (aufsteigende Vergleichslänge)");

            TotalLength = 0;
            for (i = 0; i < this.KeyFields.Count; i++)
            {
                lsCode.AppendLine();
                string lsAuequal = "";
                TableDefinition_Field lpField_i = this.KeyFields[i];
                TotalLength += lpField_i.FieldLen;
                for (j = 0; j < i; j++)
                {
                    TableDefinition_Field lpField_j = this.KeyFields[j];
                    lsAuequal += "\r\n      " + lpField_j.sqlKeyTokenCompare("@m" + lpField_j.FieldName, true, bOrder) + " AND ";
                }
                if (lpField_i.sqlKeyTokenPartialEnabled())
                {
                    string lsWhere = lsAuequal + "\r\n      " + lpField_i.sqlKeyTokenCompare("@m" + lpField_i.FieldName, false, bOrder);
                    if (!String.IsNullOrEmpty(this.SqlFilter))
                        lsWhere = lsWhere + "\r\n      AND (" + this.SqlFilter + ")";

                    lsCode.AppendFormat(@"  IF @xLen < {0} BEGIN
    SELECT TOP {1} {2} FROM [dbo].[ut_{3}] {4} WHERE {5}
     {6}
    RETURN
  END
", TotalLength, nTop, bsFieldList, td.Alias, this.SqlKeyHint, lsWhere, this.getSqlOrder(bOrder));
                }
            }

            // end of procedure
            if (bsFieldList == "RecId")
            {
                lsCode.AppendFormat(@"
  SELECT 0 AS RecId
GO
");
            }
            else
            {
                lsCode.AppendFormat(@"
  SELECT {0} FROM [dbo].[ut_{1}] WHERE 0 = 1
GO
", bsFieldList, td.Alias);
            }

            lsCode.AppendFormat(@"IF 0 < (SELECT count(*) from [sysobjects] where [xtype] = 'P'   and [name] = 'qp_{0}')
  EXEC('ALTER PROCEDURE [dbo].[qp_{0}] @xKey char(250), @xLen integer AS EXECUTE [dbo].[up_{0}] @xKey, @xLen')
GO
", bsProcName);
            return lsCode.ToString();
        }
    }

    /// <summary>
    /// Keys looked up by key name with the default case-sensitive comparison.
    /// </summary>
    public class TableDefinition_Key_Dict : Dictionary<string, TableDefinition_Key>
    {
        public TableDefinition_Key_Dict()
        {
        }
    }

}
