namespace ModelFramework
{
	/// <summary>
	/// Plain configuration record filled by JSON deserialization.
	/// </summary>
	public class NestNodeStruct
	{
		public string Name;
		public int NodeId;
		public double NestCoeff;
		public int[] AltIds;
		public int[] NodeIds; // used for related nests
	}

}
