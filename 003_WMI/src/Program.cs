using System.Management;
using System.Runtime.CompilerServices;

namespace WMI
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var commander = new Commander();

            // StartProgram is async void, so Main does not wait for it to finish.
            commander.StartProgram();
        }
    }
}
