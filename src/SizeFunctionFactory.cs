/*
 * Builds a size function from a configuration dictionary and picks one of three classes. With no
 * segment definitions it builds a plain SizeFunction. With segments, it builds a cacheable
 * segmented variant when transient coefficients are absent or empty, and the full segmented
 * variant otherwise.
 */
using System;
using System.Collections.Generic;

namespace ModelFramework
{
    public class SizeFunctionFactory
    {
        ISerializer serializer;
        SegmentDefinitionFactory segDefFactory;

        public SizeFunctionFactory(ISerializer serializer, SegmentDefinitionFactory segDefFactory)
        {
            this.segDefFactory = segDefFactory;
            this.serializer = serializer;
        }

        public SizeFunction CreateSizeFunction(Dictionary<string, object> sizeFunctionDef,
            List<Dictionary<string, object>> sizeFunctionSegmentDefinitions, 
            List<Dictionary<string, object>> sizeFunctionSegmentCoeffMap)
        {
            double lsm = Convert.ToDouble(sizeFunctionDef["lsm"]);
            // useExpCoeffs is optional and defaults to true; the other keys are required.
            bool useExpCoeff = sizeFunctionDef.ContainsKey("useExpCoeffs") ? Convert.ToBoolean(sizeFunctionDef["useExpCoeffs"]) : true;
            int dataStart = Convert.ToInt32(sizeFunctionDef["locationStart"]);
            int dataEnd = Convert.ToInt32(sizeFunctionDef["locationEnd"]);

            // Both coefficient lists arrive as text that is deserialized here, and ToArray is
            // called on the durable list in every branch.
            List<double> dcList = serializer.Deserialize<List<double>>(sizeFunctionDef["durableCoeffs"].ToString());
            List<double> tcList = serializer.Deserialize<List<double>>(sizeFunctionDef["transientCoeffs"].ToString());

            SizeFunction sizeFunc = null;
            // A null or empty segment list skips segmentation, so the coefficient map is not read
            // at all.
            if (sizeFunctionSegmentDefinitions != null && sizeFunctionSegmentDefinitions.Count > 0)
            {
                var segments = segDefFactory.CreateSegmentDefinitions(sizeFunctionSegmentDefinitions, sizeFunctionSegmentCoeffMap);
                if (tcList == null || tcList.Count == 0)
                {
                    sizeFunc = new SizeFunctionWithSegmentationCacheable(dataStart, dataEnd, dcList.ToArray(), lsm, segments, useExpCoeff);
                }
                else
                {
                    sizeFunc = new SizeFunctionWithSegmentation(dataStart, dataEnd, dcList.ToArray(), tcList.ToArray(), lsm, segments, useExpCoeff);
                }
            }
            else
            {
                sizeFunc = new SizeFunction(dataStart, dataEnd, dcList.ToArray(), tcList.ToArray(), lsm, useExpCoeff);
            }

            return sizeFunc;
        }

    }
}
