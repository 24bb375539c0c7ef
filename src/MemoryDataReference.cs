using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ModelFramework
{
    /// <summary>
    /// T can be struct types such as double or int; data structures are maintained
    /// as arrays for greatest-speed readonly access as needed by callers.
    /// </summary>
    public class MemoryDataReference<T> : IDataReference, IEnumerable, IMemoryDataReference where T : struct
    {
        #region Properties
        public string Name { get; set; }
        public bool IsOutput { get; set; }
        public int SuggestedChunkSize { get; set; }
        public IList<string> DataNames { get; set; }

        /// <summary>
        /// Each inner array is one row whose length equals DataNames.Count, as enforced by the
        /// AllData setter.
        /// </summary>
        public T[][] Data { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// The "name" key is required and an absent key throws; "chunkSize" and "isOutput" are
        /// parsed from their text, so a JSON value or a quoted string both work.
        /// </summary>
        public MemoryDataReference(Dictionary<string, object> dataReference)
        {
            Name = dataReference["name"] as string;
            if (dataReference.ContainsKey("chunkSize"))
            {
				SuggestedChunkSize = int.Parse(dataReference["chunkSize"].ToString());
			}

            IsOutput = false;
            if (dataReference.ContainsKey("isOutput"))
            {
                IsOutput = bool.Parse(dataReference["isOutput"].ToString());
            }

            // DataNames are set by derived classes.
        }

        public MemoryDataReference(IDataReference dataReference)
        {
            this.Name = dataReference.Name;
            this.IsOutput = dataReference.IsOutput;
            this.SuggestedChunkSize = dataReference.SuggestedChunkSize;
            this.DataNames = new List<string>(dataReference.DataNames);
        }

        public MemoryDataReference(string name, IList<string> dataNames)
        {
            this.Name = name;
            this.DataNames = new List<string>(dataNames);
        }
        #endregion

        /// <summary>
        /// The setter replaces Data with a new outer array but keeps the row arrays it is given, so
        /// later writes to those rows show through.
        /// </summary>
        public IList AllData
        {
            get
            {
                return Data;
            }
            set
            {
                T[][] newData = new T[value.Count][];
                
                for (int i = 0; i < value.Count; i++)
                {
                    T[] tmp = value[i] as T[];
                    // A null row, a row of another element type, or a row of the wrong length
                    // rejects the whole assignment and leaves Data as it was.
                    if (tmp != null && tmp.Length == DataNames.Count)
                    {
                        newData[i] = tmp;
                    }
                    else
                    {
                        throw new ArgumentException("AllData must contain T[] with Length matching DataName.Count");
                    }
                }
                Data = newData;
            }
        }

        #region Public methods
        public IEnumerator GetEnumerator()
        {
            return Data.GetEnumerator();
        }

        /// <summary>
        /// DataNames must be set first, because every row is sized from it.
        /// </summary>
        public void AllocateDataRows(int nRows)
        {
            T[][] newData = new T[nRows][];
            T valueToInitializeWith = GetInitializingValueForData();
            for (int i = 0; i < nRows; i++)
            {
                newData[i] = Enumerable.Repeat<T>(valueToInitializeWith, DataNames.Count).ToArray();
            }

            AllData = newData;
        }

        public void AllocateDataRowsWithDefaultValueForType(int nRows)
        {
            T[][] newData = new T[nRows][];
            for (int i = 0; i < nRows; i++)
            {
                newData[i] = new T[DataNames.Count];
            }

            AllData = newData;
        }
        #endregion

        #region Private/Protected methods
        /// <summary>
        /// Sentinel values let unwritten cells be told apart from real zeros: NaN for double,
        /// MaxValue for int and long, and the type default for any other struct.
        /// </summary>
        private T GetInitializingValueForData()
        {
            T defaultValue = new T();
            switch (defaultValue.GetType().ToString())
            {
                case "System.Double":
                    return (T)(object)double.NaN;
                case "System.Int32":
                    return (T)(object)Int32.MaxValue;
                case "System.Int64":
                    return (T)(object)Int64.MaxValue;
                default:
                    return defaultValue;
            }
        }
        #endregion

        /// <summary>
        /// Throws if no rows have been allocated.
        /// </summary>
        public T[] FirstRow()
        {
            return this.Data[0];
        }
    }

    /// <summary>
    /// Sets the element type of the generic data reference to double.
    /// </summary>
    public class MemoryDataReference : MemoryDataReference<double>, IMemoryDataReference
    {
        public MemoryDataReference(Dictionary<string, object> dataReference) : base(dataReference) { }

        public MemoryDataReference(IDataReference dataReference) : base(dataReference) { }

    }
}
