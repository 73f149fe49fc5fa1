using System;
using System.Collections.Generic;

namespace InsiderAttackdetector
{
	/// <summary>
	/// Maps each process id to a family id shared by a root parent and all its descendants.
	/// </summary>
	public class DataProcessor
    {
		private Dictionary<int, int> familyDict = new Dictionary<int, int>();
		private static Random rnd = new Random();

        public string ProcessFamilyRelationShip(int child, int parent, bool isStop)
        {
			// The start and stop watchers call in on their own threads.
			lock (familyDict)
			{
				if (isStop)
	            {
					// On stop, only the child entry is removed; a parent added as a root stays.
					if (familyDict.TryGetValue(child, out int id))
					{
						familyDict.Remove(child);
					}

					return "";
	            }

				if (familyDict.TryGetValue(parent, out int parentFamilyId))
				{
					// A reused child id takes its new family in place of the old entry.
					familyDict[child] = parentFamilyId;
					return $"{parentFamilyId},{child}";
				}
				else
				{
					int id;
					lock (rnd)  // Could make issues, without lock.
					{
						// Example: parent 40 gives id = random + 4000; large parent ids can overflow
						// int and wrap.
						id = rnd.Next() + (parent * 100);   // Sprema se ID, kao spajalica relacije. Ovako je umanjena mogućnost koincidencije.
						familyDict[child] = id;

						// The parent gets the same family id, so its later children inherit it.
						if (!familyDict.ContainsKey(parent))
	                    {
							familyDict.Add(parent, id);
	                    }
					}

					return $"{id},{child}";
				}
			}
        }
    }
}
