using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace meUTF2MARC
{
	/// <summary>
	/// Turns Unicode text into MARC-8 bytes over the sets of this namespace. ASCII stays in G0 and
	/// ANSEL in G1; a character of another set escapes G0 to that set (ESC ( final, or ESC b / ESC p)
	/// and back to Basic Latin (ESC ( B) when ASCII follows or the text ends. Combining marks are
	/// written before their base letter. A character that no set holds is written as the
	/// numeric character reference &amp;#xXXXX;, the form the engine's CatchEntities reads back.
	/// </summary>
	public class MARC8Converter
	{
		private const string ToBasicLatin = "\x1B(B";
		private readonly ICharSet ansel = new ANSEL();
		private readonly ICharSet[] sets = { new Greek(), new Hebrew(), new ArabicBasic(), new ArabicExtended(), new Subscripts(), new Superscripts() };
		private readonly string[] escapes = { "\x1B(" + (char)Greek.GValue, "\x1B(" + (char)Hebrew.GValue, "\x1B(" + (char)ArabicBasic.GValue,
			"\x1B(" + (char)ArabicExtended.GValue, "\x1B" + (char)Subscripts.GValue, "\x1B" + (char)Superscripts.GValue };

		public byte[] UTF8toMARC8(string text)
		{
			List<byte> output = new List<byte>(text.Length + 8);
			int current = -1;   // the set in G0; -1 is Basic Latin
			string s = text.Normalize(NormalizationForm.FormD);
			int i = 0;
			while (i < s.Length)
			{
				int end = i + 1;
				if (!IsMark(s[i]))
				{
					while (end < s.Length && IsMark(s[end]))
					{
						end++;
					}
				}
				for (int k = i + 1; k < end; k++)
				{
					Write(s, k, output, ref current);
				}
				end = System.Math.Max(end, Write(s, i, output, ref current));
				i = end;
			}
			if (current != -1)
			{
				Append(output, ToBasicLatin);
			}
			return output.ToArray();
		}

		private static bool IsMark(char c)
		{
			return CharUnicodeInfo.GetUnicodeCategory(c) == UnicodeCategory.NonSpacingMark;
		}

		// Writes s[i] and returns the index after it (a surrogate pair takes two).
		private int Write(string s, int i, List<byte> output, ref int current)
		{
			char c = s[i];
			char f;
			if (c <= ' ' || c == '\x7F')
			{
				output.Add((byte)c);
				return i + 1;
			}
			if (current != -1 && sets[current].Character_Lookup(c, out f))
			{
				Put(output, f);
				return i + 1;
			}
			if (c < 0x80)
			{
				if (current != -1)
				{
					Append(output, ToBasicLatin);
					current = -1;
				}
				output.Add((byte)c);
				return i + 1;
			}
			if (ansel.Character_Lookup(c, out f))
			{
				Put(output, f);
				return i + 1;
			}
			for (int k = 0; k < sets.Length; k++)
			{
				if (sets[k].Character_Lookup(c, out f))
				{
					Append(output, escapes[k]);
					current = k;
					Put(output, f);
					return i + 1;
				}
			}
			int next = i + 1;
			int codepoint = c;
			if (char.IsHighSurrogate(c) && next < s.Length && char.IsLowSurrogate(s[next]))
			{
				codepoint = char.ConvertToUtf32(c, s[next]);
				next++;
			}
			string reference = "&#x" + codepoint.ToString("X4") + ";";
			for (int k = 0; k < reference.Length; k++)
			{
				Write(reference, k, output, ref current);
			}
			return next;
		}

		// A table value of '\0' means the character is dropped.
		private static void Put(List<byte> output, char f)
		{
			if (f != '\0')
			{
				output.Add((byte)f);
			}
		}

		private static void Append(List<byte> output, string codes)
		{
			foreach (char c in codes)
			{
				output.Add((byte)c);
			}
		}
	}
}
