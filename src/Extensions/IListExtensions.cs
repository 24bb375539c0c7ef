/*
 * Reads typed values from a data row by column index, using Convert.
 */
using System;
using System.Collections;

namespace ModelFramework.Extensions
{
	public static class IListExtensions
	{
		public static int GetInt(this IList row, int index)
		{
			return Convert.ToInt32(row[index]);
		}

		public static double GetDouble(this IList row, int index)
		{
			return Convert.ToDouble(row[index]);
		}

		public static bool GetBool(this IList row, int index)
		{
			// Going through Int32 lets text such as "1" and "0" become booleans.
			return Convert.ToBoolean(Convert.ToInt32(row[index]));
		}

		public static bool IsEmpty(this IList row, int index)
		{
			string val = Convert.ToString(row[index]);
			return string.IsNullOrEmpty(val) || val.Trim().Length == 0 || val[0] == '\0';
		}
		public static int GetRandomIndex( this IList row, int bigIndex, int smallIndex)
		{
			const int MAXIMUM_3_BYTE_UNSIGNED = 16777215;

			// Example: big 3 and small 5 give (3 << 7 = 384, within the 24-bit mask) + 5 = 389.
			return (row.GetInt(bigIndex) << 7 & MAXIMUM_3_BYTE_UNSIGNED) + row.GetInt(smallIndex);
		}
	}
}
