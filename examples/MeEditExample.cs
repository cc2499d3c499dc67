using System;
using System.IO;

namespace Examples
{
    // The record-editing library (024) as cmarcedit and the task runner call it:
    // "Examples.exe meedit records.mrk <find regex> <replacement> report.txt" replaces in a copy
    // of the records, prints its path and the count, and writes the field-count report of the result.
    public static class MeEditExample
    {
        public static int Run(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("usage: meedit <records.mrk> <find regex> <replacement> <report.txt>");
                return 1;
            }
            var editor = new meedit60.meedit60();
            string source = args[0], find = args[1], replace = args[2];
            string result = editor.Replace_Special(ref source, ref find, ref replace, (int)meedit60.meedit60.TextCompare.regex, out int count);
            Console.WriteLine(result + "\t" + count + " replacements");
            editor.GenerateFieldCountReport(result, args[3], meedit60.meedit60.ReportType.tab);
            Console.Write(File.ReadAllText(args[3]));
            return 0;
        }
    }
}
