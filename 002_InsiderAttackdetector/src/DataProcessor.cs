using System.Diagnostics.Eventing.Reader;
using System.Security;
using System.Text;

namespace InsiderAttackdetector
{
    public class DataProcessor
    {
        private readonly StringBuilder rows = new StringBuilder();

        /// <summary>
        /// Adds one row in the columns of Config.CSV_HEADER: the record's process id as the case, its
        /// event id as the activity and its time in ISO 8601. The two reader threads add at once.
        /// </summary>
        public void AddNewRecord(EventRecord record)
        {
            lock (rows)
                rows.Append($"{record.ProcessId},{record.Id},{record.TimeCreated:o}\n");
        }

        /// <summary>
        /// Returns the rows added so far, each ending in a newline, and empties the buffer.
        /// </summary>
        public string GetCSVAndClear()
        {
            lock (rows)
            {
                var csv = rows.ToString();
                rows.Clear();
                return csv;
            }
        }

        /// <summary>
        /// Returns one CSV row ending in a newline, e.g. child 4, parent 5, isStop false gives "RUN
        /// family,3.20,0,5.93827e+12".
        /// </summary>
        public string ProcessFamilyRelationShip(int child, int parent, bool isStop)
        {
            var returnString = isStop ? "STOP family," : "RUN family,";

            returnString += $"3.{ child * parent },0,5.93827e+12";

            returnString += "\n";

            return returnString;
        }
    }
}
