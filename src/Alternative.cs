/*
 * Computes a logit choice alternative's utility and its exponential. The utility is a dot product
 * of coefficients with a durable vector and with a mutable vector, plus the constant ASC. The
 * value vectors and a RecalculationFlag are passed in and may be shared by many alternatives. The
 * durable part is cached in a field, and CalculateExponentiatedUtility recomputes it only while
 * the shared flag says NeedsRecalculation; this class reads the flag but never clears it. An
 * ineligible alternative yields zero, which drops it from any sum of exponentiated utilities.
 */
using System;

namespace ModelFramework
{
	public class Alternative : IAlternative
	{
		private double exponentiatedUtility = 0.0d;
		private double[] coefficientsForMutableData;
		private double[] mutableValues;
		private double[] durableValues;
		private double[] coefficientsForDurableData;
		private int lengthOfDurableVectors;
		private int lengthOfMutableVectors;
		private readonly string asvPlaceholder = "ASV_PLACEHOLDER";
		/// <summary>
		/// Shared with other alternatives built on the same data; reading ExponentiatedUtility
		/// throws NotYetCalculated while this flag is set.
		/// </summary>
		private RecalculationFlag DurableUtilityPartRecalculationFlag;
		/// <summary>
		/// Cached sum of durable coefficient-value products; the durable setters reset it to 0 and
		/// CalculateDurableUtilityPart fills it again.
		/// </summary>
		private double durableUtilityPart = 0.0d;
		private bool isEligible = true;

		public Alternative(object intrinsicValue, double asc, double[] sharedDurableValueVector, double[] sharedMutableValueVector, double[] durableCoeffVector, double[] mutableCoeffVector, RecalculationFlag sharedDurablePartRecalculationFlag)
		{
			this.ASC = asc;
			this.IntrinsicValue = intrinsicValue;

			if (sharedDurablePartRecalculationFlag == null)
			{
				throw new ArgumentNullException("sharedDurablePartRecalculationFlag");
			}

			this.DurableUtilityPartRecalculationFlag = sharedDurablePartRecalculationFlag;

			DurableValues = sharedDurableValueVector;
			MutableValues = sharedMutableValueVector;
			CoefficientsForDurableData = durableCoeffVector;
			CoefficientsForMutableData = mutableCoeffVector;

			// Each coefficient pairs with the value at the same index, so the durable pair and the
			// mutable pair must each have equal lengths.
			if (CoefficientsForDurableData.Length != DurableValues.Length
				|| CoefficientsForMutableData.Length != MutableValues.Length)
			{
				throw new ModelFrameworkException(ModelFrameworkException.Subtype.ConfigurationVectorsDifferentLengths);
			}

			// The loop bound for the durable part is fixed here; assigning DurableValues or
			// CoefficientsForDurableData later does not change it.
			lengthOfDurableVectors = durableCoeffVector.Length;
			lengthOfMutableVectors = mutableCoeffVector.Length;
		}

		/// <summary>
		/// Sets only the constant and the intrinsic value; the vectors and the flag stay null and
		/// both lengths stay 0.
		/// </summary>
		public Alternative(object intrinsicValue, double asc)
		{
			ASC = asc;
			IntrinsicValue = intrinsicValue;
		}

		public string ASV_PLACEHOLDER
		{
			get { return asvPlaceholder; }
		}

		public object IntrinsicValue { get; protected set; }
		public double ASC { get; protected set; }
		public string[] DurableFormulae { get; set; }
		public string[] FormulaeForMutableData { get; set; }

		public double[] CoefficientsForDurableData
		{
			get
			{
				return coefficientsForDurableData;
			}
			protected set
			{
				durableUtilityPart = 0.0;
				coefficientsForDurableData = value;
			}
		}

		public double[] DurableValues
		{
			get
			{
				return durableValues;
			}
			protected set
			{
				durableUtilityPart = 0.0;
				durableValues = value;
			}
		}

