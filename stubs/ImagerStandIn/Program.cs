// Stand-in for the print engine ("imager"), a device that cannot be had here: runs one PrintEngine
// on 127.0.0.1 until Ctrl-C.
using System;
using System.Threading;

namespace ImagerStandIn
{
    public class Program
    {
        /// <summary>
        /// Arguments: [controller number (1)] [firmware revision (5060526)] [page period in ms
        /// (500)] [records: pages only for print records].
        /// </summary>
        public static void Main(string[] args)
        {
            int number = args.Length > 0 ? int.Parse(args[0]) : 1;
            uint revision = args.Length > 1 ? uint.Parse(args[1]) : 5060526;
            PrintEngine engine = new PrintEngine(number, revision);
            if (args.Length > 2)
            {
                engine.PagePeriod = int.Parse(args[2]);
            }
            engine.RecordsOnly = args.Length > 3 && args[3] == "records";
            engine.Start();
            Console.WriteLine("Imager stand-in {0}, firmware {1}: commands 127.0.0.1:{2}, events {3}, MAC {4}. Ctrl-C ends it.",
                number, revision, engine.CommandPort, engine.EventPort, engine.MACAddress);

            ManualResetEvent end = new ManualResetEvent(false);
            Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
            {
                e.Cancel = true;
                end.Set();
            };
            end.WaitOne();
            engine.Stop();
        }
    }
}
