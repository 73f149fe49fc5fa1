/*
 * Runs one console session, blocking Main until StartProgram completes.
 */
namespace WMI
{
    public static class Program
    {
        public static bool GatherData = false;

        public static void Main(string[] args)
        {
            var app = new Commander();
            app.StartProgram().Wait();
        }
    }
}
