/*
 * Offers a generic topological sort. Each call creates a new TopologicalSorter and returns its
 * ordering of the given objects under the supplied comparer.
 */
using System.Collections.Generic;
using DevExpress.Utils.Implementation;
namespace DevExpress.Utils {
    public static class Algorithms {
        public static IList<TSourceObject> TopologicalSort<TSourceObject>(IList<TSourceObject> sourceObjects, IComparer<TSourceObject> comparer) {
            TopologicalSorter<TSourceObject> sorter = new TopologicalSorter<TSourceObject>();
            return sorter.Sort(sourceObjects, comparer);
        }
    }
}
