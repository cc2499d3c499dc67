using System.Text;
using Xunit;

namespace Marc.Tests
{
	public class CharacterConversionTests
	{
		private static string Latin1(byte[] b) { return Encoding.GetEncoding(1252).GetString(b); }

		[Fact]
		public void Marc8DecodesAnselGreekHebrewAndCyrillic()
		{
			string marc8 = "Caf\u00E2" + "e " + "\x1B(S\x22\x61\x62" + "\x1B(B " + "\x1B(2\x60\x61" + "\x1B(B " +
				"\x1B(N\x6D\x4F\x53\x4B\x57\x41" + "\x1B(B " + "\x1B)Q\xC4";
			string unicode = new marc82utf8.MARCDictionary().MARC8UTF8(marc8);
			Assert.Equal("Cafe\u0301 \u03B1\u0301\u03B2 \u05D0\u05D1 \u041C\u043E\u0441\u043A\u0432\u0430 \u0451", unicode);
		}

		[Fact]
		public void Marc8ByteNoSetMapsBecomesReplacementCharacter()
		{
			Assert.Equal("a\uFFFDb", new marc82utf8.MARCDictionary().MARC8UTF8("a\u00AF" + "b"));
		}

		[Fact]
		public void MarcDictionaryNormalizesToTheChosenForm()
		{
			var dict = new marc82utf8.MARCDictionary { UTFNormalize = NormalizationForm.FormC };
			Assert.Equal("Caf\u00E9", dict.MARC8UTF8("Caf\u00E2" + "e"));
		}

		[Fact]
		public void UnicodeEncodesToMarc8AndBack()
		{
			string text = "Caf\u00E9 \u03B1\u03B2!";
			byte[] marc8 = new meUTF2MARC.MARC8Converter().UTF8toMARC8(text);
			Assert.Equal(Latin1(new byte[] { 0x43, 0x61, 0x66, 0xE2, 0x65, 0x20, 0x1B, 0x28, 0x53, 0x61, 0x62, 0x1B, 0x28, 0x42, 0x21 }), Latin1(marc8));
			var dict = new marc82utf8.MARCDictionary { UTFNormalize = NormalizationForm.FormC };
			Assert.Equal(text, dict.MARC8UTF8(Latin1(marc8)));
		}

		[Fact]
		public void CharacterNoSetHoldsBecomesNumericReference()
		{
			byte[] marc8 = new meUTF2MARC.MARC8Converter().UTF8toMARC8("a\u4E2D\u03B1");
			Assert.Equal("a&#x4E2D;\x1B(Sa\x1B(B", Latin1(marc8));
		}
	}
}
