using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using saRecordLib;

namespace craftsMgt.Database
{
    /// <summary>
    /// What the report engine calls on the crafts database: opening it from a configuration and the
    /// key helpers that rebuild a record's key text from its fields.
    /// </summary>
    public partial class ClassicDatabase
    {
        public bool enableMessages { get; set; }

        /// <summary>
        /// Connects to the configuration's database; false without a configuration or connection string.
        /// </summary>
        public bool Open(IcraftsMgtConfigData config)
        {
            if (config == null || string.IsNullOrEmpty(config.sqlConnectString))
            {
                if (enableMessages)
                    System.Windows.Forms.MessageBox.Show("Keine Datenbankverbindung konfiguriert.", "ClassicDatabase.Open");
                return false;
            }
            Connect(config.sqlConnectString);
            return true;
        }

        /// <summary>
        /// The fields of key nKey (or of the given expression "F1,F2,..."), as field index to name in
        /// key order; null when a field is not in the record.
        /// </summary>
        public static Dictionary<int, string> ParseKeyFields(IsaRecord rec, int nKey, string bsKeyExpression)
        {
            string bsExpr = TranslateKeyExpression(string.IsNullOrEmpty(bsKeyExpression) ? rec.GetKeyExpression(nKey) : bsKeyExpression);
            var result = new Dictionary<int, string>();
            foreach (string bsField in bsExpr.Split(','))
            {
                string bsName = bsField.Trim();
                if (bsName.Length == 0) continue;
                int i = rec.FieldIndex(bsName);
                if (i <= 0) return null;
                result[i] = bsName;
            }
            return result;
        }

        /// <summary>
        /// A key expression as a plain field list: "UPPER(A)+STR(B)" and "A,B" both give "A,B".
        /// </summary>
        public static string TranslateKeyExpression(string bsKeyExpression)
        {
            if (bsKeyExpression == null) return null;
            var sb = new StringBuilder();
            foreach (string bsPart in bsKeyExpression.Split(new[] { ',', '+' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string bsName = bsPart.Trim();
                int n = bsName.LastIndexOf('(');
                if (n >= 0) bsName = bsName.Substring(n + 1).Split(',', ')')[0].Trim();
                if (bsName.Length > 0) sb.Append(sb.Length > 0 ? "," : "").Append(bsName);
            }
            return sb.ToString();
        }

        /// <summary>
        /// The key text of the current row: each field in its stored width (text left-aligned,
        /// numbers right-aligned, dates as yyyy-mm-dd, logicals 1/0).
        /// </summary>
        public static string EvalFields(IsaRecord rec, int[] fields)
        {
            var sb = new StringBuilder();
            foreach (int i in fields)
            {
                object o = rec.GetI(i);
                int nLen = rec.FieldLen(i);
                string bsValue;
                switch ((char)rec.FieldType(i))
                {
                    case 'N':
                        bsValue = Convert.ToDouble(o ?? 0, CultureInfo.InvariantCulture).ToString(rec.FieldDec(i) > 0 ? "0.".PadRight(rec.FieldDec(i) + 2, '#') : "0", CultureInfo.InvariantCulture).PadLeft(nLen);
                        break;
                    case 'D':
                        DateTime d = o is DateTime ? (DateTime)o : craftsMgtTools.DateFromString(Convert.ToString(o));
                        bsValue = d <= new DateTime(1900, 1, 1) ? "" : d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                        break;
                    case 'L':
                        bsValue = o is bool ? ((bool)o ? "1" : "0") : Convert.ToString(o);
                        break;
                    default:
                        bsValue = Convert.ToString(o);
                        break;
                }
                sb.Append(bsValue.PadRight(nLen).Substring(0, nLen));
            }
            return sb.ToString();
        }
    }
}
