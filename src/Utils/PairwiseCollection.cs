/*
 * Enumerates pairs lazily from one list or two. Only the two-list constructor sets second, and
 * whether it is set picks the mode. Without it, each pair of distinct positions in one list is
 * yielded; with it, the full cross product of both lists.
 */
using System.Collections;
using System.Collections.Generic;

namespace Utils
{
    public class Pair<T1, T2>
    {
        public T1 A { get; private set; }
        public T2 B { get; private set; }

        public Pair(T1 a, T2 b)
        {
            A = a;
            B = b;
        }
    }

    /// <summary>
    /// Over one list, yields each pair of two different positions once, n(n-1)/2 pairs; over two
    /// lists, yields every (a of first, b of second).
    /// </summary>
    public class PairwiseCollection<T> : IEnumerable<Pair<T, T>>
    {
        private IList<T> first;
        private IList<T> second;

        public PairwiseCollection(IList<T> items)
        {
            first = items;
        }

        public PairwiseCollection(IList<T> first, IList<T> second)
        {
            this.first = first;
            this.second = second;
        }

        public IEnumerator<Pair<T, T>> GetEnumerator()
        {
            for (int i = 0; i < first.Count; i++)
            {
                if (second == null)
                {
                    // Starting j after i yields each unordered pair once and never pairs a
                    // position with itself; three items give (0,1), (0,2), (1,2).
                    for (int j = i + 1; j < first.Count; j++)
                    {
                        yield return new Pair<T, T>(first[i], first[j]);
                    }
                }
                else
                {
                    // Every element of second is paired with first[i], so lists of 2 and 3 items
                    // give 6 pairs, grouped by the first item.
                    foreach (T b in second)
                    {
                        yield return new Pair<T, T>(first[i], b);
                    }
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
