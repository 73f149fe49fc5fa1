/*
 * Starts the menu and blocks Main until the chosen action's task completes.
 */
using System.Threading.Tasks;

namespace InsiderAttackdetector
{
    public static class Program
    {
        public static void Main(string[] args)
        {
			Commander commander = new Commander();
			Task.WaitAll(commander.StartProgram());
		}
	}
}