		public double[] CoefficientsForMutableData
		{
			get
			{
				return coefficientsForMutableData;
			}

			protected set
			{
				coefficientsForMutableData = value;
				lengthOfMutableVectors = value.Length;
			}
		}

		public double[] MutableValues
		{
			get
			{
				return mutableValues;
			}

			protected set
			{
				mutableValues = value;
			}
		}
		public double[] AltSpecificValues
		{
			get;
			set;
		}

		public bool IsEligible
		{
			get
			{
				return isEligible;
			}

			set
			{
				isEligible = value;
				// Marking an alternative ineligible zeroes its stored exponentiated utility;
				// marking it eligible again leaves that value until it is recalculated.
				if (!value)
				{
					ExponentiatedUtility = 0.0;
				}
			}
		}

		public double CalculateDurableUtilityPart()
		{
			durableUtilityPart = 0.0;

			double sum = 0;

			if (DurableFormulae == null)
			{
				for (int i = 0; i < lengthOfDurableVectors; i++)
				{
					sum += CoefficientsForDurableData[i] * DurableValues[i];
				}
			}
			else
			{
				for (int i = 0; i < lengthOfDurableVectors; i++)
				{
					if (DurableFormulae[i] == null)
					{
						sum += CoefficientsForDurableData[i] * DurableValues[i];
					}
					else
					{
						// i need a formula processor to evaluate this
						throw new ModelFrameworkException(ModelFrameworkException.Subtype.NotImplemented);
					}
				}
			}

			durableUtilityPart = sum;
			return sum;
		}

		public virtual double ExponentiatedUtility
		{
			get
			{
				if (DurableUtilityPartRecalculationFlag.NeedsRecalculation)
				{
					throw new ModelFrameworkException(ModelFrameworkException.Subtype.NotYetCalculated);
				}

				return exponentiatedUtility;
			}
			
			protected set
			{
				exponentiatedUtility = value;
			}
		}

		public virtual double CalculateExponentiatedUtility()
		{
			if (!IsEligible)
			{
				return 0.0;
			}

			if (DurableUtilityPartRecalculationFlag.NeedsRecalculation)
			{
				CalculateDurableUtilityPart();
			}

			// Example: a mutable part of 0.5, a durable part of -1.2 and an ASC of 0.7 sum to 0.0,
			// so Math.Exp gives 1.0.
			double sum = CalculateMutableUtilityPart() + durableUtilityPart + ASC;

			double exputil = Math.Exp(sum);
			ExponentiatedUtility = exputil;

			return exputil;
		}

		protected double CalculateMutableUtilityPart()
		{
			ValidateData();
			double sum = 0;

			// Alternative-specific values replace the first AltSpecificValues.Length mutable
			// values, so their length must not exceed the coefficient count; with 4 coefficients
			// and 1 specific value, index 0 uses AltSpecificValues[0] and indices 1 to 3 use
			// MutableValues.
			if (AltSpecificValues != null)
			{
				int i = 0;
				for (; i < AltSpecificValues.Length; i++)
				{
					sum += CoefficientsForMutableData[i] * AltSpecificValues[i];
				}
				for (; i < lengthOfMutableVectors; i++)
				{
					sum += CoefficientsForMutableData[i] * MutableValues[i];
				}
			}
			else if (FormulaeForMutableData == null)
			{
				for (int i = 0; i < lengthOfMutableVectors; i++)
				{
					sum += CoefficientsForMutableData[i] * MutableValues[i];
				}
			}
			else
			{
				for (int i = 0; i < lengthOfMutableVectors; i++)
				{
					if (FormulaeForMutableData[i] == null)
					{
						sum += CoefficientsForMutableData[i] * MutableValues[i];
					}
					else
					{
						// i need a formula processor to evaluate this
						throw new ModelFrameworkException(ModelFrameworkException.Subtype.NotImplemented);
					}

				}
			}

			return sum;
		}

		private void ValidateData()
		{
		}
	}
}
