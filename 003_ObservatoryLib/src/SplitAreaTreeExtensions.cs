/*
 * Labels a split-area tree by its leaf plots: the single plot's VizName, or otherwise a count such
 * as "3 plots", which also covers "0 plots" for a tree with no leaves.
 */
using System.Linq;

namespace ObservatoryLib
{
    public static class SplitAreaTreeExtensions
    {
        public static string GetName(this SplitAreaTree<Viz> tree)
        {
            var lst = tree.GetAllLeaves().Select(i => i.Item.VizName).ToList();
            if (lst.Count == 1)
                return lst.Single();
            return lst.Count + " plots";
        }
    }
}
