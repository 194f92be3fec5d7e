using System;
using System.Linq;

namespace Brareza.DotNetLib.UI
{
    public static class UiOps
    {
        /// <summary>
        /// Whole percentages of the counts that add up to exactly 100 (the rounding remainder goes to the
        /// largest fractions); when the counts add up to nothing, the default percentages are returned.
        /// </summary>
        public static int[] CalculatePercents(int[] counts, int[] defaultPercents)
        {
            long total = counts.Sum(c => (long)Math.Max(c, 0));
            if (total <= 0)
            {
                return (int[])defaultPercents.Clone();
            }

            int[] percents = new int[counts.Length];
            double[] fractions = new double[counts.Length];
            int assigned = 0;
            for (int i = 0; i < counts.Length; i++)
            {
                double exact = Math.Max(counts[i], 0) * 100.0 / total;
                percents[i] = (int)Math.Floor(exact);
                fractions[i] = exact - percents[i];
                assigned += percents[i];
            }
            foreach (int i in Enumerable.Range(0, counts.Length).OrderByDescending(i => fractions[i]).Take(100 - assigned))
            {
                percents[i]++;
            }
            return percents;
        }
    }
}
