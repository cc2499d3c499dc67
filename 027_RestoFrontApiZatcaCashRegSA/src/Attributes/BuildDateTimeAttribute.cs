/*
 * Assembly-level attribute that keeps the build date as a string and parses it only when
 * BuildDateTime is read.
 */
using System;
using System.Globalization;

namespace Resto.Front.Api.ZatcaCashRegSA.Attributes {
    /// <summary>
    /// Дата и время сборки DLL
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, Inherited = false, AllowMultiple = false)]
    internal sealed class BuildDateTimeAttribute : Attribute {
        /// <summary>
        /// Parsed again on every read as day.month.year with no time part, so the result is
        /// midnight; a string in any other shape throws FormatException.
        /// </summary>
        public DateTime BuildDateTime => DateTime.ParseExact(_date, "dd.MM.yyyy", new CultureInfo("ru-Ru"));
        readonly string _date;

        public BuildDateTimeAttribute(string buildDateTime) {
            _date = buildDateTime;
        }
    }
}
