/*
 * Builds an input-only, single-row in-memory data reference from the supplied values and column
 * names. It sits on top of the base constructor's parsing of name, chunk size and output flag.
 */
using System.Collections.Generic;
using System.Linq;

namespace ModelFramework
{
    public class ConstantDataReference<T>: MemoryDataReference<T> where T : struct
    {
        #region Constructors
        public ConstantDataReference(Dictionary<string, object> dataReference,
                             IList<T> values,
                             List<string> columns)
            : base(dataReference)
        {
            IsOutput = false;
            // The "values" key only has to be present; the row itself comes from the values
            // argument.
            if(!dataReference.ContainsKey("values"))
            {
				throw new ModelFrameworkException(ModelFrameworkException.Subtype.ConfigurationMissingValueData, string.Format("Data Reference {0} in configuration file is missing the required 'values' section", this.Name));
            }
			
			if (dataReference.ContainsKey("isOutput"))
            {
                IsOutput = bool.Parse(dataReference["isOutput"].ToString());
                if (IsOutput)
                {
					throw new ModelFrameworkException(ModelFrameworkException.Subtype.Other, string.Format("Data reference {0} in configuration specifies isOutput:True; a 'constants' data reference is input-only.  Remove the isOutput argument or set it to False.", this.Name));
                }
            }

            // DataNames has to be assigned first because the AllData setter rejects any row whose
            // length differs from DataNames.Count, so values and columns must have equal counts.
            DataNames = columns;
            // Data is allocated as { values }
            T[][] newData = new T[1][];
            newData[0] = values.ToArray();
			this.AllData = newData;
        }
        #endregion
    }
}
