using Newtonsoft.Json;
using System;
using System.Runtime.Serialization;
using System.Text;
using ZatcaParser.Logging;

namespace ZatcaParser.Extensions
{
    /// <summary>The helpers of ZatcaHelpers (left out of the build) that 027 and the parser call.</summary>
    public static class ZatcaExtensions
    {
        /// <summary>Null instead of an exception for invalid JSON; the message is logged.</summary>
        public static T TryDeserialize<T>(this string str) where T : class
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(str);
            }
            catch (Exception e)
            {
                ZatcaLogger.Error(e.Message);
                return null;
            }
        }

        public static string GetEnumMemberValue(this Enum enumItem)
        {
            var attributes = enumItem.GetType().GetMember(enumItem.ToString())[0].GetCustomAttributes(typeof(EnumMemberAttribute), false);
            return attributes.Length > 0 ? ((EnumMemberAttribute)attributes[0]).Value : null;
        }

        public static string Base64Decode(this string text) => Encoding.UTF8.GetString(Convert.FromBase64String(text));

        public static string Base64Encode(this string text) => string.IsNullOrEmpty(text) ? string.Empty : Convert.ToBase64String(Encoding.UTF8.GetBytes(text));

        private static int NumberDigits => System.Globalization.CultureInfo.CurrentCulture.NumberFormat.CurrencyDecimalDigits;

        /// <summary>
        /// zatca: two places, midpoint up (school rules); otherwise the culture's currency digits, midpoint to even.
        /// </summary>
        public static decimal Round2(this decimal value, bool zatca = false)
        {
            if (zatca)
            {
                decimal floor100 = decimal.Floor(value * 100) * 10;
                if (decimal.Floor(value * 1000) - floor100 >= 5) floor100 += 10;
                return decimal.Round(floor100 / 1000, 2);
            }
            return decimal.Round(value, NumberDigits);
        }

        public static decimal Round2(this decimal? value, bool zatca = false) => value.GetValueOrDefault().Round2(zatca);
    }
}
