/*
 * Maps single Unicode characters to their ANSEL byte values. The constructor fills a hash table
 * once, and Character_Lookup then answers one character at a time, reporting through its return
 * value whether a mapping exists. Several keys share a value, and a few map to '\0'.
 */
using System.Collections;

namespace meUTF2MARC
{
	/// <summary>
	///    Summary description for ANSEL.
	/// </summary>
	public class ANSEL : ICharSet
	{
		internal const int GValue = 66;
		/// <summary>
		/// Keys and values are boxed chars. 128 is only the starting capacity, so the table grows
		/// if more entries are added.
		/// </summary>
		private Hashtable hashChars = new Hashtable(128);

		public ANSEL()
		{
			// START CONSTRUCTION OF ANSEL CHARACTER SET WITH UNICODE CHARACTER MATCHES
			hashChars.Add('‌', '\x8E');
			hashChars.Add('Ł', '¡');
			hashChars.Add('Ø', '¢');
			hashChars.Add('Đ', '£');
			hashChars.Add('Þ', '¤');
			hashChars.Add('Æ', '¥');
			hashChars.Add('Œ', '¦');
			hashChars.Add('ʹ', '§');
			hashChars.Add('·', '¨');
			hashChars.Add('♭', '©');
			hashChars.Add('®', 'ª');
			hashChars.Add('±', '«');
			hashChars.Add('Ơ', '¬');
			hashChars.Add('Ư', '­');
			hashChars.Add('ʾ', '®');
			hashChars.Add('ʼ', '®');
			hashChars.Add('ʻ', '°');
			hashChars.Add('ł', '±');
			hashChars.Add('ø', '²');
			hashChars.Add('đ', '³');
			hashChars.Add('þ', '´');
			hashChars.Add('æ', 'µ');
			hashChars.Add('œ', '¶');
			hashChars.Add('ʺ', '·');
			hashChars.Add('ı', '¸');
			hashChars.Add('£', '¹');
			hashChars.Add('ð', 'º');
			hashChars.Add('ơ', '¼');
			hashChars.Add('ư', '½');
			hashChars.Add('°', 'À');
			hashChars.Add('ℓ', 'Á');
			hashChars.Add('℗', 'Â');
			hashChars.Add('©', 'Ã');
			hashChars.Add('♯', 'Ä');
			hashChars.Add('¿', 'Å');
			hashChars.Add('¡', 'Æ');
			hashChars.Add('ß', 'Ç');
			hashChars.Add('€', 'È');
			hashChars.Add('̉', 'à');
			hashChars.Add('̀', 'á');
			hashChars.Add('́', 'â');
			hashChars.Add('̂', 'ã');
			hashChars.Add('̃', 'ä');
			hashChars.Add('̄', 'å');
			hashChars.Add('̆', 'æ');
			hashChars.Add('̇', 'ç');
			hashChars.Add('̈', 'è');
			hashChars.Add('̌', 'é');
			hashChars.Add('̊', 'ê');
			hashChars.Add('͡', 'ë');
			hashChars.Add('̕', 'í');
			hashChars.Add('̋', 'î');
			hashChars.Add('̐', 'ï');
			hashChars.Add('̧', 'ð');
			hashChars.Add('̨', 'ñ');
			hashChars.Add('̣', 'ò');
			hashChars.Add('̤', 'ó');
			hashChars.Add('̥', 'ô');
			hashChars.Add('̳', 'õ');
			hashChars.Add('̲', 'ö');
			hashChars.Add('̦', '÷');
			hashChars.Add('̜', 'ø');
			hashChars.Add('̮', 'ù');
			hashChars.Add('͠', 'ú');
			hashChars.Add('̓', 'þ');
			hashChars.Add('︠', 'ë');
			// These entries map to '\0', so a lookup for them returns true with f set to '\0'.
			hashChars.Add('︡', '\0');
			hashChars.Add('︢', 'û');
			hashChars.Add('︣', '\0');
			// END OF ANSEL CHARACTER SET CONSTRUCTION
		}

		/// <summary>
		/// Callers must test the returned bool rather than f, because a hit can yield '\0'. A miss
		/// also sets f to '\0', since an out parameter must be assigned on every path. Example: 'Ł'
		/// gives true and '¡'.
		/// </summary>
		public bool Character_Lookup(char c, out char f)
		{
			if (hashChars.ContainsKey(c))
			{
				f = (char)hashChars[c];
				return true;
			}
			f = '\0';
			return false;
		}
	}
}
