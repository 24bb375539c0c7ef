using System;
using System.Collections.Generic;
using System.Linq;

namespace ModelFramework
{
    /// <summary>
    /// Object that connects data and segmentation value.  For instance
    /// A segment called "Age" might point to a datareference named 
    /// "Household Data" and an offset representing the column number for Age in this data
    /// The DataRange would be {0,1,2,3,4} if values range from 0 to 4
    /// The DurableMaps and TransientMaps refer to Segment Coefficient Maps
    /// You always need a DataRange, but you can have neither, either, or both Maps
    /// In addition, the maps can have differing numbers of alternatives, e.g. 
    /// one might be Home Location Choice and one might be Work Location Choice
    /// </summary>
    public class SegmentDefinition
    {
        /// <summary>
        /// The maps have multiple rows, one per alternative, with columns for segmentation levels
        /// Here we create a 2-d array to represent the coefficients in the maps given the current
        /// input values.
        /// </summary>
        public double[,] CurrentDurableCoefficients;
        /// <summary>
        /// Each of these arrays is sized maps by alternatives, and it is null when its maps are
        /// absent.
        /// </summary>
        public double[,] CurrentTransientCoefficients;

        /// <summary>
        /// This maps from actual input segment values to indices in the matrices of Coefficients
        /// </summary>
        private Dictionary<int, int> DataRangeMap;
        private int NumberOfAlternatives;

        /// <summary>
        /// Runs once per type, the first time a SegmentDefinition is used.
        /// </summary>
        static SegmentDefinition()
        {
            Console.WriteLine("LastValue is NOT used in UpdateCurrentCoefficients()");
            
        }

        public int LastValue { get; set; }

        public string Name
        {
            get;
            set;
        }

        public string DataRef
        {
            get;
            set;
        }

        public IDataReference DataReference { get; set; }

        public int Offset { get; set; }

        public SegmentCoeffMap[] DurableMaps
        {
            get;
            set;
        }

        public SegmentCoeffMap[] TransientMaps
        {
            get;
            set;
        }

        public int[] DataRange
        {
            get;
            set;
        }

        // If true, we do NOT throw an exception for out-of-range values, but instead
        // set all coefficients to zero
        public bool AllowOutOfRangeValues
        {
            get;
            set;
        }

        public bool HasDurableCoefficients { get { return this.CurrentDurableCoefficients != null; } }
        public bool HasTransientCoefficients { get { return this.CurrentTransientCoefficients != null; } }

        /// <summary>
        /// DataRange must be non-null, and at least one of the two map arrays must be non-null and
        /// non-empty, or alternative counting fails.
        /// </summary>
        public SegmentDefinition(string name, string dataRefName, int inputOffset, int[] dataRange, SegmentCoeffMap[] durableMaps, SegmentCoeffMap[] transientMaps, bool allowOutOfRangeValues)
        {
            LastValue = int.MinValue;
            Name = name;
            DataRef = dataRefName;
            Offset = inputOffset;
            DurableMaps = durableMaps;
            TransientMaps = transientMaps;
            DataRange = dataRange;
            AllowOutOfRangeValues = allowOutOfRangeValues;
            
            // This must run before any update, because UpdateCurrentCoefficients translates
            // segment values through DataRangeMap.
            InitializeDataRangeMap();

            // NumberOfAlternatives requires access to DurableMaps and TransientMaps
            NumberOfAlternatives = ValidateNumberOfAlternativesInSegmentCoeffMaps();
			if (DurableMaps != null)
			{
				ValidateNumberOfSegmentsInSegmentCoeffMaps(DurableMaps, "durable", DataRange.Length);
                CurrentDurableCoefficients = new double[DurableMaps.Length, NumberOfAlternatives];
            }
			if (TransientMaps != null)
			{
				ValidateNumberOfSegmentsInSegmentCoeffMaps(TransientMaps, "transient", DataRange.Length);
				CurrentTransientCoefficients = new double[TransientMaps.Length, NumberOfAlternatives];
            }
        }

