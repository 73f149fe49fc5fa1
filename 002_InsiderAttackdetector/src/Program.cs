/*
 * Entry point that runs one detection pass and blocks until it finishes.
 */
namespace InsiderAttackdetector
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            new Commander().StartProgram().GetAwaiter().GetResult();
        }
    }
}
