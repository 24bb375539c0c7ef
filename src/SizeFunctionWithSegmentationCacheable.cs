/*
 * Precomputes FunctionValues for every combination of segment values, so switching segments only
 * copies an array. The combinations are the product of each definition's DataRange, and each key
 * is the values in order, each followed by "_". GetKeysForCache and GetKeyCombos build keys and
 * combinations in the same order, so index i of one pairs with index i of the other. Entries start
 * null. LoadCache fills them whenever LocationValues or UseExpValues is assigned.
 * SetCurrentSegmentationValue only records the values it reads and copies the matching cached
 * array into FunctionValues, or NaN when a value is unset or the entry is still null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ModelFramework
{
    /// <summary>
    /// implements a caching layer to avoid massively recalculating values each time
    /// multi-segment work with size functions is required
    /// </summary>
    public class SizeFunctionWithSegmentationCacheable : SizeFunctionWithSegmentation
    {
        private Dictionary<string, double[]> cache;
        private List<int> CurrentSegmentationValues;
        private List<string> cachekeys;
        private List<List<int>> keyCombos;
        private List<SegmentDefinition> SegmentDefinitions;

        public SizeFunctionWithSegmentationCacheable(int locationStart, int locationEnd,
            double[] locationCoeffs, double logSizeMultiplier,
            SegmentDefinition[] segmentDefinitions, bool useExpCoeffs)
            : base(locationStart, locationEnd, locationCoeffs, new double[0],
        logSizeMultiplier, segmentDefinitions, useExpCoeffs)
        {
            // Position v of a key combination refers to position v of this list, which keeps the
            // order of the constructor's array.
            this.SegmentDefinitions = new List<SegmentDefinition>(segmentDefinitions);
            this.cachekeys = GetKeysForCache(SegmentDefinitions, null);
            this.keyCombos = GetKeyCombos(SegmentDefinitions, null);
            this.cache = new Dictionary<string, double[]>(cachekeys.Count);
            int i = 0;
            foreach (var list in keyCombos)
            {
                for (int v = 0; v < list.Count; v++)
                    SetCurrentSegmentation(segmentDefinitions[v], list[v]);
                // fake cacheing by storing key
                cache[cachekeys[i]] = null;
                i++;
            }

            // int.MinValue marks a definition for which no value has been read yet.
            CurrentSegmentationValues = new List<int>(Enumerable.Repeat(int.MinValue, SegmentDefinitions.Count));
        }

        public SizeFunctionWithSegmentationCacheable(int locationStart, int locationEnd,
            double[] locationCoeffs, double logSizeMultiplier,
            SegmentDefinition[] segmentDefinitions)
            : this(locationStart, locationEnd, locationCoeffs, logSizeMultiplier, segmentDefinitions, true)
        {
        }

        public override bool UseExpValues
        {
            get
            {
                return base.UseExpValues;
            }
            set
            {
                base.UseExpValues = value;
                LoadCache();
            }
        }

        public override double[,] TransientValues
        {
            get
            {
                return base.TransientValues;
            }
            // Assigning here runs SetCurrentCache, which refills FunctionValues from the cache for
            // the current segment values.
            set
            {
                // getting transient values, need to check cache!
                SetCurrentCache();
            }
        }

        public override double[,] LocationValues
        {
            get
            {
                return base.LocationValues;
            }
            set
            {
                base.LocationValues = value;
                LoadCache();
            }
        }

        private void LoadCache()
        {
            // for each combination, we set it up and then store in the cache
            int i = 0;
            foreach (var list in keyCombos)
            {
                for (int v = 0; v < list.Count; v++)
                    SetCurrentSegmentation(SegmentDefinitions[v], list[v]);
                this.RecomputeValues();
                // ToArray stores a separate copy, so the next combination's RecomputeValues does
                // not overwrite the entry just cached.
                cache[cachekeys[i]] = FunctionValues.ToArray();
                i++;
            }
            // finish with correct cache
            SetCurrentCache();
        }

        public override bool SetCurrentSegmentationValue(string dataRefName, System.Collections.IList data,
            bool doRecalcAsNeeded)
        {
            if (segmentDefsByInputDataReference.ContainsKey(dataRefName))
            {
                foreach (SegmentDefinition segmentDef in segmentDefsByInputDataReference[dataRefName])
                {
                    // The definitions grouped by data reference are the same objects as those in
                    // SegmentDefinitions, because both come from the constructor's array. IndexOf
                    // therefore finds the position whose value is recorded.
                    int segmentDefidx = SegmentDefinitions.IndexOf(segmentDef);
                    var val = Convert.ToInt32(data[segmentDef.Offset]);
                    // store the segmented variables so we can check them on future calls
                    // and determine what the actual cache key is
                    CurrentSegmentationValues[segmentDefidx] = val;
                }
            }

            return SetCurrentCache();
        }

        private List<string> GetKeysForCache(List<SegmentDefinition> segdefs, List<string> toConcat)
        {
            List<string> ret = new List<string>();
            if (toConcat == null)
            {
                // Needs at least one definition. For two definitions with ranges {1,2} and {0,1},
                // the first level gives "1_" and "2_". The second gives "1_0_", "1_1_", "2_0_" and
                // "2_1_", matching the keys SetCurrentCache builds.
                foreach (int i in segdefs[0].DataRange)
                    ret.Add(string.Format("{0}_", i));
            }
            else
            {
                foreach (string seg in toConcat)
                {
                    foreach (int i in segdefs[0].DataRange)
                        ret.Add(string.Format("{0}{1}_", seg, i));
                }
            }

            if (segdefs.Count == 1)
                return ret;

            List<SegmentDefinition> otherDefs = new List<SegmentDefinition>(segdefs);
            otherDefs.RemoveAt(0);
            return GetKeysForCache(otherDefs, ret);
        }

        private List<List<int>> GetKeyCombos(List<SegmentDefinition> segdefs, List<List<int>> toConcat)
        {
            List<List<int>> ret = new List<List<int>>();
            if (toConcat == null)
            {
                foreach (int i in segdefs[0].DataRange)
                {
                    List<int> list = new List<int>();
                    list.Add(i);
                    ret.Add(list);
                }
            }
            else
            {
                foreach (List<int> seg in toConcat)
                {
                    foreach (int i in segdefs[0].DataRange)
                    {
                        var nl = new List<int>(seg); nl.Add(i);
                        ret.Add(nl);
                    }
                }
            }

            // Each recursive step drops the first definition and extends every prefix. This gives
            // the combos [1,0], [1,1], [2,0] and [2,1] for the ranges above.
            if (segdefs.Count == 1)
                return ret;

            List<SegmentDefinition> otherDefs = new List<SegmentDefinition>(segdefs);
            otherDefs.RemoveAt(0);
            return GetKeyCombos(otherDefs, ret);
        }

        private bool SetCurrentCache()
        {
            var keystring = "{0}_";
            var sb = new StringBuilder();
            double[] choice = null;
            foreach (var found in CurrentSegmentationValues)
            {
                // we are missing a value; so we return array of all nan to signal this _or_ the location values
                // are not yet set; so we used the defaults of int.MinValue
                if (found == int.MinValue)
                {
                    // The NaN array has one entry per location from LocationStart to LocationEnd,
                    // and that many values are copied into FunctionValues below.
                    choice = Enumerable.Repeat<double>(double.NaN, LocationEnd - LocationStart + 1).ToArray();
                    break;
                }
                sb.Append(string.Format(keystring, found));
            }
            // Until location values are set, the cached entry is still null and gives NaN too.
            if (choice == null)
                choice = cache[sb.ToString()] ?? Enumerable.Repeat<double>(double.NaN, LocationEnd - LocationStart + 1).ToArray();
            for (int i = 0; i < FunctionValues.Length; i++)
                FunctionValues[i] = choice[i];
            return true;
        }

        /// <summary>
        /// Takes a location number rather than a position: with LocationStart 101, this[103] reads
        /// FunctionValues[2].
        /// </summary>
        public double this[int index]
        {
            get
            {
                return FunctionValues[index - LocationStart];
            }
        }
    }
}
