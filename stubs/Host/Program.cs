/*
 * Starts the app on the phone stand-in: dotnet run --project stubs/Host -- <surroundings file>.
 * Each line typed on standard input is one phrase the speech recogniser hears; Ctrl+C ends it.
 */
using System;
using System.IO;
using System.Threading;

namespace GarreTro.Host
{
    static class Program
    {
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: GarreTro.Host <surroundings file>");
                return 2;
            }
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            using (var phone = Phone.Start(File.ReadAllText(args[0])))
            {
                new Thread(() =>
                {
                    string line;
                    while ((line = Console.ReadLine()) != null)
                        phone.Invoke(() => phone.Speech.Hear(line));
                }) { IsBackground = true }.Start();
                stop.Wait();
            }
            return 0;
        }
    }
}
