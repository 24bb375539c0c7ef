using System;
using System.Collections.Generic;
using System.Linq;
using Data;

namespace ModelFramework
{
    /// <summary>
    /// A data object used in ModelArthmeticStatement and ModelRegression objects that can represent 
    /// matrix or IDataReference types of operations.  A MatrixDataReference can also optionally 
    /// contain a time range as used by time-span structured matrices.
    /// </summary>
    public abstract class MatrixDataReference
    {
        /// <summary>
        /// Starts as the first configured core and is changed only through SetDefaultCore, which
        /// validates the name.
        /// </summary>
        protected string currentCore;
        protected abstract List<string> MatrixNames
        {
            get;
        }

        /// <summary>
        /// The name of the MatrixDataReference to be used as a key in ModelRegression's
        /// DataReferences dictionary.
        /// </summary>
        public string Name { get; protected set; }
        /// <summary>
        /// If this MatrixDataReference represents one part of a time-span structured highway matrix, 
        /// this is the starting time period of the set of matrix cores in this object.
        /// </summary>
        public double? StartTime { get; protected set; }
        /// <summary>
        /// If this MatrixDataReference represents one part of a time-span structured highway matrix, 
        /// this is the ending time period of the set of matrix cores in this object.
        /// </summary>
        public double? EndTime { get; protected set; }
        /// <summary>
        /// Inidcates whether or not this MatrixDataReference should support time-span structured 
        /// highway matrices.
        /// </summary>
        public bool IsHighwayTimeSpanMatrix { get; protected set; }
        /// <summary>
        /// Returns the collection of core names that this set of matrix data reference contains.
        /// </summary>
        public HashSet<string> CoreNames { get; protected set; }

        /// <summary>
        /// All validation messages are collected first so one exception reports every problem with
        /// the configuration.
        /// </summary>
        public MatrixDataReference(string name, List<string> coreNames, double? startTime,
            double? endTime, bool isHighwayTimeSpanMatrix)
        {
            Name = name;
            var msgs = new List<string>();
            if (name == null)
                msgs.Add("name cannot be null");

            IsHighwayTimeSpanMatrix = isHighwayTimeSpanMatrix;
            if (startTime != null)
            {
                var value = startTime.Value;
                // Rounds to the nearest half and compares, so 14.5 passes and 14.25 fails; the 0
                // to 23.5 range in the message is not checked.
                if (Math.Round(value * 2, 0) / 2 != value)
                {
                    msgs.Add(string.Format("startTime has value [{0}], but must be a multiple of 0.5 from 0 to 23.5", startTime));
                }
            }

            StartTime = startTime;
            if (endTime != null)
            {
                var value = endTime.Value;
                if (Math.Round(value * 2, 0) / 2 != value)
                {
                    msgs.Add(string.Format("endTime has value [{0}], but must be a multiple of 0.5 from 0 to 23.5", endTime));
                }
            }
            EndTime = endTime;
            if (msgs.Count > 0)
            {
                msgs.Insert(0, string.Format("MatrixDataReference ctor for '{0}':", name ?? "name missing"));
                throw new ModelFrameworkException(ModelFrameworkException.Subtype.InvalidData, string.Join("\n", msgs.ToArray()));
            }

            // An empty or null coreNames list fails here, after the other checks, with an index or
            // null exception rather than the collected message.
            this.CoreNames = new HashSet<string>(coreNames);
            currentCore = coreNames[0];
        }

        /// <summary>
        /// Changes the current core, used in the Repeatable structure, to the name
        /// identified by the parameter.
        /// </summary>
        /// <param name="nameFromCoreNames">The string name of the core used in the repeatable
        /// command structure.  If this is not found in the core names, it will throw an exception.</param>
        public void SetDefaultCore(string nameFromCoreNames)
        {
            CheckCoreName(nameFromCoreNames);
            currentCore = nameFromCoreNames;
        }

        protected void CheckCoreName(string coreName)
        {
            if (!CoreNames.Contains(coreName))
            {
                // Distinguishes a typo from a core that exists in the matrix but was left out of
                // the configuration, so the message can say which.
                string msg = MatrixNames.Contains(coreName)
                    ? "  The name is found in the matrix but because it is not listed in the matrixDataReference configuration it is considered to be an error."
                    : "";
                throw new ModelFrameworkException(ModelFrameworkException.Subtype.InvalidArguments,
                    string.Format("Core name {0} was not found in the configuration for matrixDataReference {1}.{2}",
                    coreName, Name, msg));
            }
        }

