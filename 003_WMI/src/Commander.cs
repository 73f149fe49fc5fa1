/*
 * Asks whether to mine, runs the capture on a pool thread, then mines the returned log only if the
 * user answered yes.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using WMI.PM4Py;

namespace WMI
{
    public class Commander
    {
        public async Task StartProgram()
        {
            Console.WriteLine("Do you want to apply Process Mining? (y/n)");
            // Only an exact lowercase y enables mining.
            var applyProcessMining = Console.ReadLine() == "y";
            var captureInitializer = new CaptureInitializer();

            var logPath = await Task.Run(captureInitializer.Capture);


            if (applyProcessMining)
                PMCommander.RunProcessMining(logPath);
        }
    }
}
