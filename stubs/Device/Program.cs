// Stand-in for the phone: the console program. It starts the phone (Phone) and gives it the commands it reads, one a
// line, typed or from a script file; between commands it keeps the UI loop running and prints the screen when it
// changed and the loop is idle.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;

namespace Device
{
    public static class Program
    {
        const string Usage = "usage: Device [--data <folder>] [--nfc <payload>] [<script file>]\n" +
            "  --data   the phone's data folder (database, preferences, secure storage, downloads); default " + "~/.ralriNia-phone\n" +
            "  --nfc    the app is started by a tag holding the payload (an NDEF record of the app's MIME type)\n" +
            "  script   commands, one a line, run in turn once the screen is idle; without it they are read from the input\n" +
            "commands: tap <text> | type <text> <value> | back | menu | nfc <payload> | qr <text> | gps <lat> <lon> |\n" +
            "          beacon <major> [<power>] | photo [<file>] | offline | online | pause | resume | wait [<seconds> | <text>] |\n          screen | quit";

        public static int Main(string[] args)
        {
            string data = null, script = null, nfc = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length)
                    data = args[++i];
                else if (args[i] == "--nfc" && i + 1 < args.Length)
                    nfc = args[++i];
                else if (args[i] == "--help" || args[i] == "-h")
                {
                    Console.WriteLine(Usage);
                    return 0;
                }
                else if (args[i].StartsWith("-") || script != null)
                {
                    Console.Error.WriteLine(Usage);
                    return 2;
                }
                else
                    script = args[i];
            }

            var phone = new Phone { Output = Console.WriteLine };
            phone.Start(data, nfc == null ? null : Phone.NfcTagIntent(nfc));

            if (script != null)
            {
                foreach (var line in File.ReadLines(script))
                {
                    if (phone.Activity == null)
                        break;
                    if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#"))
                        continue;
                    Console.WriteLine("> " + line.Trim());
                    phone.Do(line);
                }
            }
            else
            {
                // The input is read beside the main thread, which keeps running the UI loop while it waits.
                var lines = new BlockingCollection<string>();
                var reader = new Thread(() =>
                {
                    string line;
                    while ((line = Console.ReadLine()) != null)
                        lines.Add(line);
                    lines.CompleteAdding();
                }) { IsBackground = true };
                reader.Start();
                while (phone.Activity != null && !lines.IsCompleted)
                {
                    if (lines.TryTake(out var line))
                        phone.Do(line);
                    else
                        phone.Pump(TimeSpan.FromMilliseconds(100));
                }
            }
            phone.Stop();
            return 0;
        }
    }
}
