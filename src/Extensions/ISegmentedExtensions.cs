/*
 * Refreshes a segmented component's coefficients from current data and copies any changed
 * coefficients onto each alternative, returning true if any alternative changed.
 */
using System.Collections.Generic;

namespace ModelFramework.Extensions
{
    public static class ISegmentedExtensions
    {
        public static bool UpdateSegmentations(this ISegmented segmentedComponent, IList<IAlternative> alternatives)
        {
            bool ret = false;
            foreach (var segdef in segmentedComponent.SegmentDefinitions)
            {
                var dataRef = segdef.DataReference;
                if (dataRef.AllData.Count > 1)
                {
                    var msg = string.Format("Expected single row of data in {0}.AllData; programmer error", dataRef.Name);
                    throw new ModelFrameworkException(ModelFrameworkException.Subtype.Other, msg);
                }
                // Each segment definition takes its segment value from the single data row at its
                // own Offset, so AllData must hold exactly one row.
                int value = System.Convert.ToInt32((dataRef.AllData[0] as System.Collections.IList)[segdef.Offset]);
                // Alternatives are visited only when the current segment changed; the result
                // becomes true if the update for any alternative reports a change.
                if (segdef.UpdateCurrentCoefficients(value)) // SegmentDefinition.cs
                {
                    for (var i = 0; i < alternatives.Count; i++)
                    {
                        if (segdef.UpdateCoefficientsForAlternative(alternatives[i], i))
                        {
                            ret = true;
                        }
                    }
                }
            }

            return ret;
        }
    }
}
