/*
 * Translates extended Arabic-script letters, those outside the basic set, plus two combining marks
 * into single-byte codes from '!' through '~'. The constructor fills the hash table once, and
 * Character_Lookup only reads it. These codes overlap those of ArabicBasic and ANSEL, so a byte
 * has meaning only together with the set that produced it, and a caller has to know which set it
 * consulted.
 */
using System.Collections;

namespace meUTF2MARC
{
	/// <summary>
	///    Summary description for ArabicExtended.
	/// </summary>
	public class ArabicExtended : ICharSet
	{
		internal const int GValue = 52;
		private Hashtable hashChars = new Hashtable(128);

		public ArabicExtended()
		{
			// START CONSTRUCTION OF ARABIC EXTENDED CHARACTER SET WITH UNICODE CHARACTER MATCHES
			hashChars.Add('۽', '!');
			hashChars.Add('ٲ', '"');
			hashChars.Add('ٳ', '#');
			hashChars.Add('ٹ', '$');
			hashChars.Add('ٺ', '%');
			hashChars.Add('ٻ', '&');
			hashChars.Add('ټ', '\'');
			hashChars.Add('ٽ', '(');
			hashChars.Add('پ', ')');
			hashChars.Add('ٿ', '*');
			hashChars.Add('ڀ', '+');
			hashChars.Add('ځ', ',');
			hashChars.Add('ڂ', '-');
			hashChars.Add('ڃ', '.');
			hashChars.Add('ڄ', '/');
			hashChars.Add('څ', '0');
			hashChars.Add('چ', '1');
			hashChars.Add('ڿ', '2');
			hashChars.Add('ڇ', '3');
			hashChars.Add('ڈ', '4');
			hashChars.Add('ډ', '5');
			hashChars.Add('ڊ', '6');
			hashChars.Add('ڋ', '7');
			hashChars.Add('ڌ', '8');
			hashChars.Add('ڍ', '9');
			hashChars.Add('ڎ', ':');
			hashChars.Add('ڏ', ';');
			hashChars.Add('ڐ', '<');
			hashChars.Add('ڑ', '=');
			hashChars.Add('ڒ', '>');
			hashChars.Add('ړ', '?');
			hashChars.Add('ڔ', '@');
			hashChars.Add('ڕ', 'A');
			hashChars.Add('ږ', 'B');
			hashChars.Add('ڗ', 'C');
			hashChars.Add('ژ', 'D');
			hashChars.Add('ڙ', 'E');
			hashChars.Add('ښ', 'F');
			hashChars.Add('ڛ', 'G');
			hashChars.Add('ڜ', 'H');
			hashChars.Add('ۺ', 'I');
			hashChars.Add('ڝ', 'J');
			hashChars.Add('ڞ', 'K');
			hashChars.Add('ۻ', 'L');
			hashChars.Add('ڟ', 'M');
			hashChars.Add('ڠ', 'N');
			hashChars.Add('ۼ', 'O');
			hashChars.Add('ڡ', 'P');
			hashChars.Add('ڢ', 'Q');
			hashChars.Add('ڣ', 'R');
			hashChars.Add('ڤ', 'S');
			hashChars.Add('ڥ', 'T');
			hashChars.Add('ڦ', 'U');
			hashChars.Add('ڧ', 'V');
			hashChars.Add('ڨ', 'W');
			hashChars.Add('ک', 'X');
			hashChars.Add('ڪ', 'Y');
			hashChars.Add('ګ', 'Z');
			hashChars.Add('ڬ', '[');
			hashChars.Add('ڭ', '\\');
			hashChars.Add('ڮ', ']');
			hashChars.Add('گ', '^');
			hashChars.Add('ڰ', '_');
			hashChars.Add('ڱ', '`');
			hashChars.Add('ڲ', 'a');
			hashChars.Add('ڳ', 'b');
			hashChars.Add('ڴ', 'c');
			hashChars.Add('ڵ', 'd');
			hashChars.Add('ڶ', 'e');
			hashChars.Add('ڷ', 'f');
			hashChars.Add('ڸ', 'g');
			hashChars.Add('ں', 'h');
			hashChars.Add('ڻ', 'i');
			hashChars.Add('ڼ', 'j');
			hashChars.Add('ڽ', 'k');
			hashChars.Add('ڹ', 'l');
			hashChars.Add('ھ', 'm');
			hashChars.Add('ۀ', 'n');
			hashChars.Add('ۄ', 'o');
			hashChars.Add('ۅ', 'p');
			hashChars.Add('ۆ', 'q');
			hashChars.Add('ۊ', 'r');
			hashChars.Add('ۋ', 's');
			hashChars.Add('ۍ', 't');
			hashChars.Add('ێ', 'u');
			hashChars.Add('ې', 'v');
			hashChars.Add('ے', 'w');
			hashChars.Add('ۓ', 'x');
			// Combining breve and caron map to '}' and '~' here, but to 'æ' and 'é' in ANSEL, so
			// the same character yields different codes depending on the set.
			hashChars.Add('̆', '}');
			hashChars.Add('̌', '~');
			// END OF ARABIC EXTENDED CHARACTER SET CONSTRUCTION
		}

		/// <summary>
		/// Returns true and the mapped code for a key in the table; otherwise returns false with f
		/// set to '\0'. The check and the read are two separate hash lookups.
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
