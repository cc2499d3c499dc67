using System;
using saDtaConvert2;

namespace Examples
{
    // "Examples.exe sadtaconvert lv.x86 out.p86": loads a bill of quantities in any format the
    // saDtaConvert2 loader reads, prints its type and messages and writes it as GAEB 2000.
    public static class SaDtaConvertExample
    {
        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: sadtaconvert <lv file> <gaeb 2000 file>");
                return 1;
            }
            saLVLoader loader = new saLVLoader();
            if (!loader.LoadFile(args[0]))
            {
                Console.WriteLine(loader.GetMessages());
                return 2;
            }
            IsaLVReader reader = loader.GetLVReader();
            IsaGaeb2kHandler gaeb = reader.KonvertToGaeb2k();
            Console.WriteLine("Ursprungsformat " + reader.GetOrgType() + ", Datenphase " + reader.GetOrgDP() +
                              ", konvertierbar in GAEB-2000 " + reader.GetTitle());
            Console.WriteLine(reader.GetMessages());
            if (gaeb == null || !gaeb.SaveToFile(args[1]))
                return 3;
            Console.WriteLine("geschrieben: " + args[1]);
            return 0;
        }
    }
}
