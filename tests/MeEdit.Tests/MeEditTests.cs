using System;
using System.IO;
using Xunit;
using ME = meedit60.meedit60;

namespace MeEdit.Tests
{
    public class MeEditTests
    {
        // Two small records in mnemonic form, written by each test into its own file.
        const string Records =
            "=LDR  00000nam  2200000 a 4500\n=001  rec1\n=020  \\\\$a0306406152\n=245  10$aThe first book /$cby Ann.\n=650  \\0$aCats.\n\n" +
            "=LDR  00000nam  2200000 a 4500\n=001  rec2\n=020  \\\\$a0306406152\n=245  10$aThe first book /$cby Ann.\n=650  \\0$aDogs.\n\n";

        static string Mrk(string text = Records)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        static string Read(string path) => File.ReadAllText(path).Replace("\r\n", "\n");

        [Fact]
        public void AddsAFieldInTagOrder()
        {
            var me = new ME();
            string src = Mrk(), field = "=500  \\\\$aA note.";
            string outFile = me.AddField(ref src, ref field, ME.INSERT_BEFORE, out int count);
            string text = Read(outFile);
            Assert.Equal(2, count);
            Assert.Contains("=245  10$aThe first book /$cby Ann.\n=500  \\\\$aA note.\n=650", text);
        }

        [Fact]
        public void DeletesAFieldOnlyWhereItsTextMatches()
        {
            var me = new ME();
            string src = Mrk(), field = "=650", find = "Dogs";
            string outFile = me.DeleteField(ref src, ref field, ref find, 0, out int count);
            string text = Read(outFile);
            Assert.Equal(1, count);
            Assert.DoesNotContain("Dogs", text);
            Assert.Contains("=650  \\0$aCats.", text);
        }

        [Fact]
        public void EditsASubfield()
        {
            var me = new ME();
            string src = Mrk();
            string[] args = { "=245", "c", "Ann", "Bob" };
            int[] opts = { 0, (int)ME.TextCompare.text };
            string outFile = me.Edit_Subfield(ref src, ref args, ref opts, out int count);
            string text = Read(outFile);
            Assert.Equal(2, count);
            Assert.Contains("$cby Bob.", text);
            Assert.DoesNotContain("Ann", text);
        }

        [Fact]
        public void ReplacesWithARegularExpressionAndCaseFunctions()
        {
            var me = new ME();
            string src = Mrk(), find = @"\$a(Cats|Dogs)", replace = "$$aucase($1)";
            string outFile = me.Replace_Special(ref src, ref find, ref replace, (int)ME.TextCompare.regex, out int count);
            string text = Read(outFile);
            Assert.Equal(2, count);
            Assert.Contains("=650  \\0$aCATS.", text);
            Assert.Contains("=650  \\0$aDOGS.", text);
        }

        [Fact]
        public void CountsFieldsInATabReport()
        {
            var me = new ME();
            string src = Mrk(), dest = Path.GetTempFileName();
            me.GenerateFieldCountReport(src, dest, ME.ReportType.tab);
            string report = Read(dest);
            Assert.Contains("650\t\t2\t2\n\t$a\t\t2\n", report);
            Assert.Contains("245\t\t2\t2\n\t$a\t\t2\n\t$c\t\t2\n", report);
        }

        [Fact]
        public void ConvertsIsbn10And13AndRefusesABadOne()
        {
            var me = new ME();
            Assert.Equal("9780306406157", new meedit60.ISBN().GetISBN13("0306406152"));
            Assert.True(me.TryValidateISBN("9780306406157"));
            Assert.False(me.TryValidateISBN("0306406153"));
        }

        [Fact]
        public void DedupKeepsOneOfTwoEqualRecords()
        {
            var me = new ME();
            string dups = Path.GetTempFileName();
            string outFile = me.DedupRecords(Mrk(), dups, "020$a", "", ME.DedupOptions.removedups, out int count);
            Assert.Equal(1, count);
            Assert.Contains("=001  rec1", Read(outFile));
            Assert.DoesNotContain("rec2", Read(outFile));
            Assert.Contains("=001  rec2", Read(dups));
        }
    }
}
