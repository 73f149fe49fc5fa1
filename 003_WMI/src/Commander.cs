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
            var applyProcessMining = Console.ReadLine() == "y";
            var seriesCapture = new CaptureInitializer();

            var logPath = await Task.Run(seriesCapture.Capture);


            if (applyProcessMining)
                PMCommander.RunProcessMining(logPath);
        }
    }
}
