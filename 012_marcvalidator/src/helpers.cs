using marcvalidator;
using System.Text;
using System.Globalization;

namespace marcvalidator
{
  internal class helpers
  {
    internal static bool IsLegalUnicode(
        string str_org,
        Encoding encoding)
    {
      string? str = "";
      try
      {
        // This is a reference comparison, so other UTF8Encoding instances still take the
        // conversion path.
        if (encoding != null && encoding != (object)Encoding.UTF8)
        {
          // First get the bytes
          byte[] bytes = encoding.GetBytes(str_org);
          // Then convert with the correct encoding
          str = Encoding.UTF8.GetString(bytes);
        }
        else
        {
          str = str_org;
        }
      }
      catch
      {
        // An encoder with an exception fallback throws on unmappable text, which counts as
        // invalid.
        return false;
      }

      // Iterate over each code point in the string.
      //
      // Surrogates and unassigned code points are rejected.
      //
      // see https://unicode.org/faq/private_use.html#nonchar4
      for (int i = 0; i < str.Length; i++)
      {
        // For a valid surrogate pair this gives the category of the combined code point; only a
        // lone surrogate yields Surrogate.
        UnicodeCategory category = char.GetUnicodeCategory(str, i);

        if (category == UnicodeCategory.Surrogate)
        {
          return false;
        }
        else if (category == UnicodeCategory.OtherNotAssigned)
        {
          return false;
        }
        else if (char.IsHighSurrogate(str, i))
        {
          // Skip the low half of a pair that was already checked as one code point.
          i++;
        }
      }

      return true;
    }
  }
}
