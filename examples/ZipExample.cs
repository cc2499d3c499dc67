using System;
using System.IO;

namespace Examples
{
    // Lists a zip through 004's COM class zipReader and extracts its files into a folder.
    public static class ZipExample
    {
        public static int Run(string[] args)
        {
            var reader = new craftsCompress22.zipReader();
            if (args.Length < 2 || !reader.Open(args[0]))
            {
                Console.WriteLine("usage: zip <file.zip> <folder> (the file must be a zip)");
                return 1;
            }
            for (int i = 0; i < reader.GetEntryCount(); i++)
            {
                var entry = reader.GetEntry(i);
                Console.WriteLine("{0}\t{1}", entry.GetFullName(), entry.GetLength());
                if (entry.GetIsFolder()) continue;
                string target = Path.Combine(args[1], entry.GetFullName());
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                entry.SaveTo(target);
            }
            reader.Close();
            return 0;
        }
    }
}
