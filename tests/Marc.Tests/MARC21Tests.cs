using System;
using System.IO;
using System.Text;
using MARCEngine7;
using Xunit;

namespace Marc.Tests
{
	public class MARC21Tests : IDisposable
	{
		private readonly string dir = Path.Combine(Path.GetTempPath(), "marc21tests" + Guid.NewGuid().ToString("N"));

		public MARC21Tests() { Directory.CreateDirectory(dir); }
		public void Dispose() { try { Directory.Delete(dir, true); } catch { } }

		private string PathOf(string name) { return Path.Combine(dir, name); }

		private string SampleMarc()
		{
			string mrk = PathOf("sample.mrk"), mrc = PathOf("sample.mrc");
			File.WriteAllText(mrk, EngineTests.Mnemonic);
			int err;
			new mengine60.mengine60().ReadMnemonic(ref mrk, ref mrc, out err);
			return mrc;
		}

		[Fact]
		public void MarcFileAndMMakerRoundTripThroughComInterface()
		{
			string mrc = SampleMarc();
			using (MARC21 engine = new MARC21())
			{
				MARC21_Interface com = engine;
				com.SetTempPath = dir;
				Assert.Equal(2, com.MarcFile(mrc, PathOf("out.mrk")));
				Assert.Equal(0, com.GetError);
				Assert.Contains("$aCaf{acute}e$cby me.", File.ReadAllText(PathOf("out.mrk")));
				Assert.Equal(2, com.MMaker(PathOf("out.mrk"), PathOf("out.mrc")));
				Assert.Equal(File.ReadAllBytes(mrc), File.ReadAllBytes(PathOf("out.mrc")));
			}
		}

		[Fact]
		public void MarcFileOfTextFileReportsEngineError()
		{
			File.WriteAllText(PathOf("text.mrc"), "not a MARC record at all");
			using (MARC21 engine = new MARC21())
			{
				Assert.Equal(0, engine.MarcFile(PathOf("text.mrc"), PathOf("text.mrk")));
				Assert.Equal(mengine60.mengine60.ERR_NOTMARC, engine.GetError);
			}
		}

		[Fact]
		public void DeleteFieldRemovesLinesFromBinaryMarc()
		{
			string mrc = SampleMarc();
			using (MARC21 engine = new MARC21())
			{
				Assert.Equal(3, engine.Delete_Field(mrc, "=001\t=008"));
				string text = engine.MARC2Stream(Encoding.GetEncoding(1252).GetString(File.ReadAllBytes(mrc)));
				Assert.DoesNotContain("=001", text);
				Assert.DoesNotContain("=008", text);
				Assert.Contains("=245  00$aPlain {dollar}5 title", text);
			}
		}
	}
}
