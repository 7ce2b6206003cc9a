using System.Collections.Generic;

namespace DevExpress.Utils.Implementation {
    public class TopologicalSorter<T> {
        /// <summary>
        /// Returns a new list in which x stands before y whenever Compare(x, y) is negative. Each
        /// step takes the first remaining item, in input order, that no remaining item must
        /// precede, so unrelated items keep their input order. When every remaining item waits on
        /// another (a cycle), the rest follow in input order and the sort ends.
        /// </summary>
        public IList<T> Sort(IList<T> sourceObjects, IComparer<T> comparer) {
            int count = sourceObjects.Count;
            var successors = new List<int>[count];
            var predecessorCounts = new int[count];
            for (int i = 0; i < count; i++) {
                successors[i] = new List<int>();
                for (int j = 0; j < count; j++) {
                    if (i != j && comparer.Compare(sourceObjects[i], sourceObjects[j]) < 0) {
                        successors[i].Add(j);
                        predecessorCounts[j]++;
                    }
                }
            }
            var result = new List<T>(count);
            var placed = new bool[count];
            while (result.Count < count) {
                int next = 0;
                while (next < count && (placed[next] || predecessorCounts[next] > 0))
                    next++;
                if (next == count) {
                    for (int i = 0; i < count; i++)
                        if (!placed[i])
                            result.Add(sourceObjects[i]);
                    break;
                }
                placed[next] = true;
                result.Add(sourceObjects[next]);
                foreach (int successor in successors[next])
                    predecessorCounts[successor]--;
            }
            return result;
        }
    }
}
