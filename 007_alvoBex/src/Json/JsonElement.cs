namespace alvoBex.Json
{
    /// <summary>
    ///     JSON element with name
    /// </summary>
    public class JsonElement
        : IJsonObject
    {
        /// <summary>
        ///     JSON element name
        /// </summary>
        public string name { get; private set; }

        /// <summary>
        ///     Data attribute (can be a string, an array or a sub-structure)
        /// </summary>
        public IJsonObject data { get; private set; }

        /// <summary>
        ///     Initialize
        /// </summary>
        public JsonElement()
        {
            // Placeholder name and empty string value, so AsJson and AsString always have
            // something to write.
            name = "(unknown)";
            data = new JsonValue();
        }

        /// <summary>
        ///     Element name
        /// </summary>
        /// <param name="bsName">Element name</param>
        public JsonElement(string bsName, IJsonObject vValue)
        {
            name = bsName;

            // see also JsonStructure.Add
            if (vValue.Kind == JsonObjectKind.Element)
            {
                // Element as value of another element is not defined!
                var jStruct = new JsonStructure();
                jStruct.Add((JsonElement)vValue);
                data = jStruct;
            }
            else
            {
                data = vValue;
            }
        }

        /// <summary>
        ///     Element name and string value
        /// </summary>
        /// <param name="bsName">Element name</param>
        /// <param name="bsValue">Element value</param>
        public JsonElement(string bsName, string bsValue)
        {
            name = bsName;
            data = new JsonValue(bsValue);
        }

        /// <summary>
        ///     Element name and decimal value
        /// </summary>
        /// <param name="bsName">Element name</param>
        /// <param name="dValue">Element value</param>
        public JsonElement(string bsName, decimal dValue)
        {
            name = bsName;
            data = new JsonValue(dValue);
        }

        /// <summary>
        ///     Element name and boolean value
        /// </summary>
        /// <param name="bsName">Element name</param>
        /// <param name="bValue">Element value</param>
        public JsonElement(string bsName, bool bValue)
        {
            name = bsName;
            data = new JsonValue(bValue);
        }

        /// <summary>
        ///     Element as string (maybe not OK for array or structure)
        /// </summary>
        public string AsString()
        {
            if (data.Kind == JsonObjectKind.Value)
                return ((JsonValue)data).AsString();

            // Arrays and structures give only their kind name, e.g. "Array", not their content.
            return data.Kind.ToString();
        }

        /// <summary>
        ///     JsonObjectKind
        /// </summary>
        public JsonObjectKind Kind
            => JsonObjectKind.Element;

        /// <summary>
        ///     String representation of the element
        /// </summary>
        public string AsJson(int IndentColumns)
        {
            // A structure's closing parenthesis should be written in a new line.
            // Elements should not follow a structure.
            // Even if this is accepted by the parser, this would not be the correct json syntax.
            // An element should include a single value only.
            // An array is known as a single value even if including several structures.

            bool bHasChilds = (data is JsonStructure);

            // Only a structure keeps the indent, so its closing brace lines up; TrimStart moves
            // the opening brace or bracket onto the name's line.
            string bsResult
                = "".PadRight(IndentColumns)
                + JsonHelper.FormatName(name)
                + ":"
                + data.AsJson(bHasChilds ? (IndentColumns + 1) : 0).TrimStart();

            return bsResult;
        }
    }
}