        /// <summary>
        /// Determines whether this matrix data reference supports (fits in the time range) of the 
        /// parameter.  This is used when multiple matrices are used, sometimes to support time-span
        /// structured matrices.
        /// </summary>
        /// <param name="time">The time that is desired to be tested for support within the MatrixDataReference
        /// component.  Example: if the time is 15 (for 15:00 hours - or 3pm or the state-of-the-art "military
        /// time" notation) and the matrix was set up with a starttime of 14:30 and and endtime of 16:30, then
        /// all is well because 15 is between the start and end times.  If, on the other hand and therefore,
        /// it would return a false.</param>
        /// <returns>True if the matrix has data to support the parameter.</returns>
        public bool ContainsTime(double time)
        {
            if (!IsHighwayTimeSpanMatrix)
                return true;

            // When the span crosses midnight, e.g. 22.5 to 2.5, a time of 23 or 1 matches;
            // comparisons with a null bound are false in C#, so a null StartTime or EndTime never
            // matches.
            if (EndTime < StartTime && EndTime != null && StartTime != null)
                //edge case where it bounds the edges of the day (e.g. starts at 22.5 to 2.5)
                return (time >= StartTime && time <= 24) || (time >= 0 && time <= EndTime);
            else
                // very common "normal" configuration (e.g. 14.5 to 16.5)
                return (time >= StartTime && (StartTime != null))
                    && (time <= EndTime && (EndTime != null));
        }

        /// <summary>
        /// Will locate the proper MatrixDataReference of the collection given to support the time
        /// value given to the function.  This is needed when time-span structured matrices are used.
        /// </summary>
        /// <param name="time">The time that is desired to be tested for support within the collection of
        /// MatrixDataReferences described.  Example: if the time is 15 (for 15:00 hours - or 3pm or the
        /// state-of-the-art "military time" notation) and the matrices as a whole has matrix refereces
        /// with start & end times of 9-11, 11.5-13.5 & 14.5-16.5, the 14.5-16.5 is the matrix that 
        /// contains matrix support that 15-time period.
        /// </param>
        public static MatrixDataReference FindMatrixForTime(double time, params MatrixDataReference[] matrices)
        {
            // Returns the first match in argument order, so overlapping spans resolve to the
            // earlier matrix; null means no matrix covers the time.
            foreach (var mdr in matrices)
                if (mdr.ContainsTime(time))
                    return mdr;
            return null;
        }
    }

    public class MatrixReaderDataReference : MatrixDataReference
    {
        /// <summary>
        /// Starts at 0, so setting CurrentZone to 0 first does not load rows and CurrentRows stays
        /// empty until a different zone is set.
        /// </summary>
        private int currentZone;
        private Dictionary<string, double[]> currentRows = new Dictionary<string, double[]>();
        protected Matrix theMatrix;

        public Dictionary<string, double[]> CurrentRows
        {
            get { return currentRows; }
            set { currentRows = value; }
        }
        public int CurrentZone
        {
            get { return currentZone; }
            set
            {
                // Rows are reloaded only when the zone changes, avoiding repeated matrix reads for
                // the same zone.
                if (value != currentZone)
                {
                    currentZone = value;
                    foreach (string matname in CoreNames)
                    {
                        // Every configured core row for the zone is cached, keyed by core name.
                        CurrentRows[matname] = theMatrix[matname, currentZone];
                    }
                }
            }
        }

