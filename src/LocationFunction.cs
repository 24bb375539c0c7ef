/*
 * Computes a value for each location in a contiguous range as a linear combination of durable
 * location attributes plus transient attributes, each weighted by its own coefficient array. The
 * durable part is cached in LocationValuePart and is recomputed only when the stale flag is set,
 * either by setting LocationValues or by a subclass. The transient part is recomputed on every
 * RecomputeValues call. Setting TransientValues triggers that recompute, so LocationValues must be
 * set first; subclasses override both recompute methods to change how the parts combine.
 */
using System;
using System.Linq;

namespace ModelFramework
{
    public class LocationFunction
    {
		// 2 dim array of the value of each term of the function for each index
		private double[,] locationValues;
		private double[,] transientValues;

		private double[] locationValuePart;

		public int LocationStart { get; private set; }
		public int LocationEnd { get; private set; }
		protected virtual double[] LocationCoefficients { get; set; }
		protected virtual double[] TransientCoefficients { get; set; }

		// final combined function value for each index
		public double[] FunctionValues { get; private set; }
		public int Length { get; private set; }

		public bool LocationValuePartNeedsRecomputation { get; protected set; }

		public int LocationCoefficientsLength
		{
			get { return this.LocationCoefficients.Length; }
		}

		public int TransientCoefficientsLength
		{
			get
            {
                if (this.TransientCoefficients == null) // Transient and/or Durable Segmentation may be turned off
                {
                    return 0;
                }
                else
                {
                    return this.TransientCoefficients.Length;
                }
            }
		}

		public LocationFunction(int locationStart, int locationEnd, double[] locationCoeffs, double[] transientCoeffs)
        {
			this.LocationStart = locationStart;
			this.LocationEnd = locationEnd;
			this.LocationCoefficients = locationCoeffs;
			this.TransientCoefficients = transientCoeffs;

			// Both ends are inclusive: LocationStart 5 and LocationEnd 9 give Length 5 and arrays
			// indexed 0 to 4.
			this.Length = this.LocationEnd - this.LocationStart + 1;
			this.LocationValuePart = new double[Length];
			this.TransientValuePart = new double[Length];
            // NaN marks the values as not yet computed until the first RecomputeValues.
            this.FunctionValues = Enumerable.Repeat(double.NaN, this.Length).ToArray();
			this.LocationValuePartNeedsRecomputation = true;
        }

		public virtual double[,] LocationValues
		{
			get { return this.locationValues; } 
			set
			{
				// Rows must match Length and columns the coefficient count, e.g. a 5 by 3 array
				// for Length 5 with three location coefficients.
				if ((value.GetUpperBound(0) + 1 != this.Length))
				{
					throw (new ArgumentException("First dimension bound of LocationValues array must equal Length of location function."));
				}

				if ((value.GetUpperBound(1) + 1 != this.LocationCoefficients.Length))
				{
					throw (new ArgumentException("Second dimension bound of LocationValues array must equal Length of LocationCoefficients."));
				}

				this.locationValues = value;
				// This only marks the cached location part stale; the function values update at
				// the next RecomputeValues, such as when TransientValues is set.
				this.LocationValuePartNeedsRecomputation = true;
            }
        }

		public virtual double[,] TransientValues
		{
			get { return this.transientValues; }
			set
			{
				// With no transient coefficients, only null or an empty array is accepted, and the
				// transient part then stays zero.
				if (this.TransientCoefficients == null || this.TransientCoefficients.Length == 0) // TransientSegmentation may be off 
				{
					if (value != null && value.Length > 0)
                    {
						throw (new ArgumentException("TransientCoefficients are unused but value is set as non-null or non-empty array"));
					}
                }
				else
				{
					if ((value.GetUpperBound(0) + 1 != this.Length))
					{
						throw (new ArgumentException("First dimension bound of TransientValues array must equal Length of location function."));
                    }

					if ((value.GetUpperBound(1) + 1 != this.TransientCoefficients.Length))
					{
                    throw (new ArgumentException("Second dimension bound of TransientValues array must equal Length of TransientCoefficients."));
				}
                }

				this.transientValues = value;
				// Assignment recomputes at once, reading LocationValues as well if the location
				// part is stale, so LocationValues must already be set.
				RecomputeValues();
            }
        }

        /// <summary>
		/// Computes the sum of utilities over all of the different values of 
		/// the hh's choice attribute.
		/// </summary>
		protected virtual void RecomputeLocationValuePart()
        {
			for (int index = 0; index < this.Length; index++)
			{
				this.LocationValuePart[index] = 0d;
				for (int attribute = 0; attribute < this.LocationCoefficients.Length; attribute++)
				{
					this.LocationValuePart[index] += this.LocationCoefficients[attribute] * this.LocationValues[index, attribute];
				}
			}
			this.LocationValuePartNeedsRecomputation = false;
		}

		/// <summary>
		/// Recomputes the combined values, if needed, and returns them.
		/// </summary>
		protected virtual void RecomputeValues()
		{
			for (int index = 0; index < this.Length; index++)
			{
				this.TransientValuePart[index] = 0d;
				for (int attribute = 0; attribute < this.TransientCoefficientsLength; attribute++)
				{
					this.TransientValuePart[index] += this.TransientCoefficients[attribute] * this.TransientValues[index, attribute];
				}
            }

            // The cached location part is reused unless something flagged it, so repeated
            // transient updates cost only the transient sums.
            if (LocationValuePartNeedsRecomputation)
			{
				RecomputeLocationValuePart();
			}

			for (int index = 0; index < this.Length; index++)
			{
				// Example: a location part of 1.5 and a transient part of -0.5 give 1.0.
				this.FunctionValues[index] = this.LocationValuePart[index] + this.TransientValuePart[index];
			}
		}

		public double[] LocationValuePart
		{
			get { return locationValuePart; }
			private set { locationValuePart = value; }
		}

		public double[] TransientValuePart { get; set; }

		public double this[int index]
		{
			get
			{
				// Indexing is by absolute location: with LocationStart 5, this[7] returns
				// FunctionValues[2].
				if (index < this.LocationStart || index > this.LocationEnd)
				{
					throw (new IndexOutOfRangeException(string.Format("Index value: {0}, not in range {1} to {2}.", index, this.LocationStart, this.LocationEnd)));
				}

				return this.FunctionValues[index - this.LocationStart];
			}
        }
    }
}