        /// <summary>
        /// The copy shares the maps and the DataRange array with the source, but it gets its own
        /// current-coefficient buffers.
        /// </summary>
        public SegmentDefinition(SegmentDefinition def):
            this(def.Name, def.DataRef, def.Offset, def.DataRange, def.DurableMaps, def.TransientMaps, def.AllowOutOfRangeValues)
        {
            this.DataReference = def.DataReference;
        }

        /// <summary>
        /// Sets current coefficients to data matching segmentation value.
        /// If the segment value is out of range of DataRange, all coefficients are set to zero when
        /// AllowOutOfRangeValues is true; otherwise an exception is thrown.
        /// </summary>
        public bool UpdateCurrentCoefficients(int currentSegmentValue)
        {
            // Validate the segment value; if it's not in the range, we may throw or return false
            if(!DataRange.Contains(currentSegmentValue))
            {
                if(AllowOutOfRangeValues)
                {
                    return SetAllCoeffsToZeroForOutOfRangeSegmentValue();
                }
                else
                {
                    throw new ArgumentOutOfRangeException(string.Format("SegmentDefinition.UpdateCurrentCoefficients: {0} is not a valid segmentation value for the segment named {1}", currentSegmentValue, this.Name));
                }
            }

            // The index is a position in DataRange; for example, with DataRange {3,5,7}, value 5
            // reads column 1 of every map.
            int dataIndex = this.DataRangeMap[currentSegmentValue];
            if (DurableMaps != null)
            {
                for (int i = 0; i < DurableMaps.Length; i++)
                {
                    for (int j = 0; j < NumberOfAlternatives; j++)
                    {
                        CurrentDurableCoefficients[i, j] = DurableMaps[i].Coefficients[j, dataIndex];
                    }
                }
            }
            
            if (TransientMaps != null)
			{
				for (int i = 0; i < TransientMaps.Length; i++)
				{
					for (int j = 0; j < NumberOfAlternatives; j++)
					{
						CurrentTransientCoefficients[i, j] = TransientMaps[i].Coefficients[j, dataIndex];
					}
				}
            }

            // A real update always leaves LastValue different from int.MinValue, which the zeroing
            // path uses to detect that coefficients are already zero.
            LastValue = currentSegmentValue;
            return true;
        }
        
        /// <summary>
        /// Sets all coefficients to zero.  If already zeroed, no
        /// change is made.
        /// </summary>
        protected bool SetAllCoeffsToZeroForOutOfRangeSegmentValue()
        {
            // LastValue is int.MinValue before any successful update and right after zeroing, so
            // this returns false and callers skip any recomputation. Before the first update, the
            // buffers already hold their default zeros.
            if(LastValue == int.MinValue)
            {
                return false;
            }
            
            if (DurableMaps != null)
            {
                for (int i = 0; i < this.DurableMaps.Length; i++)
                {
                    for (int j = 0; j < NumberOfAlternatives; j++)
                    {
                        CurrentDurableCoefficients[i, j] = 0;
                    }
                }
            }
            
            if (TransientMaps != null)
			{
				for (int i = 0; i < TransientMaps.Length; i++)
				{
					for (int j = 0; j < NumberOfAlternatives; j++)
					{
						CurrentTransientCoefficients[i, j] = 0;
					}
				}
            }

            LastValue = int.MinValue;
            return true;
        }

        /// <summary>
        /// Durable changes are detected and reported, while transient coefficients are always
        /// overwritten. The return value reflects durable changes only.
        /// </summary>
        public bool UpdateCoefficientsForAlternative(IAlternative alt, int alternativeIndex)
        {
            bool coeffsChanged = false;
            if (HasDurableCoefficients)
            {
                for (int i = 0; i < this.CurrentDurableCoefficients.GetLength(0); i++)
                {
                    int index = DurableMaps[i].VectorOffset;
                    // CoefficientsForDurableData must be long enough for every map's VectorOffset.
                    if (alt.CoefficientsForDurableData[index] != CurrentDurableCoefficients[i, alternativeIndex])
                    {
                        coeffsChanged = true;
                        alt.CoefficientsForDurableData[index] = CurrentDurableCoefficients[i, alternativeIndex];
                    }
                }
            }
            if (HasTransientCoefficients)
            {
                for (int i = 0; i < this.CurrentTransientCoefficients.GetLength(0); i++)
                {
                    int index = TransientMaps[i].VectorOffset;
                    alt.CoefficientsForMutableData[index] = CurrentTransientCoefficients[i, alternativeIndex];
                }
            }

            return coeffsChanged;
        }

