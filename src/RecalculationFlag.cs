/*
 * A shared on/off flag that starts set, so its holders recalculate before first use.
 */
namespace ModelFramework
{
	public class RecalculationFlag
	{
		public RecalculationFlag()
		{
			NeedsRecalculation = true;
		}

		public bool NeedsRecalculation { get; set; }

		public void Set()
		{
			NeedsRecalculation = true;
		}

		public void Clear()
		{
			NeedsRecalculation = false;
		}
	}
}
