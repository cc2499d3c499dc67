using System.IO;
using System.IO.Compression;
using Xunit;

namespace Basic.Tests
{
    public class ZipReaderTests
    {
        [Fact]
        public void ListsAndExtractsAZip()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            string zip = Path.Combine(dir, "a.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                using (var w = new StreamWriter(archive.CreateEntry("docs/readme.txt").Open())) w.Write("hello");
                archive.CreateEntry("empty/");
            }
            var reader = new craftsCompress22.zipReader();
            Assert.True(reader.Open(zip));
            Assert.Equal(2, reader.GetEntryCount());
            var entry = reader.GetEntry(0);
            Assert.Equal("readme.txt", entry.GetName());
            Assert.False(entry.GetIsFolder());
            Assert.True(reader.GetEntry(1).GetIsFolder());
            string target = Path.Combine(dir, "out.txt");
            Assert.True(entry.SaveTo(target));
            Assert.Equal("hello", File.ReadAllText(target));
            reader.Close();
        }

        [Fact]
        public void OpenRefusesAFileThatIsNoZip()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "not a zip");
            Assert.False(new craftsCompress22.zipReader().Open(file));
        }
    }

    public class TransliterationTests
    {
        [Fact]
        public void UkrainianBothWays()
        {
            var t = new teltaRia.clsUkrainian();
            Assert.Equal("Житомир", t.Transliterated2Ukrainian("Z\ufe20h\ufe21ytomyr").Trim());
            Assert.Equal("Kyïv", t.Ukrainian2Transliterated("Київ").Trim());
        }

        [Fact]
        public void BelorussianBothWays()
        {
            var t = new teltaRia.clsBelorussian();
            Assert.Equal("Гродна", t.Transliterated2Belorussian("Hrodna").Trim());
            Assert.Equal("Barysa", t.Belorussian2Transliterated("Барыса").Trim());
        }
    }
}
