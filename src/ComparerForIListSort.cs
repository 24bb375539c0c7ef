/*
 * Sorts rows held as IList objects by comparing one or more columns in turn, each cell converted
 * to int, and returns the first nonzero result. Each pair holds a column index and a direction:
 * true keeps ascending order and false negates the result. Rows that are equal on every listed
 * column compare as 0.
 */
namespace ModelFramework
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    public class ComparerForIListSort : IComparer, IComparer<IList>
    {
        private List<KeyValuePair<int, bool>> columnIndicesWithSortDirections;

        public ComparerForIListSort(List<KeyValuePair<int, bool>> columnIndicesWithSortDirections)
        {
            this.columnIndicesWithSortDirections = columnIndicesWithSortDirections;
        }

    #region IComparer Members
        public int Compare(object one, object two)
        {
            return this.Compare(one as IList, two as IList);
        }

        public int Compare(IList l1, IList l2)
        {
            foreach (var kvp in this.columnIndicesWithSortDirections)
            {
                int column = kvp.Key;

                // Convert.ToInt32 rounds rather than truncates, so cells of 3.7 and 4 compare as
                // equal.
                int int1 = Convert.ToInt32(l1[column]);
                int int2 = Convert.ToInt32(l2[column]);

                int returnValue = int1.CompareTo(int2);

                if (returnValue != 0)
                {
                    int sign = kvp.Value ? 1 : -1;
                    return returnValue * sign;
                }
            }

            return 0;
        }
    #endregion
    }
}
