using System.Management;
using System.Runtime.CompilerServices;

namespace WMI
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var commander = new Commander();

            // Wait blocks Main until capture and mining have finished.
            commander.StartProgram().Wait();
        }
    }
}
