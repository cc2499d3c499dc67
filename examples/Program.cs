using System;

namespace Examples
{
    // Runs the example named by the first argument: "Examples.exe zip a.zip outdir" calls ZipExample.Run.
    public static class Program
    {
        public static int Main(string[] args)
        {
            Type example = args.Length > 0 ? Type.GetType("Examples." + args[0] + "Example", false, true) : null;
            if (example == null)
            {
                Console.WriteLine("usage: Examples.exe <example> [arguments]; examples: zip");
                return 1;
            }
            string[] rest = new string[args.Length - 1];
            Array.Copy(args, 1, rest, 0, rest.Length);
            return (int)example.GetMethod("Run").Invoke(null, new object[] { rest });
        }
    }
}
