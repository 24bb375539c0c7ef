/*
 * Extends a location function so that its coefficients can be stored exponentiated and its
 * computed values can be reshaped. After the base computes FunctionValues, each value becomes
 * either value^LogSizeMultiplier, with values at or below 0 set to 0, or LogSizeMultiplier *
 * ln(value). InitializeDurableLocationValues fills LocationValues from rows of a zones data
 * reference, using a list of column maps.
 */
using System;
using System.Collections.Generic;
using Utils;

namespace ModelFramework
{
    public class SizeFunction : LocationFunction
    {
        public double LogSizeMultiplier
        { get; private set; }

        private bool useExpValues;

        public virtual bool UseExpValues
        {
            get { return useExpValues; }
            set
            {
                useExpValues = value;
                // Changing the mode recomputes at once, so FunctionValues never keeps values
                // shaped by the previous mode, once transient values exist.
                if (TransientValues != null)
                    RecomputeValues();
            }
        }

        public bool UseExpCoeffs
        { get; set; }

        public SizeFunction(int locationStart, int locationEnd, double[] locationCoeffs,
           double[] transientCoeffs, double logSizeMultiplier, bool useExpCoeffs)
            : base(locationStart, locationEnd, locationCoeffs, transientCoeffs)
        {
            LogSizeMultiplier = logSizeMultiplier;
            UseExpCoeffs = useExpCoeffs;
            // UseExpCoeffs is only set after the base constructor has run. The coefficients are
            // therefore assigned again here, through the overriding setters, so each stored
            // coefficient becomes e^c. For example, 0 is stored as 1.
            if (UseExpCoeffs)
            {
                LocationCoefficients = locationCoeffs;
                TransientCoefficients = transientCoeffs;
            }
        }

        public SizeFunction(int locationStart, int locationEnd, double[] locationCoeffs, 
            double[] transientCoeffs, double logSizeMultiplier) :
            this(locationStart, locationEnd, locationCoeffs, transientCoeffs, logSizeMultiplier, true)
        { }

        protected override double[] LocationCoefficients
        {
            get
            {
                return base.LocationCoefficients;
            }
            set
            {
                if (UseExpCoeffs)
                {
                    double[] expValues = new double[value.Length];
                    for (int i = 0; i < value.Length; i++)
                        expValues[i] = Math.Exp(value[i]);
                    base.LocationCoefficients = expValues;
                }
                else
                    base.LocationCoefficients = value;
            }
        }

        protected override double[] TransientCoefficients
        {
            get
            {
                return base.TransientCoefficients;
            }
            set
            {
                if (UseExpCoeffs)
                {
                    double[] expValues = new double[value.Length];
                    for (int i = 0; i < value.Length; i++)
                        expValues[i] = Math.Exp(value[i]);
                    base.TransientCoefficients = expValues;
                }
                else
                    base.TransientCoefficients = value;
            }
        }

        protected override void RecomputeValues()
        {
            base.RecomputeValues();
            // Works on the values the base has just produced. With LogSizeMultiplier 0.5 and a raw
            // value of 4, exp mode gives 4^0.5 = 2 and log mode gives 0.5 * ln 4, about 0.693. In
            // log mode, a raw value of 0 gives negative infinity and a negative value gives NaN.
            for (int i = 0; i < Length; i++)
            {
                if (UseExpValues)
                {
                    if (FunctionValues[i] <= 0)
                        FunctionValues[i] = 0;
                    else
                        FunctionValues[i] = Math.Pow(FunctionValues[i], LogSizeMultiplier);
                }
                else
                    FunctionValues[i] = LogSizeMultiplier * Math.Log(FunctionValues[i]);
            }
        }

        public void InitializeDurableLocationValues(IDataReference zones, List<Utils.ArrayToArrayMap> ZonesSizeFunctionDurableCoeffMap)
        {
            int numCols = LocationCoefficientsLength;

            Utils.Utils utils = new Utils.Utils();

            double[,] retVal = new double[Length, numCols];
            double[][] vals = new double[Length][];
            // Locations are 1-based and AllData rows are 0-based, so locations 3 to 5 read rows 2,
            // 3 and 4. Every map in the list copies into the same rowVals, which is
            // LocationCoefficientsLength wide.
            for (int idx = LocationStart - 1; idx < LocationEnd; idx++)
            {
                double[] rowVals = new double[numCols];
                foreach (Utils.ArrayToArrayMap arrayToArrayMap in ZonesSizeFunctionDurableCoeffMap)
                {
                    utils.CopyArrayRange(zones.AllData[idx] as System.Collections.IList, rowVals, arrayToArrayMap);
                }
                
                // vals is indexed from 0 by the function's own position, location LocationStart
                // first.
                vals[idx - (LocationStart - 1)] = rowVals;
            }
            for (int i = 0; i < Length; i++)
                for (int j = 0; j < numCols; j++)
                    retVal[i, j] = vals[i][j];

            this.LocationValues = retVal;
        }
    }
}
