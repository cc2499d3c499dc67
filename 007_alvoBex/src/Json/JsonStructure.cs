namespace alvoBex.Json
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    /// <summary>
    ///     JSON structure
    /// </summary>
    public class JsonStructure
        : List<JsonElement>
        , IJsonObject
    {
        /// <summary>
        ///     To add and ignore if the element is uninitialized
        /// </summary>
        public bool Add(JsonElement? newValue)
        {
            // A null element is ignored and reported by false instead of being added.
            if (newValue == null)
                return false;

            base.Add(newValue);
            return true;
        }

        /// <summary>
        ///     To add both with value object parameter
        /// </summary>
        public void Add(string bsName, string bsValue)
        {
            Add(new JsonElement(bsName, (IJsonObject)new JsonValue(bsValue)));
        }

        /// <summary>
        ///     To add both with decimal value parameter
        /// </summary>
        public void Add(string bsName, decimal dValue)
        {
            Add(new JsonElement(bsName, (IJsonObject)new JsonValue(dValue)));
        }

        /// <summary>
        ///     To add both with double value parameter
        /// </summary>
        public void Add(string bsName, double dValue)
        {
            Add(new JsonElement(bsName, (IJsonObject)new JsonValue((decimal)dValue)));
        }

        /// <summary>
        ///     To add both with boolean value parameter
        /// </summary>
        public void Add(string bsName, bool bValue)
        {
            Add(new JsonElement(bsName, (IJsonObject)new JsonValue(bValue)));
        }

        /// <summary>
        ///     Get index of '{"name" : ...}'
        /// </summary>
        public int GetIndexByName(string bsName)
        {
            for (int n = Count, i = 0; i < n; i++)
            {
                // Names are compared case-sensitively; the first match wins.
                if (this.ElementAt(i).name == bsName)
                    return i;
            }

            return -1;
        }

        /// <summary>
        ///     Get value of '{"name" : ...}'
        /// </summary>
        public JsonElement? GetElementByName(string bsName)
        {
            for (int n = Count, i = 0; i < n; i++)
            {
                if (this.ElementAt(i).name == bsName)
                    return this.ElementAt(i);
            }

            return null;
        }

        /// <summary>
        ///     Get string representation of '{"name" : ...}'
        ///     Attention! A structure as parameter will return ".Kind.ToString()" !
        /// </summary>
        public string GetString(string bsName)
        {
            JsonElement? o = GetElementByName(bsName);
            if (o != null)
                return o.AsString();

            // A missing name gives "" and cannot be told apart from an empty value.
            return "";
        }

        /// <summary>
        ///     JsonObjectKind
        /// </summary>
        public JsonObjectKind Kind
            => JsonObjectKind.Structure;

        /// <summary>
        ///     String representation of the structure (with json syntax)
        /// </summary>
        public string AsJson(int IndentColumns)
        {
            // An empty structure is still written over two lines, "{" and "}".
            var sb = new StringBuilder("".PadRight(IndentColumns) + "{\r\n");
            for (int n = Count, i = 0; i < n; i++)
            {
                // Elements sit one column deeper than the braces.
                sb.Append(this.ElementAt(i).AsJson(IndentColumns + 1));

                sb.Append(i < n - 1 ? ",\r\n" : "\r\n");
            }

            sb.Append("".PadRight(IndentColumns) + "}");
            return sb.ToString();
        }
    }
}