        public int[] ExportCurrentDurableOffsets()
        {
            if (!this.HasDurableCoefficients)
            {
                return null;
            }
            int nValues = CurrentDurableCoefficients.GetLength(0);
            int[] values = new int[nValues];
            for (int i = 0; i < nValues; i++)
            {
                values[i] = this.DurableMaps[i].VectorOffset;
            }
            return values;
        }
        public double[] ExportCurrentDurableCoefficients(int alternativeIndex)
        {
            if (!this.HasDurableCoefficients)
            {
                return null;
            }
            int nValues = CurrentDurableCoefficients.GetLength(0);
            double[] values = new double[nValues];
            for (int i = 0; i < nValues; i++)
            {
                values[i] = this.CurrentDurableCoefficients[i, alternativeIndex];
            }
            return values;
        }

        public int[] ExportCurrentTransientOffsets()
        {
            if (!this.HasTransientCoefficients)
            {
                return null;
            }
            int nValues = CurrentTransientCoefficients.GetLength(0);
            int[] values = new int[nValues];
            for (int i = 0; i < nValues; i++)
            {
                values[i] = this.TransientMaps[i].VectorOffset;
            }
            return values;
        }

        public double[] ExportCurrentTransientCoefficients(int alternativeIndex)
        {
            if (!this.HasTransientCoefficients)
            {
                return null;
            }
            int nValues = CurrentTransientCoefficients.GetLength(0);
            double[] values = new double[nValues];
            for (int i = 0; i < nValues; i++)
            {
                values[i] = this.CurrentTransientCoefficients[i, alternativeIndex];
            }
            return values;
        }

        // Invert the map so segmentations refer to the data
        private void InitializeDataRangeMap()
        {
            this.DataRangeMap = new Dictionary<int, int>(this.DataRange.Length);
            for (int i = 0; i < this.DataRange.Length; i++)
            {
                // A duplicate value in DataRange maps to its last position.
                DataRangeMap[DataRange[i]] = i;
            }
        }

        // Checks to see that the segment coefficient maps match the number of segments in DataRange
        private void ValidateNumberOfSegmentsInSegmentCoeffMaps(SegmentCoeffMap[] mapArray, String whichMaps, int nSegmentsExpected)
        {
            foreach (SegmentCoeffMap map in mapArray)
            {
                if (map.Coefficients.GetLength(1) != nSegmentsExpected)
                {
                    throw new ArgumentOutOfRangeException(string.Format("SegmentDefinition ctor for {0}:  {1} Maps: number of coefficients for an alternative ({2}) does not match the number of segments ({3}) as defined by DataRange", this.Name, whichMaps, map.Coefficients.GetLength(1), this.DataRange.Length));
                }
            }
        }

        // Checks to see if Durable and Transient Segment Coefficient Maps (if present) have the same number of alternatives
        // and returns that number
        private int ValidateNumberOfAlternativesInSegmentCoeffMaps()
        {
            int? nAltD = null;
            int? nAltT = null;
			if (this.DurableMaps != null)
			{
				// Only the first map of each kind is counted here. Other maps with fewer rows
				// would fail later during updates.
				nAltD = DurableMaps[0].Coefficients.GetLength(0);
			}
			if (this.TransientMaps != null)
			{
				nAltT = TransientMaps[0].Coefficients.GetLength(0);
            }

            if (nAltD != null && nAltT != null && nAltD != nAltT)
            {
                throw new ArgumentException(string.Format("SegmentDefinition:  number of alternatives derived from TransientMaps[0].Coefficients.GetLength(0)) does not match number of alternatives from DurableMaps[0].Coefficients.GetLength(0);"));
            }

            if (nAltD != null)
            {
                return (int)nAltD;
            }
            else
            {
                // If both map arrays are null, nAltT is null and this cast throws.
                return (int)nAltT;
            }
        }

    }
}
