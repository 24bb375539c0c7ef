/*
 * Lets segment values taken from input data rows change a size function's coefficients. Segment
 * definitions are grouped by the name of the data reference they read. For a given reference name,
 * SetCurrentSegmentationValue reads each definition's integer at its Offset and passes it to that
 * definition. When the definition reports a change, its exported durable and transient
 * coefficients are written into fixed positions of the coefficient arrays. The durable part is
 * flagged for recomputation, which can run at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModelFramework
{
    public class SizeFunctionWithSegmentation : SizeFunction
    {
        /// <summary>
        /// Alternative index passed whenever segment coefficients are exported; this class always
        /// passes 0.
        /// </summary>
        private int DUMMY_SEGMENTATION_ALTERNATIVE_INDEX = 0;

        protected Dictionary<String, List<SegmentDefinition>> segmentDefsByInputDataReference;

        public SizeFunctionWithSegmentation(int locationStart, int locationEnd,
            double[] locationCoeffs, double[] transientCoeffs, double logSizeMultiplier,
            SegmentDefinition[] segmentDefinitions, bool useExpCoeffs)
            : base(locationStart, locationEnd, locationCoeffs, transientCoeffs, logSizeMultiplier, useExpCoeffs)
        {
            // Definitions that read the same data reference share one list and keep their input
            // order, so one row from that reference updates all of them.
            segmentDefsByInputDataReference = new Dictionary<string, List<SegmentDefinition>>(segmentDefinitions.Length);
            foreach (SegmentDefinition segmentDef in segmentDefinitions)
            {
                if (!segmentDefsByInputDataReference.ContainsKey(segmentDef.DataRef))
                    segmentDefsByInputDataReference[segmentDef.DataRef] = new List<SegmentDefinition>();
                segmentDefsByInputDataReference[segmentDef.DataRef].Add(segmentDef);
            }
        }

        public SizeFunctionWithSegmentation(int locationStart, int locationEnd,
            double[] locationCoeffs, double[] transientCoeffs, double logSizeMultiplier,
            SegmentDefinition[] segmentDefinitions)
            : this(locationStart, locationEnd, locationCoeffs, transientCoeffs, logSizeMultiplier, segmentDefinitions, true)
        {
        }

        /// <summary>
        /// Gives the copy its own SegmentDefinition objects, so current-segment state changed on
        /// one instance does not reach the other. LocationValues is copied element by element into
        /// a new array of the same shape.
        /// </summary>
        public SizeFunctionWithSegmentation(SizeFunctionWithSegmentation sizeFunction)
            : base(sizeFunction.LocationStart, sizeFunction.LocationEnd, sizeFunction.LocationCoefficients,
            sizeFunction.TransientCoefficients, sizeFunction.LogSizeMultiplier, sizeFunction.UseExpCoeffs)
        {
            this.segmentDefsByInputDataReference = new Dictionary<String, List<SegmentDefinition>>(sizeFunction.segmentDefsByInputDataReference.Count);
            foreach (String key in sizeFunction.segmentDefsByInputDataReference.Keys)
            {
                var oldDefList = sizeFunction.segmentDefsByInputDataReference[key];
                var newDefList = new List<SegmentDefinition>(oldDefList.Count);
                this.segmentDefsByInputDataReference[key] = newDefList;
                foreach (SegmentDefinition def in oldDefList)
                    newDefList.Add(new SegmentDefinition(def));
            }
            double[,] oldValues = sizeFunction.LocationValues;
            this.LocationValues = new double[oldValues.GetUpperBound(0) + 1, oldValues.GetUpperBound(1) + 1];
            Array.Copy(oldValues, this.LocationValues, oldValues.Length);
        }

        public virtual bool SetCurrentSegmentationValue(string dataRefName, System.Collections.IList data, bool doRecalcAsNeeded)
        {
            if (!segmentDefsByInputDataReference.ContainsKey(dataRefName))
                return false;
            foreach (SegmentDefinition segmentDef in segmentDefsByInputDataReference[dataRefName])
            {
                // Convert.ToInt32 accepts any numeric or numeric-string field; a non-numeric
                // string throws. A definition only pushes new coefficients when its
                // UpdateCurrentCoefficients returns true.
                SetCurrentSegmentation(segmentDef, Convert.ToInt32(data[segmentDef.Offset]));
            }
            if (doRecalcAsNeeded && LocationValuePartNeedsRecomputation)
                RecomputeValues();
            return LocationValuePartNeedsRecomputation;
        }

        protected void SetCurrentSegmentation(SegmentDefinition segmentDef, int segmentValue)
        {
            bool changed = segmentDef.UpdateCurrentCoefficients(segmentValue);
            if (changed)
                UpdateSizeFunctionCoeffs(segmentDef);
        }

        private void UpdateSizeFunctionCoeffs(SegmentDefinition segmentDef)
        {
            int[] offsets = segmentDef.ExportCurrentDurableOffsets();
            if (offsets != null)
            {
                double[] durableSegCoeffs = segmentDef.ExportCurrentDurableCoefficients(DUMMY_SEGMENTATION_ALTERNATIVE_INDEX);
                SetLocationCoeffsForSegmentation(offsets, durableSegCoeffs);
            }

            int[] transientOffsets = segmentDef.ExportCurrentTransientOffsets();
            if (transientOffsets != null)
            {
                double[] transientSegCoeffs = segmentDef.ExportCurrentTransientCoefficients(DUMMY_SEGMENTATION_ALTERNATIVE_INDEX);
                SetTransientCoeffsForSegmentation(transientOffsets, transientSegCoeffs);
            }
        }

        protected void SetLocationCoeffsForSegmentation(int[] offsets, double[] segCoeffs)
        {
            for (int i = 0; i < offsets.Length; i++)
            {
                // The getter returns the stored array, so elements are changed in place and the
                // exponentiating setter is bypassed. Each coefficient is therefore exponentiated
                // here when UseExpCoeffs is set; a segment coefficient of 0 is stored as 1.
                LocationCoefficients[offsets[i]] = UseExpCoeffs ? Math.Exp(segCoeffs[i]) : segCoeffs[i];
            }
            LocationValuePartNeedsRecomputation = true;
        }

        protected void SetTransientCoeffsForSegmentation(int[] offsets, double[] segCoeffs)
        {
            // Unlike the durable case, this sets no recomputation flag.
            for (int i = 0; i < offsets.Length; i++)
            {
                TransientCoefficients[offsets[i]] = UseExpCoeffs ? Math.Exp(segCoeffs[i]) : segCoeffs[i];
            }
        }
    }
}
