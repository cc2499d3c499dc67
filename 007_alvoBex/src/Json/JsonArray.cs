namespace alvoBex.Json
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    ///     JSON array
    /// </summary>
    /// 
    /// <remarks>
    ///     An array can contain other arrays or structures or elements or simple values.
    ///     If an array contains a structure, the results will be written elementwise in separated lines.
    ///     This is not needed for the other cases.
    /// </remarks>
    /// 
    public class JsonArray
        : List<IJsonObject>
        , IJsonObject
    {
        /// <summary>
        /// Decides whether AsJson puts each item on its own line.
        /// </summary>
        private bool ContainsStructuresOrArrays()
        {
            foreach (var jObj in this)
            {
                JsonObjectKind nKind = jObj.Kind;
                if (nKind == JsonObjectKind.Array || nKind == JsonObjectKind.Structure)
                    return true;
            }

            return false;
        }

        /// <summary>
        ///     Add a new item to the array
        /// </summary>
        public void Add(IJsonObject vValue)
        {
            // A bare element is wrapped in a one-member structure, so the array only ever holds
            // values, arrays and structures.
            if (vValue.Kind == JsonObjectKind.Element)
            {
                // Element as a single array component is unusual, but why not?
                //   Of course 'a:[{": "1"}]' is not the same as 'a: "1"'

                var jStruct = new JsonStructure();
                jStruct.Add((JsonElement)vValue);
                base.Add(jStruct);
            }
            else
            {
                base.Add(vValue);
            }
        }

        /// <summary>
        ///     Add a new string item
        /// </summary>
        public void Add(string bsValue)
        {
            Add(new JsonValue(bsValue));
        }

        /// <summary>
        ///     Add a new decimal item
        /// </summary>
        public void Add(decimal dValue)
        {
            Add(new JsonValue(dValue));
        }

        /// <summary>
        ///     Add a new double item
        /// </summary>
        public void Add(double dValue)
        {
            // The cast to decimal throws OverflowException for NaN, infinity or magnitudes beyond
            // the decimal range.
            Add(new JsonValue((decimal)dValue));
        }

        /// <summary>
        ///     Add a new boolean item
        /// </summary>
        public void Add(bool bValue)
        {
            Add(new JsonValue(bValue));
        }

        /// <summary>
        ///     JsonObjectKind
        /// </summary>
        public JsonObjectKind Kind
            => JsonObjectKind.Array;

        /// <summary>
        ///     String representation of the structure (with json syntax)
        /// </summary>
        public string AsJson(int IndentColumns)
        {
            var sb = new StringBuilder("".PadRight(IndentColumns) + "[");

            // Checked once for the whole array: a single nested item puts every item on its own
            // line.
            bool bAddNewLine = ContainsStructuresOrArrays();

            for (int n = Count, i = 0; i < n; i++)
            {
                if (bAddNewLine)
                {
                    sb.AppendLine();
                    // The nested item gets one more column of indent than the bracket.
                    sb.Append(this.ElementAt(i).AsJson(IndentColumns + 1));
                }
                else
                {
                    sb.Append(this.ElementAt(i).AsJson(0));
                }

                // No comma after the last item.
                if (i < n - 1)
                {
                    sb.Append(",");
                }
            }

            sb.Append("]");
            return sb.ToString();
        }
    }
}
