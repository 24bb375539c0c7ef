/*
 * Groups rows from a DBF enumerator by an integer attribute read at a fixed column offset, one
 * group per call. Each method takes the read-ahead row left by the previous call as
 * firstRepresentative. It hands back, through firstRepNextValue, the first row that did not belong
 * to the returned group, so callers pass that row into the next call. A null out row means the
 * enumerator ran dry.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using log4net;
using System.Reflection;
using System.Linq.Expressions;

namespace ModelFramework.Extensions
{
    public static class DbfDataReferenceEnumeratorExtensions
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Collects the run of consecutive rows sharing one attribute value. Example: attribute
        /// values 3,3,5 with no firstRepresentative give two rows, attributeValue 3, and the row
        /// with 5 as firstRepNextValue.
        /// </summary>
        public static List<IList> GetDataForNextAttributeValue(this DbfDataReferenceEnumerator enumerator,
                                                               IList firstRepresentative,
                                                               int attributeOffset,
                                                               out IList firstRepNextValue,
                                                               out int? attributeValue)
        {
            attributeValue = null;
            firstRepNextValue = null;
            List<IList> data = new List<IList>();

            if (firstRepresentative != null)
            {
                data.Add(firstRepresentative);
                attributeValue = Convert.ToInt32(firstRepresentative[attributeOffset]);
            }

            while (enumerator.MoveNext())
            {
                IList row = enumerator.Current as IList;
                int rowValue = Convert.ToInt32(row[attributeOffset]);

                // Without a firstRepresentative, the first row read fixes the value for the group.
                if (attributeValue == null)
                {
                    attributeValue = rowValue;
                }

                if (rowValue == attributeValue)
                {
                    data.Add(row);
                }
                else
                {
                    firstRepNextValue = row;
                    break;
                }

            }

            return data;
        }

        /// <summary>
        /// Returns the rows whose attribute equals desiredAttributeValue, treating rows as
        /// ascending by that attribute: smaller values are skipped and the first larger value ends
        /// the search. Example: desired 4 and values 2,4,4,6 give the two rows with 4 and leave the
        /// row with 6 as firstRepNextValue.
        /// </summary>
        public static List<IList> GetDataForMatchingAttributeValue(this DbfDataReferenceEnumerator enumerator,
                                                                   IList firstRepresentative,
                                                                   int attributeOffset,
                                                                   out IList firstRepNextValue,
                                                                   int desiredAttributeValue)
        {
            int? attributeValue = null;
            firstRepNextValue = null;

            List<IList> data = new List<IList>();

            if (firstRepresentative != null)
            {
                attributeValue = Convert.ToInt32(firstRepresentative[attributeOffset]);
                if (attributeValue > desiredAttributeValue)
                {
                    // If the first row fails the condition, give back first rep and no data will be processed
                    firstRepNextValue = firstRepresentative;
                    return data;
                }

                if (attributeValue == desiredAttributeValue)
                {
                    data.Add(firstRepresentative);
                }
                else
                {
                    // firstRepresentative was below the desired value, so rows are scanned until
                    // the first match. That match is added, and the final loop then gathers any
                    // further matching rows.
                    bool foundDesiredValue = false;
                    while (enumerator.MoveNext())
                    {
                        IList row = enumerator.Current as IList;
                        int rowValue = Convert.ToInt32(row[attributeOffset]);
                        if (rowValue > desiredAttributeValue)
                        {
                            // Must always do this
                            firstRepNextValue = row;
                            return data;
                        }
                        else if (rowValue == desiredAttributeValue)
                        {
                            data.Add(row);
                            foundDesiredValue = true;
                            break;
                        }
                    }

                    // If we didn't find the desired value, there's no more matches to come
                    if (!foundDesiredValue)
                    {
                        // The enumerator ran out with no match and no larger value, so
                        // firstRepNextValue stays null.
                        return data;
                    }
                }
            }

            // With no firstRepresentative, reading starts here; rows below the desired value are
            // skipped, and the first larger one is kept as the read-ahead row.
            while (enumerator.MoveNext())
            {
                IList row = enumerator.Current as IList;
                int rowValue = Convert.ToInt32(row[attributeOffset]);

                if (rowValue == desiredAttributeValue)
                {
                    data.Add(row);
                }
                else if (rowValue < desiredAttributeValue)
                {
                    continue;
                }
                else
                {
                    firstRepNextValue = row;
                    break;
                }
            }

            return data;
        }
    }
}
