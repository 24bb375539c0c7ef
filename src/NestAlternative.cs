/*
 * Holds one nest of a nested logit tree and computes its values in steps. First it sums the
 * exponentiated utilities. It then takes the logsum, or raises the sum to the nest coefficient to
 * get the nest weight. Finally it divides that weight by the sum of the sibling weights.
 */
using System;

namespace ModelFramework
{
	public class NestAlternative
	{
		public int Id;
		public double NestProbability;
		public IAlternative[] Alternatives { get; set; }
		public NestAlternative[] NestAlternatives { get; set; }
		public double NestCoefficient { get; set; }
		public double SumExponentiatedUtilities { get; set; }
		public double LogsumVariable { get; set; }
		public double ExponentiatedDenominatorPart { get; set; }

		public NestAlternative(int Id, double nestCoefficient)
		{
			this.Id = Id;
			this.NestCoefficient = nestCoefficient;

			NestProbability = 0;
			SumExponentiatedUtilities = 0;
		}

		public double Calc_SumExponentiatedUtilities_ForLogsum() 
		{
			SumExponentiatedUtilities = 0.0d;

			// When Alternatives is null the sum stays at 0; child nests are not added in this
			// method.
			if (Alternatives != null)
			{
                foreach (IAlternative alternative in Alternatives)
                {
                    SumExponentiatedUtilities += alternative.CalculateExponentiatedUtility();
                }
			}

			return SumExponentiatedUtilities;
		}

        /// <summary>
        /// Caution: must follow ParentModelStructure or set nested values to 0
        /// </summary>
        public double Calc_SumExponentiatedUtilities()
        {
            SumExponentiatedUtilities = 0.0d;

            if (Alternatives != null)
            {
                foreach (IAlternative alternative in Alternatives)
				{
					SumExponentiatedUtilities += alternative.CalculateExponentiatedUtility();
				}
			}

			// Child nests add the weights left by their last Calc_NestWeight call, so the children
			// must be computed before the parent.
			if ( NestAlternatives != null )
			{
				foreach (NestAlternative nest in NestAlternatives)
				{
					SumExponentiatedUtilities += nest.ExponentiatedDenominatorPart;
				}
			}
            
            return SumExponentiatedUtilities;
        }

		public double Calc_LogsumVariable()
		{
			// A sum of 0, for example when every alternative is ineligible, gives negative
			// infinity.
			LogsumVariable = Math.Log(SumExponentiatedUtilities);

			return LogsumVariable;
		}


		public double Calc_NestWeight()
		{
			// Example: a sum of 4 with a coefficient of 0.5 gives a weight of 2.
			ExponentiatedDenominatorPart = Math.Pow(SumExponentiatedUtilities, NestCoefficient);

			return ExponentiatedDenominatorPart;
		}

		public double Calc_NestProbability(double sumOfNestWeights)
		{
			// Example: a weight of 2 among sibling weights totalling 8 gives a probability of
			// 0.25.
			NestProbability = ExponentiatedDenominatorPart / sumOfNestWeights;

			return NestProbability;
		}
	}
}
