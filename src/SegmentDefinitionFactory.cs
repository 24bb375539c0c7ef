/*
 * Builds SegmentDefinition objects from deserialized configuration dictionaries. Coefficient-map
 * entries are grouped by their Segment index, in one pass for durable vectors and one for
 * transient vectors. Each definition takes the groups whose index equals its position in the
 * definitions list. After building, any map index without a matching definition is rejected as a
 * configuration error. The exception for missing data references is declared here too.
 */
using System;
using System.Collections.Generic;

namespace ModelFramework
{
    public class SegmentDefinitionFactory
    {
        private ISerializer serializer;

        public SegmentDefinitionFactory(ISerializer serializer)
        {
            this.serializer = serializer;
        }

        private Dictionary<int, List<SegmentCoeffMap>> CreateSegmentCoeffMaps(List<Dictionary<string, object>> segmentCoeffMaps, string forWhichVector)
        {
            var scmapLists = new Dictionary<int, List<SegmentCoeffMap>>();

            foreach (var scm in segmentCoeffMaps)
            {
                string vec = scm["Vector"] as string;
                // The comparison ignores case, so "Durable" and "durable" both belong to the
                // durable pass; entries for the other vector are handled by the other call.
                if (string.Compare(forWhichVector, vec, true) != 0)
                {
                    // this Dictionary isn't for the the vector(durable or transient) we're creating segdefs
                    // for in this pass, skip it
                    continue;
                }

                var segCoeffMap = new SegmentCoeffMap();
                // These unboxing casts need a boxed long; any other boxed type, such as int or
                // double, throws InvalidCastException.
                int segDefIndex = Convert.ToInt32((Int64)scm["Segment"]);
                // The value is turned back into text and deserialized again, so its ToString must
                // give text that reads as a list of number lists.
                List<List<double>> coeffList = serializer.Deserialize<List<List<double>>>(scm["Coefficients"].ToString());
                int offset = Convert.ToInt32((Int64)scm["Offset"]);

                segCoeffMap.WhichVector = vec;
                segCoeffMap.WhichSegmentDefinition = segDefIndex;
                segCoeffMap.VectorOffset = offset;
                segCoeffMap.Coefficients = this.ConvertListOfListOfDouble(coeffList);
                
                // Maps for the same segment keep their input order within the group.
                if (!scmapLists.ContainsKey(segDefIndex))
                {
                    scmapLists[segDefIndex] = new List<SegmentCoeffMap>();
                }

                scmapLists[segDefIndex].Add(segCoeffMap);
            }

            return scmapLists;
        }

        public SegmentDefinition[] CreateSegmentDefinitions(List<Dictionary<string, object>> segmentDefs, List<Dictionary<string, object>> segmentCoeffMaps)
        {
            var durableMapLists = CreateSegmentCoeffMaps(segmentCoeffMaps, "durable");
            var transientMapLists = CreateSegmentCoeffMaps(segmentCoeffMaps, "transient");
            
            var retVal = new List<SegmentDefinition>();
            for (int segDefIndex = 0; segDefIndex < segmentDefs.Count; segDefIndex++)
            {
                var segDef = segmentDefs[segDefIndex];
                string name = segDef["Name"] as string;
                string dataRef = segDef["DataRef"] as string;
                int offset = Convert.ToInt32((Int64)segDef["Offset"]);
                List<int> dataRange = serializer.Deserialize<List<int>>(segDef["DataRange"].ToString());
                int[] range = dataRange.ToArray();
                // AllowOutOfRangeValues is optional and defaults to false; when it is present, it
                // must be a boxed bool.
                bool allowOutOfRangeValues = false;
                if (segDef.ContainsKey("AllowOutOfRangeValues"))
                {
                    allowOutOfRangeValues = (Boolean)segDef["AllowOutOfRangeValues"];
                }

                // A definition with no maps for a vector gets null, not an empty array.
                SegmentCoeffMap[] durableCoeffPerSegment = null;
                if (durableMapLists.ContainsKey(segDefIndex))
                {
                    durableCoeffPerSegment = durableMapLists[segDefIndex].ToArray();
                }

                SegmentCoeffMap[] transientCoeffPerSegment = null;
                if (transientMapLists.ContainsKey(segDefIndex))
                {
                    transientCoeffPerSegment = transientMapLists[segDefIndex].ToArray();
                }

	            var newSegDef = new SegmentDefinition(name, dataRef, offset, range, durableCoeffPerSegment, transientCoeffPerSegment, allowOutOfRangeValues);
                retVal.Add(newSegDef);
            }

            // Each map must point to an existing segment definition; an index that is negative or
            // too high is rejected here.
            int maxSegIndex = retVal.Count - 1;
            // This check runs after the build because the maps are grouped before the number of
            // definitions is known. With no definitions maxSegIndex is -1, so any map at all
            // fails.
            foreach (int key in durableMapLists.Keys)
            {
                if (key < 0 || key > maxSegIndex)
                {
                    throw new ModelFrameworkException(ModelFrameworkException.Subtype.ConfigurationError,
                        string.Format("segmentCoeffMap contains entry for 'Segment': {0} that doesn't exist in segmentDefinitions array", key));
                }
            }

            foreach (int key in transientMapLists.Keys)
            {
                if (key < 0 || key > maxSegIndex)
                {
                    throw new ModelFrameworkException(ModelFrameworkException.Subtype.ConfigurationError,
                        string.Format("segmentCoeffMap contains entry for 'Segment': {0} that doesn't exist in segmentDefinitions array", key));
                }
            }

            return retVal.ToArray();
        }

        /// <summary>
        /// Builds a rectangular array whose width comes from the first inner list; null input or a
        /// null first row returns null. For example, [[1,2],[3,4],[5,6]] becomes a 3 by 2 array.
        /// </summary>
        private double[,] ConvertListOfListOfDouble(List<List<double>> input)
        {
            if (input == null)
            {
                return null;
            }

            if (input[0] == null)
            {
                return null;
            }

            int numOuterLists = input.Count;
            int numInnerLists = input[0].Count;

            double[,] ret = new double[numOuterLists, numInnerLists];

            for (int outer = 0; outer < numOuterLists; outer++)
            {
                for (int inner = 0; inner < numInnerLists; inner++)
                {
                    ret[outer, inner] = input[outer][inner];
                }
            }

            return ret;
        }

    }

    /// <summary>
    /// Raised with subtype InvalidData when a component's configuration lacks named data
    /// references; the list overload joins the names with commas.
    /// </summary>
    public class MissingDataReferenceException : ModelFrameworkException
    {
        public MissingDataReferenceException(string componentName, string dataReferenceName)
            : base(Subtype.InvalidData, string.Format("{0}: configuration file is missing DataReference '{1}'", componentName, dataReferenceName))
        { }

        public MissingDataReferenceException(string componentName, List<string> dataReferenceNames)
            : base(Subtype.InvalidData, string.Format("{0}: configuration file is missing DataReferences '{1}'",
                componentName, String.Join(", ", dataReferenceNames.ToArray())))
        { }

    }
}
