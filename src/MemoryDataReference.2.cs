using System.Collections.Generic;

namespace ModelFramework
{
    /// <summary>
    /// Sets the element type of the generic data reference to double.
    /// </summary>
    public class MemoryDataReference : MemoryDataReference<double>, IMemoryDataReference
    {
        public MemoryDataReference(Dictionary<string, object> dataReference) : base(dataReference) { }

        public MemoryDataReference(IDataReference dataReference) : base(dataReference) { }

    }
}
