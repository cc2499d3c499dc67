using System;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;
using ME = meedit60.meedit60;

namespace MeEdit.Tests
{
    public class RecordJobTests
    {
        const string Record =
            "=LDR  00000nam  2200000 a 4500\n=245  14$aThe cat book /$cby Ann.\n=100  1\\$aSmith, John.\n=001  rec1\n" +
            "=020  \\\\$a0306406152\n=260  \\\\$aNew York :$bPub.,$cc2005.\n=650  \\0$aCats.\n=040  \\\\$aDLC$cDLC\n\n";

        static string Mrk(string text = Record)
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, text);
            return path;
        }

        static string Read(string path) => File.ReadAllText(path).Replace("\r\n", "\n");

        [Fact]
        public void SortsFieldsIntoTagOrder()
        {
            string src = Mrk();
            string text = Read(new ME().SortFields(ref src));
            Assert.Contains("=LDR  00000nam  2200000 a 4500\n=001  rec1\n=020  \\\\$a0306406152\n=040  \\\\$aDLC$cDLC\n=100", text);
        }

        [Fact]
        public void MergesFieldsOfTheMatchingRecord()
        {
            string merge = Mrk("=LDR  00000nam  2200000 a 4500\n=001  x\n=020  \\\\$a0306406152\n=500  \\\\$aMerged note.\n\n" +
                               "=LDR  00000nam  2200000 a 4500\n=001  y\n=020  \\\\$a999\n=500  \\\\$aOther note.\n\n");
            string dest = Path.GetTempFileName();
            Assert.Equal(1, new ME().Merge_MARC21_Records(Mrk(), dest, merge, "=020", -1, "500", false));
            Assert.Contains("=260  \\\\$aNew York :$bPub.,$cc2005.\n=500  \\\\$aMerged note.\n=650", Read(dest));
            Assert.DoesNotContain("Other note", Read(dest));
        }

        [Fact]
        public void MovesASubfieldIntoANewField()
        {
            string src = Mrk();
            string[] from = { "=650", "**", "a", "" }, to = { "=690", "\\\\", "a", "", "false" };
            int[] opts = { 0, 0, 0, 0 };
            string text = Read(new ME().Swap_Fields(ref src, ref from, ref to, ref opts, out int count));
            Assert.Equal(1, count);
            Assert.DoesNotContain("=650", text);
            Assert.Contains("=690  \\\\$aCats.", text);
        }

        [Fact]
        public void TurnsAnAacr2RecordIntoRda()
        {
            var options = new ME.RDAFields { f336 = true, f337_338 = true, f260 = true, f264_sign = true, f040 = true, f100_e = true };
            string text = Read(new ME().AACR2TwoRDA(Mrk(), options, "", out int count));
            Assert.Contains("=100  1\\$aSmith, John,$eauthor.", text);
            Assert.Contains("=264  \\1$aNew York :$bPub.,$c[2005].\n=264  \\4$c©2005", text);
            Assert.Contains("=336  \\\\$atext$btxt$2rdacontent\n=337  \\\\$aunmediated$bn$2rdamedia\n=338  \\\\$avolume$bnc$2rdacarrier", text);
            Assert.Contains("=040  \\\\$aDLC$beng$erda$cDLC", text);
        }

        [Fact]
        public void AddsAnLcCutterForTheMainEntry()
        {
            string src = Mrk();
            Assert.Contains("=090  \\\\$b.S65", Read(new ME().GenerateCutter(ref src, "090")));
        }

        [Fact]
        public void BuildsLinksFromALabelService()
        {
            // A local stand-in of the label services: "Cats" is sent on to its record, any other
            // heading is unknown. (A plain socket: HttpListener fails under Mono once the code page
            // provider is registered.)
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string local = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(() =>
            {
                while (true)
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var stream = client.GetStream())
                    {
                        string path = new StreamReader(stream).ReadLine().Split(' ')[1];
                        string answer = path == "/label/Cats" ? "302 Found\r\nLocation: " + local + "/subjects/sh85021262"
                            : path.StartsWith("/subjects/") ? "200 OK" : "404 Not Found";
                        byte[] b = Encoding.ASCII.GetBytes("HTTP/1.1 " + answer + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                        stream.Write(b, 0, b.Length);
                    }
                }
            });
            var services = melinked_data.resolve_element.LabelServices;
            var saved = new Dictionary<melinked_data.resolve_element.LinkResolverService, string>(services);
            foreach (var k in saved.Keys)
                services[k] = local + "/label/";
            try
            {
                string dest = Path.GetTempFileName();
                Assert.Equal(dest, new ME().BuildLinks(Mrk(), dest, new Hashtable()));
                Assert.Contains("=650  \\0$aCats.$0" + local + "/subjects/sh85021262\n", Read(dest));
                Assert.Contains("=100  1\\$aSmith, John.\n", Read(dest));
            }
            finally
            {
                foreach (var k in saved.Keys)
                    services[k] = saved[k];
                listener.Stop();
            }
        }
    }
}
