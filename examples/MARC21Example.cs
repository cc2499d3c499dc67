using System;
using System.IO;
using MARCEngine7;

namespace Examples
{
    // Plays a COM caller of 014's MARC21: breaks a binary MARC file into mnemonic text (.mrk) and
    // makes binary MARC from that text again.
    // "Examples.exe marc21 in.mrc out.mrk out.mrc [marc8|utf8]"
    public static class MARC21Example
    {
        public static int Run(string[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("usage: Examples.exe marc21 in.mrc out.mrk out.mrc [marc8|utf8]");
                return 1;
            }
            string mode = args.Length > 3 ? args[3].ToLower() : "";
            using (MARC21 engine = new MARC21())
            {
                MARC21_Interface com = engine;
                com.SetTempPath = Path.GetTempPath();
                Console.WriteLine("MARC engine " + com.MarcEngine_Version);

                int breakFlag = mode == "utf8" ? (int)MARC21.MarcFile_Enums.utf8 : mode == "marc8" ? (int)MARC21.MarcFile_Enums.marc8 : (int)MARC21.MarcFile_Enums.def;
                int records = com.MarcFileEx(args[0], args[1], breakFlag);
                Console.WriteLine("MarcFileEx: " + records + " records to " + args[1] + ", error " + com.GetError);
                if (records <= 0 || com.GetError != 0)
                {
                    return 2;
                }

                int makeFlag = mode == "utf8" ? (int)MARC21.MMaker_Enums.utf8 : mode == "marc8" ? (int)MARC21.MMaker_Enums.marc8 : (int)MARC21.MMaker_Enums.def;
                records = com.MMakerEx(args[1], args[2], makeFlag);
                Console.WriteLine("MMakerEx: " + records + " records to " + args[2] + ", error " + com.GetError);
                return records > 0 && com.GetError == 0 ? 0 : 3;
            }
        }
    }
}
