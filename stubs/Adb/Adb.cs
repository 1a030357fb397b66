// Stand-in for adb.exe, the Android Debug Bridge that part 028 (ActualizarVersion) runs to install a new app on a
// nurse console. No Android device can be had here: it records each call (its arguments, one line) in adb.log beside
// it, and refuses an "install" whose package file is missing, as adb does.
using System;
using System.IO;

namespace Adb
{
    public static class Programa
    {
        public static int Main(string[] args)
        {
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "adb.log"), string.Join(" ", args) + Environment.NewLine);
            int instalar = Array.IndexOf(args, "install");
            if (instalar >= 0 && !File.Exists(args[args.Length - 1]))
            {
                Console.Error.WriteLine("adb: failed to stat " + args[args.Length - 1] + ": No such file or directory");
                return 1;
            }
            return 0;
        }
    }
}
