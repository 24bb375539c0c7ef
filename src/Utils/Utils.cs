using System;
using System.Collections;
using System.Globalization;

namespace Utils
{
    public class Utils
    {
        /// <summary>
        /// Copies the mapped range of source into destination, converting each element to double;
        /// numeric strings are read with the invariant culture.
        /// </summary>
        public void CopyArrayRange(IList source, double[] destination, ArrayToArrayMap map)
        {
            for (int i = 0; i < map.Length; i++)
            {
                destination[map.DestinationOffset + i] = Convert.ToDouble(source[map.SourceOffset + i], CultureInfo.InvariantCulture);
            }
        }
    }
}
