/*
 * Translates Unicode Arabic letters, Arabic-Indic digits, Arabic punctuation and a set of ASCII
 * symbols into single-byte codes held in a hash table built by the constructor. Character_Lookup
 * only reads that table, so one instance can serve any number of lookups after construction.
 * Characters absent from the table, such as Latin letters, are reported as misses.
 */
using System.Collections;

namespace meUTF2MARC
{
	/// <summary>
	///    Summary description for ArabicBasic.
	/// </summary>
	public class ArabicBasic : ICharSet
	{
		internal const int GValue = 51;
		private Hashtable hashChars = new Hashtable(128);

		public ArabicBasic()
		{
			// START CONSTRUCTION OF ARABIC BASIC CHARACTER SET WITH UNICODE CHARACTER MATCHES
			hashChars.Add('!', '!');
			hashChars.Add('"', '"');
			hashChars.Add('#', '#');
			hashChars.Add('$', '$');
			hashChars.Add('٪', '%');
			hashChars.Add('&', '&');
			hashChars.Add('\'', '\'');
			hashChars.Add('(', '(');
			hashChars.Add(')', ')');
			hashChars.Add('٭', '*');
			hashChars.Add('+', '+');
			hashChars.Add('،', ',');
			hashChars.Add('-', '-');
			hashChars.Add('.', '.');
			hashChars.Add('/', '/');
			// Arabic-Indic digits map to the ASCII digits in order, for example '٣' to '3'.
			hashChars.Add('٠', '0');
			hashChars.Add('١', '1');
			hashChars.Add('٢', '2');
			hashChars.Add('٣', '3');
			hashChars.Add('٤', '4');
			hashChars.Add('٥', '5');
			hashChars.Add('٦', '6');
			hashChars.Add('٧', '7');
			hashChars.Add('٨', '8');
			hashChars.Add('٩', '9');
			hashChars.Add(':', ':');
			hashChars.Add('؛', ';');
			hashChars.Add('<', '<');
			hashChars.Add('=', '=');
			hashChars.Add('>', '>');
			hashChars.Add('؟', '?');
			// Letter codes start at 'A' and continue into lowercase after the bracket entries, so
			// the ASCII letters produced here are codes for Arabic letters, not Latin text.
			hashChars.Add('ء', 'A');
			hashChars.Add('آ', 'B');
			hashChars.Add('أ', 'C');
			hashChars.Add('ؤ', 'D');
			hashChars.Add('إ', 'E');
			hashChars.Add('ئ', 'F');
			hashChars.Add('ا', 'G');
			hashChars.Add('ب', 'H');
			hashChars.Add('ة', 'I');
			hashChars.Add('ت', 'J');
			hashChars.Add('ث', 'K');
			hashChars.Add('ج', 'L');
			hashChars.Add('ح', 'M');
			hashChars.Add('خ', 'N');
			hashChars.Add('د', 'O');
			hashChars.Add('ذ', 'P');
			hashChars.Add('ر', 'Q');
			hashChars.Add('ز', 'R');
			hashChars.Add('س', 'S');
			hashChars.Add('ش', 'T');
			hashChars.Add('ص', 'U');
			hashChars.Add('ض', 'V');
			hashChars.Add('ط', 'W');
			hashChars.Add('ظ', 'X');
			hashChars.Add('ع', 'Y');
			hashChars.Add('غ', 'Z');
			hashChars.Add('[', '[');
			hashChars.Add(']', ']');
			hashChars.Add('ـ', '`');
			hashChars.Add('ف', 'a');
			hashChars.Add('ق', 'b');
			hashChars.Add('ك', 'c');
			hashChars.Add('ل', 'd');
			hashChars.Add('م', 'e');
			hashChars.Add('ن', 'f');
			hashChars.Add('ه', 'g');
			hashChars.Add('و', 'h');
			hashChars.Add('ى', 'i');
			hashChars.Add('ي', 'j');
			hashChars.Add('ً', 'k');
			hashChars.Add('ٌ', 'l');
			hashChars.Add('ٍ', 'm');
			hashChars.Add('َ', 'n');
			hashChars.Add('ُ', 'o');
			hashChars.Add('ِ', 'p');
			hashChars.Add('ّ', 'q');
			hashChars.Add('ْ', 'r');
			hashChars.Add('ٱ', 's');
			hashChars.Add('ٰ', 't');
			hashChars.Add('٬', 'x');
			// Curly quotes are keyed separately from the straight '"' above, because the table
			// matches exact characters only.
			hashChars.Add('”', 'y');
			hashChars.Add('“', 'z');
			// END OF ARABIC BASIC CHARACTER SET CONSTRUCTION
		}

		/// <summary>
		/// A hit unboxes the stored char into f and returns true. A miss returns false with f set
		/// to '\0'.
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
