/*
 * Entry point that hands control to the console menu.
 */
using WMI.PM4Py;

namespace WMI
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var commander = new Commander();
            commander.StartProgram();
        }
    }
}
