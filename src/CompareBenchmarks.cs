/*
 * Orders benchmark keys for sorting according to Benchmarker.sortBy. Keys are converted to strings
 * and compared by name ascending, or by their total, average, count or percent value descending.
 * Percent treats missing keys as 0, while the other lookups read the tables directly.
 */
using System.Collections;

[System.Serializable]
public class CompareBenchmarks : IComparer
{
    public virtual int Compare(object a, object b)
    {
        string x = System.Convert.ToString(a);
        string y = System.Convert.ToString(b);

        int result;
        if (Benchmarker.sortBy == Benchmark.Name)
            result = x.CompareTo(y);
        else {
            double u;
            u = 0;

            double v;
            v = 0;

            switch (Benchmarker.sortBy) {

                case Benchmark.Total:
                    u = ((double) (Benchmarker.totals[x]));
                    v = ((double) (Benchmarker.totals[y]));
                    break;

                case Benchmark.Average:
                    u = ((double) (Benchmarker.avgs[x]));
                    v = ((double) (Benchmarker.avgs[y]));
                    break;

                case Benchmark.Count:
                    u = ((double) (Benchmarker.counts[x]));
                    v = ((double) (Benchmarker.counts[y]));
                    break;

                case Benchmark.Percent:
                    if (Benchmarker.pcts.ContainsKey(x)) u = ((double) (Benchmarker.pcts[x])); else u = 0;
                    if (Benchmarker.pcts.ContainsKey(y)) v = ((double) (Benchmarker.pcts[y])); else v = 0;
                    break;
            }

            // Descending: a larger u returns -1 so it sorts first, e.g. u 5 and v 3 gives -1, and
            // equal values give 0.
            result = u <= v ? u >= v ? 0 : 1 : -1;
        }
        return result;
    }
}
