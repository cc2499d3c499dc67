namespace alvoBex.Json
{
    using System.Globalization;

    /// <summary>
    ///     JSON single value
    /// </summary>
    /// <remarks>
    ///     A value can be a string, a decimal value or a bool value.
    ///     All of this data-types are supported. (0b100... not supported!)
    /// </remarks>
    public class JsonValue
        : IJsonObject
    {
        /// <summary>
        ///     Data attribute which can be a string or a decimal value or a boolean
        /// </summary>
        public object? data { get; private set; }

        /// <summary>
        ///     Initialize as string
        /// </summary>
        public JsonValue()
        {
            // The default value is an empty string, not a JSON null; it is written as "".
            data = "";
        }

        /// <summary>
        ///     Initialize as string
        /// </summary>
        public JsonValue(string bsValue)
        {
            data = bsValue;
        }

        /// <summary>
        ///     Initialize as decimal value
        /// </summary>
        public JsonValue(decimal dValue)
        {
            data = dValue;
        }

        /// <summary>
        ///     Initialize as boolean value
        /// </summary>
        public JsonValue(bool bValue)
        {
            data = bValue;
        }

        /// <summary>
        ///     Value as string
        /// </summary>
        public string AsString()
        {
            if (data == null)
                return "";

            // Invariant culture keeps '.' as decimal point whatever the machine's locale is.
            if (data is decimal)
                return ((decimal)data).ToString(CultureInfo.InvariantCulture);

            if (data is bool)
                return (bool)data ? "true" : "false";

            return data.ToString() ?? "";
        }

        /// <summary>
        ///     JsonObjectKind
        /// </summary>
        public JsonObjectKind Kind
            => JsonObjectKind.Value;

        /// <summary>
        ///     String representation of the element
        /// </summary>
        public string AsJson(int IndentColumns)
        {
            string bsResult = JsonHelper.FormatString(
                  AsString(),
                  (data is string)
                  );

            return bsResult;
        }
    }

}
