/*
 * Extension methods that resolve column names of an IDataReference to positional offsets and move
 * row values between references by those offsets. GetDataOffset and MapDataOffsets turn names into
 * indices, MapDestinationColumnsFromSource builds a per-destination-column source index map, and
 * CopyMappedDataFromSource applies such a map to one row of the destination's AllData. Lookups
 * throw a ModelFrameworkException after logging the error when a reference has no DataNames or
 * lacks the column. FormatDataRowForDiagnostic renders one row as aligned name and value text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ModelFramework.Extensions
{
    public static class DataReferenceExtensions
    {
        /// <summary>
        /// Tries an exact, case-sensitive match first and only then a case-insensitive one, taking
        /// the first name that matches. For DataNames ["Cost", "Time"], "time" misses the exact
        /// lookup, the fallback finds "Time", and the result is 1.
        /// </summary>
        public static int GetDataOffset(this IDataReference dataReference, string dataName)
        {
            if (dataReference.DataNames == null)
            {
                string errMsg = string.Format("Data reference {0} does not contain column names, so unable to find offset for {1}", dataReference.Name, dataName);
                log.ErrorFormat(errMsg);
                throw new ModelFrameworkException(ModelFrameworkException.Subtype.ConfigurationMissingColumnName, errMsg);
            }

            // IndexOf returns -1 when the name is absent, which triggers the case-insensitive
            // fallback below.
            int nameIndex = dataReference.DataNames.IndexOf(dataName);
            if (nameIndex == -1)
            {
                var matchingDataName = dataReference.DataNames.FirstOrDefault(x => String.Compare(x, dataName, /*ignoreNameCase*/ true) == 0);
                if (!(string.IsNullOrEmpty(matchingDataName)))
                {
                    nameIndex = dataReference.DataNames.IndexOf(matchingDataName);
                }
            }

            // Reached only when neither lookup matched; the message lists the whole column set to
            // help spot misspellings.
            if (-1 == nameIndex)
            {
                string errMsg = string.Format("Data reference {0} does not contain column with name {1}; Column set is:\n{2}", dataReference.Name, dataName, string.Join(" ,", dataReference.DataNames.ToArray()));
                log.ErrorFormat(errMsg);
                throw new ModelFrameworkException(ModelFrameworkException.Subtype.ConfigurationDataReferenceNoColumnsProperty, errMsg);
            }

            return nameIndex;
        }

        /// <summary>
        /// The row length is simply the number of column names, so it throws rather than returning
        /// zero when DataNames is null.
        /// </summary>
        public static int GetRowLength(this IDataReference dataReference)
        {
            if (dataReference.DataNames == null)
            {
                string errMsg = string.Format("Data reference {0} does not contain 'columns' property", dataReference.Name);
                log.ErrorFormat(errMsg);
                throw new ModelFrameworkException(ModelFrameworkException.Subtype.ConfigurationDataReferenceNoColumnsProperty, errMsg);
            }

            return dataReference.DataNames.Count;
        }

        /// <summary>
        /// Builds a name-to-index dictionary; keys are case-sensitive, and a repeated name makes
        /// Dictionary.Add throw an ArgumentException.
        /// </summary>
        public static Dictionary<string, int> MapDataOffsets(this IDataReference dataReference)
        {
            var offsets = new Dictionary<string, int>();
            if (dataReference.DataNames == null)
            {
                string errMsg = string.Format("Data reference {0} does not contain 'columns' property", dataReference.Name);
                log.ErrorFormat(errMsg);
                throw new ModelFrameworkException(ModelFrameworkException.Subtype.ConfigurationDataReferenceNoColumnsProperty, errMsg);
            }

            for (int i = 0; i < dataReference.DataNames.Count; i++)
            {
                offsets.Add(dataReference.DataNames[i], i);
            }

            return offsets;
        }

        /// <summary>
        /// Convenience overload with no aliases, so only direct case-insensitive name matches are
        /// mapped.
        /// </summary>
        public static int?[] MapDestinationColumnsFromSource(this IDataReference destination, IDataReference source)
        {
            return MapDestinationColumnsFromSource(destination, source, new Dictionary<string, string>());
        }

        /// <summary>
        /// Each destination slot gets the source index of a column whose name matches
        /// case-insensitively, else the index matched through its alias, else null. For destination
        /// ["Id", "Cost"] and source ["cost", "x"] with no aliases the result is [null, 0].
        /// </summary>
        public static int?[] MapDestinationColumnsFromSource(this IDataReference destination, IDataReference source, Dictionary<string, string> destinationAliases)
        {
            var map = new int?[destination.DataNames.Count];

            for (int i = 0; i < destination.DataNames.Count; i++)
            {
                var matchColumnName = destination.DataNames[i];
                int sourceColumnOffset = -1;
                var matchingSourceColumnName = source.DataNames.FirstOrDefault(x => String.Compare(x, matchColumnName, /*ignoreNameCase*/ true) == 0);

                if (!string.IsNullOrEmpty(matchingSourceColumnName))
                {
                    sourceColumnOffset = source.DataNames.IndexOf(matchingSourceColumnName);
                }
                //
                // If no match, see if destination column has an alias name that we could match
                //
                if ((sourceColumnOffset == -1) && destinationAliases.ContainsKey(matchColumnName))
                {
                    matchingSourceColumnName = source.DataNames.FirstOrDefault(x => String.Compare(x, destinationAliases[matchColumnName], /*ignoreNameCase*/ true) == 0);
                    if (!string.IsNullOrEmpty(matchingSourceColumnName))
                    {
                        sourceColumnOffset = source.DataNames.IndexOf(matchingSourceColumnName);
                    }
                }

                if (sourceColumnOffset != -1) map[i] = sourceColumnOffset;
            }

            return map;
        }

        /// <summary>
        /// The element type of an array row, or else of the first destination slot, picks the
        /// conversion for the whole row. Any type other than object, double or int copies nothing.
        /// </summary>
        public static void CopyMappedDataFromSource(this IDataReference destination, int destinationDimensionIndex, int?[] mapDestinationToSourceIndices, IList source)
        {
            // Operates on a single row of the destination, chosen by destinationDimensionIndex.
            IList dest = destination.AllData[destinationDimensionIndex] as IList;
            // For a List row the element type is taken from the first value's runtime type, so
            // that row needs at least one element.
            Type destType = dest.GetType().GetElementType() ?? dest[0].GetType();
            
            if (destType == typeof(Object))
            {
                // Map slots that are null leave the destination value unchanged; object rows take
                // the source value without conversion.
                for (int j = 0; j < mapDestinationToSourceIndices.Length; j++)
                {
                    if (mapDestinationToSourceIndices[j].HasValue)
                    {
                        dest[j] = source[mapDestinationToSourceIndices[j].Value];
                    }
                }
            }
            else if (destType == typeof(double))
            {
                for (int j = 0; j < mapDestinationToSourceIndices.Length; j++)
                {
                    if (mapDestinationToSourceIndices[j].HasValue)
                    {
                        dest[j] = Convert.ToDouble(source[mapDestinationToSourceIndices[j].Value]);
                    }
                }
            }
            else if (destType == typeof(int))
            {
                for (int j = 0; j < mapDestinationToSourceIndices.Length; j++)
                {
                    if (mapDestinationToSourceIndices[j].HasValue)
                    {
                        // Convert.ToInt32 rounds a double to the nearest integer, with halves
                        // going to the even neighbour, so 2.5 becomes 2 and 3.5 becomes 4.
                        dest[j] = Convert.ToInt32(source[mapDestinationToSourceIndices[j].Value]);
                    }
                }
            }
        }

        /// <summary>
        /// Produces the reference name, then one line per column with name and value each
        /// right-aligned in 20-character fields, then a blank line. The row must hold at least
        /// DataNames.Count values.
        /// </summary>
        public static string FormatDataRowForDiagnostic(this IDataReference dataRef, IList row)
        {
            var r = new System.Text.StringBuilder();
            int length = dataRef.DataNames.Count;
            r.AppendFormat("{0}:", dataRef.Name);
            r.AppendLine();
            for (int i = 0; i < length; i++)
            {
                var value = row[i].ToString();
                // Empty values and values starting with a NUL character are shown as "[null]".
                if (string.IsNullOrEmpty(value) || value.StartsWith("\0")) value = "[null]";
                // Values longer than 20 characters are cut so each line keeps its fixed width.
                if (value.Length > 20) value = value.Substring(0, 20);
                r.AppendFormat("{0,20}{1,20}", dataRef.DataNames[i], value);
                r.AppendLine();
            }
            r.AppendLine();
            return r.ToString();
        }

        /// <summary>
        /// Shared logger used by the lookup methods to record each configuration error before it is
        /// thrown.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
