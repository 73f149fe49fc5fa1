/*
 * Runs the Python mining script on a capture log as a child process and prints its standard
 * output.
 */
using System;
using System.Diagnostics;

namespace WMI.PM4Py
{
    public class PMCommander
    {
        //python3  -m pip install --upgrade pip wheel pm4py
        public static void RunProcessMining(string logPath)
        {
            // Makes the legacy code page 866 used for decoding output available; .NET Core lacks
            // it by default.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            using var process = new Process()
            {
                StartInfo = new ProcessStartInfo()
                {
                    FileName = "python",
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    UseShellExecute = false,
                    CreateNoWindow = false,
                    StandardOutputEncoding = System.Text.Encoding.GetEncoding(866),
                    Arguments = $"\"{Config.PM4PY_SCRIPT_PATH}\" \"{logPath}\""
                }
            };
            process.Start();
            // Reading to the end before WaitForExit stops a full pipe from stalling the child.
            var procInput = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Console.WriteLine(procInput);

        }
    }
}