        public MatrixReaderDataReference(string name, List<string> coreNames,
            Matrix theMatrix, double? startTime, double? endTime,
            bool isHighwayTimeSpanMatrix) :
        base(name, coreNames, startTime, endTime, isHighwayTimeSpanMatrix)
        {
            // The base constructor has already run its own checks, so a bad name or time throws
            // before the matrix is examined.
            this.theMatrix = theMatrix;
            var msgs = new List<string>();

            // check core names in configuration exist in matrix
            if (theMatrix == null)
                msgs.Add("parameter theMatrix cannot be null");
            else if (!theMatrix.IsValid)
                msgs.Add("theMatrix.IsValid reports false");
            else
            {
                // A read-only view is enough here because the names are only searched.
                var readonlyMatrixNames = theMatrix.MatrixNames.AsReadOnly();
                if (coreNames != null && coreNames.Count > 0)
                {
                    foreach (string coreName in coreNames)
                    {
                        var idx = readonlyMatrixNames.IndexOf(coreName);
                        if (idx == -1)
                            msgs.Add(string.Format("core name '{0}' not found in matrix file", coreName));
                    }
                }
            }

            if (msgs.Count > 0)
            {
                msgs.Insert(0, string.Format("MatrixDataReference ctor for '{0}':", name ?? "name missing"));
                throw new ModelFrameworkException(ModelFrameworkException.Subtype.InvalidData, string.Join("\n", msgs.ToArray()));
            }
        }

        /// <summary>
        /// Shares the same Matrix instance; only the per-zone row cache and current zone start
        /// fresh.
        /// </summary>
        public MatrixReaderDataReference(MatrixReaderDataReference matrixDataRef) :
            this(matrixDataRef.Name, matrixDataRef.CoreNames.ToList(),
           matrixDataRef.theMatrix, matrixDataRef.StartTime, matrixDataRef.EndTime, matrixDataRef.IsHighwayTimeSpanMatrix)
        {
        }

        /// <summary>
        /// Returns the row of the currently assigned default core name.
        /// </summary>
        public double[] this[int rowIndex]
        {
            // Unlike the two-argument indexer this does not check a name, since currentCore was
            // validated when set.
            get { return theMatrix[currentCore, rowIndex]; }
        }

        /// <summary>
        /// Returns the row of the core specified in the first parameter.
        /// </summary>
        /// <param name="coreName">The name of the matrix core to extract.</param>
        public double[] this[string coreName, int rowIndex]
        {
           get { CheckCoreName(coreName); return theMatrix[coreName, rowIndex]; }
        }

        protected override List<string> MatrixNames
        {
            get { return theMatrix.MatrixNames; }
        }
    }

    public class ConstantsGridDataReference<T> : MemoryDataReference<T> where T : struct
    {
        /// <summary>
        /// Read-Only list names corresponding to the rows within the data grid. e.g. single column
        /// named file will have two row names, "input file" and "description"
        /// </summary>
        public IList<string> RowNames { get; set; }

        public ConstantsGridDataReference(Dictionary<string, object> dataReference,
            IList<IList<T>> values, List<string> columns, List<string> rows) :
            base(dataReference)
        {
            // Constants grids are always input-only; an "isOutput" of true is rejected below.
            IsOutput = false;

            if (!dataReference.ContainsKey("values"))
                throw new ModelFrameworkException(ModelFrameworkException.Subtype.ConfigurationMissingValueData,
                    string.Format("Data Reference {0} in configuration file is missing the required 'values' section", Name));

            if (dataReference.ContainsKey("isOutput"))
            {
                IsOutput = Boolean.Parse(dataReference["isOutput"].ToString());
                if (IsOutput)
                    throw new ModelFrameworkException(ModelFrameworkException.Subtype.Other,
                    string.Format("Data reference {0} in configuration specifies isOutput:True; a 'constants' data reference is input-only.  Remove the isOutput argument or set it to False.", Name));
            }

            DataNames = columns;
            RowNames = rows;

            int rowCount = rows.Count;
            int colCount = columns.Count;

            // Row count must match the row names exactly, and each row must have one value per
            // column name, so a ragged grid fails with its zero-based row index.
            if (values.Count != rowCount)
                throw new ModelFrameworkException(ModelFrameworkException.Subtype.Other,
                    string.Format("Data reference {0} in configuration specifies {1} row names but has {2} rows of data", 
                    Name, rowCount, values.Count));
            
            T[][] data = new T[values.Count][];
            for (int r = 0; r < values.Count; r++)
            {
                if (values[r].Count != colCount)
                    throw new ModelFrameworkException(ModelFrameworkException.Subtype.Other,
                                        string.Format("Data reference {0} in configuration specifies {1} column names but has {2} columns of data in (zero based) row {3} ",
                        Name, colCount, values[r].Count, r));
                data[r] = values[r].ToArray();
            }

            // Stored as a jagged T[][] through AllData, one array per row.
            AllData = data;
        }
    }
}
