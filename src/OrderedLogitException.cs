/*
 * An exception that carries the utility and the cumulative probabilities of a failed ordered logit
 * calculation, and reports them in its Message.
 */
using System.Linq;

using System;

namespace ModelFramework
{
	public class OrderedLogitException : Exception
	{
		private double exponentiatedUtility;
		public double[] cumulativeProbabilities;

		public double ExponentiatedUtility
		{
			get 
			{
				return exponentiatedUtility;
			}
		}

		public double[] CumulativeProbabilities
		{
			get 
			{ 
				return cumulativeProbabilities;
			}
		}

		public OrderedLogitException()
		{
		}

		public OrderedLogitException(double utility, double[] cumulativeProbabilities)
		{
			exponentiatedUtility = utility;
			// A copy is kept, so later changes to the caller's array do not alter what the
			// exception reports.
			this.cumulativeProbabilities = cumulativeProbabilities.ToArray();
		}

		public override string Message
		{
			get
			{
				return string.Format("Cumulative probabilities did not monotonically increase\n utility={0}\n cumulativeProbabilities {1}", exponentiatedUtility, string.Join(", ", cumulativeProbabilities));
			}
		}

	}
}
