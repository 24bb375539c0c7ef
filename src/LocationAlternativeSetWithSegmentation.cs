/*
 * Adds segmentation to the exponentiated location choice. Segment definitions are grouped by the
 * name of the data reference they read, and when a row of that data arrives each definition picks
 * the coefficients for the row's segment value. Changed durable coefficients are written into
 * LocationCoefficients and flag the location part for recomputation. Changed transient
 * coefficients are written into TransientCoefficients and take effect the next time
 * RecomputeValues runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ModelFramework
{
    public class LocationAlternativeSetWithSegmentation: LocationAlternativeSet
    {
        /// <summary>
        /// Exported coefficients are taken from alternative column 0 of each definition's current
        /// coefficient matrix.
        /// </summary>
        private int DUMMY_SEGMENTATION_ALTERNATIVE_INDEX = 0;
        /*
         * contains all the different segmentation variables
        */
        private Dictionary<string, List<SegmentDefinition>> segmentDefsByInputDataReference;

        public LocationAlternativeSetWithSegmentation(int locationStart, int locationEnd, double[] locationCoeffs, double[] transientCoeffs, SizeFunction sizeFunction, IRandom random, SegmentDefinition[] segmentDefinitions)
            :base(locationStart, locationEnd, locationCoeffs, transientCoeffs, sizeFunction, random)
        {
            //Create a dictionary capable of having as many segmentDefinitions as possible
            segmentDefsByInputDataReference = new Dictionary<string, List<SegmentDefinition>>(segmentDefinitions.Length);
            
            // The map from segmentDefs to DatasetName uses an array for each dataRef.
            // Most will use one segmentDef for a given DataRef, but WorkLocChoice uses
            // several segmentDefs for a single data RecordReference
            foreach(SegmentDefinition segmentDef in segmentDefinitions)
            {
                // If the map does not contain the the segment DataRef, add it to the map
                if(!segmentDefsByInputDataReference.ContainsKey(segmentDef.DataRef))
                {
                    // Several definitions can share one data reference, so each key holds a list
                    // in the order the definitions were given.
                    segmentDefsByInputDataReference[segmentDef.DataRef] = new List<SegmentDefinition>();
                }
                
                segmentDefsByInputDataReference[segmentDef.DataRef].Add(segmentDef);
            }
        }

        /// <summary>
        /// Returns false when no definition reads from dataRefName. Otherwise it returns the
        /// recomputation flag: true means durable coefficients changed and values are still stale,
        /// as when doRecalcAsNeeded is false. After a recompute here the override clears the flag,
        /// so false is returned.
        /// </summary>
        public bool SetCurrentSegmentationValue(String dataRefName,
                                                IList data,
                                                bool doRecalcAsNeeded)
        {
            if (!segmentDefsByInputDataReference.ContainsKey(dataRefName))
            {
                return false;
            }
            
            foreach (SegmentDefinition segmentDef in segmentDefsByInputDataReference[dataRefName])
            {
                // Each definition reads its segment value from its own column of the row.
                SetCurrentSegmentation(segmentDef, Convert.ToInt32(data[segmentDef.Offset]));
            }
            if (doRecalcAsNeeded)
            {
                if (LocationValuePartNeedsRecomputation)
                {
                    RecomputeValues();
                }
            }
            return LocationValuePartNeedsRecomputation;
        }

        private void SetCurrentSegmentation(SegmentDefinition segmentDef, int segmentValue)
        {
            // An in-range value always reports an update. False comes only for an allowed
            // out-of-range value while the coefficients are already zeroed, so nothing is
            // rewritten.
            bool coeffsUpdated = segmentDef.UpdateCurrentCoefficients(segmentValue);
            if (coeffsUpdated)
            {
                UpdateSizeFunctionCoeffs(segmentDef);
            }
        }

        private void UpdateSizeFunctionCoeffs(SegmentDefinition segmentDef)
        {
            int[] currentOffsets = segmentDef.ExportCurrentDurableOffsets();
            double[] currentCoefficients;
            if (currentOffsets != null)
            {
                currentCoefficients = segmentDef.ExportCurrentDurableCoefficients(this.DUMMY_SEGMENTATION_ALTERNATIVE_INDEX);
                SetLocationCoeffsForSegmentation(currentOffsets, currentCoefficients);
            }

            currentOffsets = segmentDef.ExportCurrentTransientOffsets();
            if (currentOffsets != null)
            {
                currentCoefficients = segmentDef.ExportCurrentTransientCoefficients(this.DUMMY_SEGMENTATION_ALTERNATIVE_INDEX);
                SetTransientCoeffsForSegmentation(currentOffsets, currentCoefficients);
            }
        }

        protected void SetLocationCoeffsForSegmentation(int[] offsets, double[] segCoeffs)
        {
            for (int i = 0; i < offsets.Length; i++)
            {
                // Offsets come from each durable map's VectorOffset, so only those positions of
                // the coefficient array are overwritten.
                LocationCoefficients[offsets[i]] = segCoeffs[i];
            }
            LocationValuePartNeedsRecomputation = true;
        }
        protected void SetTransientCoeffsForSegmentation(int[] offsets, double[] segCoeffs)
        {
            for (int i = 0; i < offsets.Length; i++)
            {
                TransientCoefficients[offsets[i]] = segCoeffs[i];
            }
        }
    }
}
