using System;

using Data;

namespace ModelFramework
{
	/// <summary>
	/// Same seed gives the same sequence, so simulations are reproducible; reseeding restarts the
	/// sequence.
	/// </summary>
	public class MonteCarloRandomGenerator : IRandom
	{
		private Random random;

		public MonteCarloRandomGenerator(int seed)
		{
			SetSeedValue(seed);

		}

		public void SetSeedValue(int seed)
		{
			random = new Random(seed);
		}

		public double GetDoubleInNonNegativeInterval(double maxValue)
		{
			// NextDouble returns x in the interval: 0 <= x < 1

			return random.NextDouble() * maxValue;

		}

		/// <summary>
		/// maxValue must be non-negative; zero returns 0.
		/// </summary>
		public int GetIntInNonNegativeInterval(int maxValue)
		{
			// number is 0 <= x < maxValue

			return random.Next(maxValue);
		}
	}
}
