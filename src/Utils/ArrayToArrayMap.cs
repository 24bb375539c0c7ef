namespace Utils
{
    /// <summary>
    /// Maps Length consecutive source elements, starting at SourceOffset, onto consecutive
    /// destination elements starting at DestinationOffset.
    /// </summary>
    public class ArrayToArrayMap
    {
        public int SourceOffset { get; private set; }
        public int DestinationOffset { get; private set; }
        public int Length { get; private set; }

        public ArrayToArrayMap(int sourceOffset, int destinationOffset, int length)
        {
            SourceOffset = sourceOffset;
            DestinationOffset = destinationOffset;
            Length = length;
        }

        /// <summary>
        /// Returns -1 when sourceIndex lies outside the mapped range.
        /// </summary>
        public int GetDestinationIndexGivenSourceIndex(int sourceIndex)
        {
            if (sourceIndex < SourceOffset || sourceIndex >= SourceOffset + Length)
            {
                return -1;
            }
            return DestinationOffset + (sourceIndex - SourceOffset);
        }
    }
}
