using EtwHookCS;
using ProcessTraceCS;

namespace WMI
{
    public class DataProcessor
    {
        public string ProcessFamilyRelationShip(int child, int parent, bool isStop)
        {
            // Example: child 12, parent 4, stopping gives "12 4 True".
            return child + " " + parent + " " + isStop;
        }
    }
}
