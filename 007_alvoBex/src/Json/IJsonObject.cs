namespace alvoBex.Json
{
    /// <summary>
    ///     Usable as
    ///     - JsonArray (with ordinary list rules)
    ///     - JsonStructure (with key and value)
    ///     - JsonValue
    ///     Simultanly it's a list with objects of IJsonObject
    /// </summary>
    public interface IJsonObject
    {
        /// <summary>
        ///     JsonObjectKind
        /// </summary>
        JsonObjectKind Kind { get; }

        /// <summary>
        ///     String representation of the element
        /// </summary>
        string AsJson(int IndentColumns);
    }

    /// <summary>
    ///     Kind of the IJsonObject
    /// </summary>
    public enum JsonObjectKind
    {
        /// <summary>
        ///     Simple value
        /// </summary>
        Value,

        /// <summary>
        ///     List with ordinary objects
        /// </summary>
        Array,

        /// <summary>
        ///     Single element with l/r-value property
        /// </summary>
        Element,

        /// <summary>
        ///     List with named objects
        /// </summary>
        Structure
    }
}
