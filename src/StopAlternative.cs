using System.Collections.Generic;
using System.Linq;

namespace ModelFramework
{
	// public because we have to express NDP in our model state theory
	public class StopAlternative : Alternative
	{
		/// <summary>
		/// Stop counts start empty, so TotalStops is 0 until the model fills them.
		/// </summary>
		public StopAlternative(int value, double asc, double[] durables, double[] transients, double[] durableCoeffVector, double[] transientCoeffVector, RecalculationFlag flag)
			: base(value, asc, durables, transients, durableCoeffVector, transientCoeffVector, flag)
		{
			this.StopCounts = new List<int>(0);
		}

		public List<int> StopPurposeIds { get; set; }

		// this is state data set by the model
		public List<int> StopCounts { get; set; }

		public int TotalStops
		{
			get
			{
				return StopCounts.Sum();
			}
		}

		public override string ToString()
		{
			return string.Format("Intrinsic value:{0}", IntrinsicValue);
		}
	}
}
