using System;
using System.IO;

namespace Examples
{
    // Generates from a table structure (.ods) through 006's TableDefinition the SQL Server script
    // <Alias>.sql and the C# record wrapper C<Alias>.cs (as in craftsMgt/Database/Generated).
    public static class ZennoTroExample
    {
        public static int Run(string[] args)
        {
            if (args.Length < 2 || !File.Exists(args[0]))
            {
                Console.WriteLine("usage: zennotro <table.ods> <folder>");
                return 1;
            }
            var td = new zennoTro.TableDef.TableDefinition(args[0]);
            Directory.CreateDirectory(args[1]);
            File.WriteAllText(Path.Combine(args[1], td.Alias + ".sql"), td.sqlCodeAll());
            File.WriteAllText(Path.Combine(args[1], "C" + td.Alias + ".cs"), td.csCode());
            Console.WriteLine("{0}: {1} fields, {2} keys, record length {3}", td.Alias, td.Fields.Count, td.Keys.Count, td.RecordLength);
            return 0;
        }
    }
}
