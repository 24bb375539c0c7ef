using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace ModelFramework
{
    public class LocationAlternativeSet : LocationFunction
    {
        /// <summary>
        /// The last cumulative entry is the total weight.
        /// </summary>
        public double SumExpUtility { get { return this.FunctionValues[this.FunctionValues.Length - 1]; } }

        public SizeFunction SizeFunction { get; set; }

        // This is the random number generator used for the simulation that will be run
        public IRandom Random { get; set; }
        public ReproducibleRandom ReproducibleRandom { get; set; }

        public LocationAlternativeSet(int locationStart, int locationEnd, double[] locationCoeffs, double[] transientCoeffs, SizeFunction sizeFunction, IRandom random)
            :base(locationStart, locationEnd, locationCoeffs, transientCoeffs)
        {
            this.SizeFunction = sizeFunction;
			// This mutates the passed SizeFunction, which affects any other user of the same
			// instance.
			this.SizeFunction.UseExpValues = true;

			this.Random = random;
		}

        public override double[,] LocationValues
        {
            get
            {
                return base.LocationValues;
            }
            set
            {
				if ((value.GetUpperBound(0) + 1 != this.Length))
				{
					throw (new ArgumentException("First dimension bound of LocationValues array must equal Length of location function."));
				}
				if ((value.GetUpperBound(1) + 1 != this.LocationCoefficients.Length))
				{
					throw (new ArgumentException("Second dimension bound of LocationValues array must equal Length of LocationCoefficients."));
                }

				base.LocationValues = value;
				// Both cached parts are recomputed, and FunctionValues is refreshed only by
				// RecomputeValues.
				this.LocationValuePartNeedsRecomputation = true;
			}
        }

        public double[] AccumulatedExpUtility { get { return this.FunctionValues; } }

        /// <summary>
		/// Chooses a number in the range LocationStart to LocationEnd (inclusive)
		/// based on the weighted probability of choosing each number in the range.
		/// </summary>
		public int Choose(int randomIndex)
        {
            // Only element 0 is checked for NaN, so values must be fully computed before calling.
            if (Double.IsNaN(this.FunctionValues[0]) || (this.Random == null && this.ReproducibleRandom == null))
            {
                throw new System.InvalidOperationException("LocationAlternativeSet must have values set before Choose is called");
            }

            if (this.SumExpUtility <= 0)
            {
                throw new System.InvalidOperationException("Sum of utilities is zero or less.");
            }
            // The draw is taken from the interval from 0 to the total weight. With
            // ReproducibleRandom, randomIndex selects a repeatable draw.
            double randomValue = ReproducibleRandom == null ? this.Random.GetDoubleInNonNegativeInterval(this.SumExpUtility) : ReproducibleRandom[randomIndex, SumExpUtility];
            // AccumulatedExpUtility is non-decreasing, since every term is a product of
            // exponentials and sizes that are assumed non-negative, so binary search is valid. A
            // miss gives the complement of the first greater entry; for example, cumulative values
            // {2,5,9} and a draw of 6 choose index 2.
            int index = Array.BinarySearch(this.AccumulatedExpUtility, randomValue);

            // if the number is not present and we have to give the next index location that is greater than the searched number
            if (index < 0)
            {
                index = ~index;
                if (index >= this.Length)
                {
                    throw new System.ApplicationException("LocationAlternativeSet.Choose failed");
                }
            }
            else // if the number was found in the internal array
            {
                // Need to walk back down toward the cell that makes weighted choice more correct
                double valueToMatch = this.AccumulatedExpUtility[index];
                int checkIndex = index;
                // Look for a non-zero value.  If we don't find any zero values before this index,
                // then we assign index to the first index that has this nonzero value.
                if (valueToMatch > 0)
                {
                    for (; checkIndex > 0; checkIndex--)
                    {
                        if (this.AccumulatedExpUtility[checkIndex - 1] < valueToMatch)
                        {
                            break;
                        }
                    }
                    index = checkIndex;
                }
                else
                {
                    // A draw of exactly 0 matching leading zero entries moves forward to the first
                    // location with positive weight.
                    while (checkIndex < this.Length && !(AccumulatedExpUtility[checkIndex] > 0))
                    {
                        checkIndex++;
                    }
                    if (checkIndex >= this.Length)
                    {
                        throw new System.ApplicationException("LocationAlternativeSet.Choose failed");
                    }
                    index = checkIndex;
                }
            }

            return index + this.LocationStart;
        }

        /// <summary>
        /// Each index writes only its own slot, so the parallel ranges do not conflict. This part
        /// holds exp(utility), not the raw sum.
        /// </summary>
        protected override void RecomputeLocationValuePart()
        {
            //PERFORMANCE: Math.Exp is preferred over Math.Pow(Math.E,value).
            System.Collections.Concurrent.OrderablePartitioner<Tuple<int, int>> rangePartitioner = Partitioner.Create(0, this.Length);
            int coeffLength = this.LocationCoefficients.Length;

            Parallel.ForEach(rangePartitioner, (range, loopState) =>
            {
                for (int index = range.Item1; index < range.Item2; index++)
                {
                    double value = 0d;
                    for (int attribute = 0; attribute < coeffLength; attribute++)
                    {
                        value += this.LocationCoefficients[attribute] * this.LocationValues[index, attribute];
                    }
                    this.LocationValuePart[index] = Math.Exp(value);
                }
            });

            this.LocationValuePartNeedsRecomputation = false;
        }

        /// <summary>
        /// Recomputes the combined values, if needed, and returns them.
        /// 
        /// This method is slightly changed from the base -- the TransientValuePart is exponentiated.
        /// </summary>
        protected override void RecomputeValues()
        {
            for (int index = 0; index < this.Length; index++)
            {
                this.TransientValuePart[index] = 0d;
                for (int attribute = 0; attribute < this.TransientCoefficientsLength; attribute++)
                {
                    this.TransientValuePart[index] += this.TransientCoefficients[attribute] * this.TransientValues[index, attribute];
                }

                // Unique to above base method implementation
                this.TransientValuePart[index] = Math.Exp(this.TransientValuePart[index]);
            }

            if (LocationValuePartNeedsRecomputation)
            {
                RecomputeLocationValuePart();
            }

            // FunctionValues becomes a running total of exp(location) times exp(transient) times
            // size. For example, weights 1, 0 and 3 give {1,1,4}.
            double lastValueInSpanOfChoiceSet = 0;
            for (int index = 0; index < this.Length; index++)
            {
                this.FunctionValues[index] = lastValueInSpanOfChoiceSet +
                                             (this.LocationValuePart[index] * TransientValuePart[index] * this.SizeFunction.FunctionValues[index]);
                lastValueInSpanOfChoiceSet = this.FunctionValues[index];
            }
        }
    }
}
