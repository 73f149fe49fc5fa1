using System.Security;

namespace InsiderAttackdetector
{
    public class DataProcessor
    {
        /// <summary>
        /// Returns one CSV row ending in a newline, e.g. child 4, parent 5, isStop false gives "RUN
        /// family,3.20,0,5.93827e+12".
        /// </summary>
        public string ProcessFamilyRelationShip(int child, int parent, bool isStop)
        {
            var returnString = isStop == true ? "STOP family," : "RUN family,";

            returnString += $"3.{ child * parent },0,5.93827e+12";

            returnString += "\n";

            return returnString;
        }
    }
}
