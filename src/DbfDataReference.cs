using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using SocialExplorer.IO.FastDBF;
using Newtonsoft.Json;
using System.IO;
using System.Reflection;
using log4net;
using Newtonsoft.Json.Linq;

namespace ModelFramework
{
    #region DbfDataReference
    /// <summary>
    /// Adapter for one dBase table: as input it loads the configured columns, in configured order,
    /// into object[] rows at construction; as output it buffers or streams rows using ColumnSpecs.
    /// </summary>
    public class DbfDataReference : IDataReference, IEnumerable, IOutputDataReference, IDisposable
    {
        private static readonly ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);	

        /// <summary>
        /// Input: configured column names in configured order. Output: the parameter values, and
        /// the same list object as Header.
        /// </summary>
        private List<string> dataNames;
        private bool deferredLoad;
        /// <summary>
        /// One entry per configured column, giving that column's index in the dbf row; built by
        /// PreRead and used by ReadAllData.
        /// </summary>
        private List<int> offsetsIntoDbfRow;
        private bool hasHeader;
        private List<object> data;

        private DbfFile outputFile;
        /// <summary>
        /// Shared by every WriteRecord call, so a row's values live here until the row is written;
        /// fields left null in a row keep the previous row's values.
        /// </summary>
        private DbfRecord outputRecord;  // used when writing in parallel: is reused for each row

        public List<KeyValuePair<string, string>> Parameters { get; protected set; }

        public string Filename { get; protected set; }
        public List<string> Header { get; protected set; }
        /// <summary>
        /// Use this in test cases to enable testing on a smaller chunk of the file
        /// </summary>
        public long MaxRecords { get; set; }

        /// <summary>
        /// Holds column type definitions when writing to the file.
        /// </summary>
        public List<ColumnDefinition> ColumnSpecs { get; protected set; }



        public DbfDataReference(Dictionary<string, object> dataReference)
        {

            Name = dataReference["name"] as string;
            Filename = dataReference["filename"] as string;
            data = new List<object>();
            hasHeader = false;
            if (dataReference.ContainsKey("hasHeader"))
            {
                // A JSON boolean or a string such as "true" both parse from their text.
                hasHeader = bool.Parse(dataReference["hasHeader"].ToString());
            }
            if (dataReference.ContainsKey("maxrecords"))
            {
                MaxRecords = long.Parse(dataReference["maxrecords"].ToString());
            }
            else
            {
                // No limit by default; ReadAllData stops once this many records are read.
                MaxRecords = long.MaxValue;
            }
            IsOutput = false;
            if (dataReference.ContainsKey("isOutput"))
            {
                // Also parsed from its text, unlike deferredLoad below, which is cast straight to
                // bool.
                IsOutput = bool.Parse(dataReference["isOutput"].ToString());
            }

            if (IsOutput)
            {  // writing dbf

                Parameters = DeserializeParametersFromConfiguration(dataReference["parameters"]);
                dataNames = new List<string>();
                foreach (var item in Parameters)
                {
                    dataNames.Add(item.Value);
                }
                // Header and dataNames are one list, so the column count used when writing equals
                // the number of parameters.
                Header = dataNames;
            }
            else
            { // reading dbf

                // the columns element is mandatory for DBF because SocialExplorer.FastDBF requires pre-specified 11 characters or less text column names.
                if (!dataReference.ContainsKey("columns"))
                {
                    string msg = string.Format("DataReference {0} must have 'columns' element in configuration file for an input dbf (i.e. 'isOutput' is false or omitted)", Name);
                    log.Error(msg);
                    throw new ModelFrameworkException(ModelFrameworkException.Subtype.Other, msg);
                }

                // Column order from the configuration sets the order of values in every row read.
                dataNames = DeserializeColumnsFromConfiguration(dataReference["columns"]);

                //if there is a sort config, then dataNames are transformed into a KVP list with sort direction and column name
                List<KeyValuePair<int, bool>> columnIndicesWithSortDirections = null; // the bool is column sort direction (i.e. ASC or DESC): true -> asc
                if (dataReference.ContainsKey("sort"))
                {
                    // Sort indices refer to positions in dataNames, not in the dbf file, so they
                    // match the row arrays built by ReadAllData.
                    columnIndicesWithSortDirections = ParseSortCriteriaAndMapToColumnNames(dataReference["sort"], dataNames);
                }

                // Must run before ReadAllData: it sets ColumnSpecs and offsetsIntoDbfRow, and it
                // throws if a configured column is missing from the file.
                PreRead(); //fills in columnSpecs and header from file, based on config dataNames

                // whether to do deferred load
                // dbf-specific: also checks whether deferred load combined with sort, which is not supported.
                if (dataReference.ContainsKey("deferredLoad") && (bool)dataReference["deferredLoad"])
                {
                    deferredLoad = true;
                    if (deferredLoad && dataReference.ContainsKey("sort"))
                    {
                        string msg = string.Format("DataReference {0}: deferredLoad cannot be combined with sort", Name);
                        log.Error(msg);
                        throw new ModelFrameworkException(ModelFrameworkException.Subtype.Other, msg);
                    }
                }
                // Unless deferred, the whole file, capped at MaxRecords, is read here, so
                // construction can take long on large files.
                if (!deferredLoad)
                {
                    // read the data
                    ReadAllData(columnIndicesWithSortDirections);
                }
            }
        }

        public string Name { get; set; }

        public int SuggestedChunkSize { get; set; }

        public System.Collections.Generic.IList<string> DataNames
        {
            get
            {
                return dataNames;
            }

            set
            {
                throw new NotSupportedException("Data Names are created in DbfDataReference ctor");
            }
        }
        public bool IsOutput { get; set; }

        /// <summary>
        /// gets the allData
        /// sets the list of all data for the reference as a whole data structure passed in
        /// **depends on this class's internal reprentation of the data structure to be a list of Objects - a "generic CSV" representation of the data file.
        /// THIS MAINTAINS THE ORDER OF THE ORIGINAL FILE -- sort happens within ReadAllData, and is more efficient than sorting in place.
        /// </summary>
        public System.Collections.IList AllData
        {
            get
            {
                return data;
            }

            set
            {
                // Every item must be a string[]; any other type throws InvalidCastException from
                // the loop cast.
                data.Clear();
                foreach (string[] row in value)
                {
                    data.Add(row);
                }
            }
        }

        /// <summary>
        /// Gets the enumerator for the underlying list of data
        /// </summary>
        /// <returns>the enumerator</returns>
        /// <remarks>the underlying list must have an enumerable interface. the data will be presorted if specified in parsed configuration</remarks>
        public System.Collections.IEnumerator GetEnumerator()
        {
            // Output references and fully loaded inputs enumerate the in-memory list; deferred
            // inputs reopen the file on each call.
            if (IsOutput || !deferredLoad)
            {
                return data.GetEnumerator();
            }
            else
            {
                return new DbfDataReferenceEnumerator(Name, Filename, dataNames, MaxRecords);
            }
        }

        /// <summary>
        /// Writes dbf files using the given column definitions.
        /// </summary>
        public int SaveData(IList<ColumnDefinition> colDefs)
        {
            outputFile = new DbfFile();
            outputFile.Open(Filename, FileMode.Create);
            try
            {
                // Columns must be added before the DbfRecord is built from the header, because the
                // record takes its layout from it.
                WriteHeader(colDefs);

                outputRecord = new DbfRecord(outputFile.Header);
                outputRecord.AllowDecimalTruncate = true;

                // Takes the same lock WriteRecord uses, so a concurrent WriteRecord cannot
                // interleave with this bulk write.
                lock (outputFile)
                {
                    // Each row must be an object[] holding at least Header.Count entries, else the
                    // cast or indexing throws.
                    foreach (object[] row in data)
                    {
                        // indexing recordRow only works if rows are plain object[]
                        WriteRecordForPreLockedFile(row);
                    }
                }

                // Rewritten after the records so the header's record count includes them.
                outputFile.WriteHeader();
            }
            finally
            {
                // outpuFile should always be non-null
                outputFile.Close();
                outputFile = null;  // prevent Dispose from trying to close, if for some reason it gets called.
            }
            return data.Count;
        }

        /// <summary>
        /// Writes dbf files when this is a source (legacy call where ColumnSpecs are not provided).
        /// </summary>
        public int SaveData()
        {
            outputFile = new DbfFile();
            outputFile.Open(Filename, FileMode.Create);
            try
            {
                // Uses the string overload: if ColumnSpecs is set it is reused; otherwise every
                // column becomes Number(10,0).
                WriteHeader(Header);

                outputRecord = new DbfRecord(outputFile.Header);
                outputRecord.AllowDecimalTruncate = true;

                lock (outputFile)
                {
                    foreach (object[] row in data)
                    {
                        // indexing recordRow only works if rows are plain object[]
                        WriteRecordForPreLockedFile(row);
                    }
                }

                outputFile.WriteHeader();
            }
            finally
            {
                // outpuFile should always be non-null
                outputFile.Close();
                outputFile = null;  // prevent Dispose from trying to close, if for some reason it gets called.
            }
            return data.Count;
        }

        /// <summary>
        /// Opens file for concurrent record-by-record writing.
        /// Use "IDisposable" to close file.
        /// </summary>
        public IDisposable OpenFileForWriting(IList<ColumnDefinition> colDefs)
        {
            // Leaves the file open; CloseFile or Dispose must close it, and the header is never
            // rewritten after the records.
            outputFile = new DbfFile();
            outputFile.Open(Filename, FileMode.Create);
            WriteHeader(colDefs);
            // clones the columnSpecs for later use (so each concurrent thread has a unique specs object)
            ColumnSpecs = new List<ColumnDefinition>();
            foreach (var spec in colDefs)
            {
                ColumnSpecs.Add(new ColumnDefinition(spec.Name, spec.DataType, spec.Length, spec.NDecimals));
            }

            outputRecord = new DbfRecord(outputFile.Header);
            outputRecord.AllowDecimalTruncate = true;
            return this;
        }
        /// <summary>
        /// Writes dbf file header - calls outputFile methods.
        /// </summary>
        /// <param name="header"></param>
        private void WriteHeader(IList<string> header)
        {
            if (ColumnSpecs != null)
            {
                WriteHeader(ColumnSpecs);
            }
            else
            {
                ColumnSpecs = new List<ColumnDefinition>();

                string writeCol;
                DbfColumn col;
                ColumnDefinition spec;
                foreach (string myCol in header)
                {
                    // Example: "POPULATION2010" becomes "POPULATION2"; two names with the same
                    // first 11 characters therefore clash.
                    writeCol = myCol.Substring(0, Math.Min(11, myCol.Length));
                    // dbf columns are limited to 11 chars or less with no "."
                    // hardcoded at ten number as default
                    col = new DbfColumn(writeCol, DbfColumn.DbfColumnType.Number, 10, 0);
                    spec = new ColumnDefinition(col);
                    // With 0 decimals, rounding to 0 places then formatting with 10 places gives,
                    // for example, 3.7 -> "4.0000000000"; AllowDecimalTruncate lets the record
                    // accept it.
                    spec.DoubleFormat = "F10";
                    ColumnSpecs.Add(spec);  // keep as spec to use later for internal writing.

                    outputFile.Header.AddColumn(col);  // outputFile.Header is easier for external interface
                }
            }
        }

        /// <summary>
        /// Writes dbf file header when column types are specified. Calls outputFile methods
        /// </summary>
        private void WriteHeader(IList<ColumnDefinition> colDefs)
        {
            // Specs already set, for example by a prior call, are kept, so colDefs then only shape
            // the file header.
            if (ColumnSpecs == null)
            {
                ColumnSpecs = new List<ColumnDefinition>();
                // clone the colDefs for our own use (in case the original is meant for something else!)
                foreach (ColumnDefinition col in colDefs)
                {
                    ColumnSpecs.Add(new ColumnDefinition(col));
                }
            }
            string writeCol;
            foreach (ColumnDefinition col in colDefs)
            {
                writeCol = col.Name.Substring(0, Math.Min(11, col.Name.Length));
                // dbf columns are limited to 11 chars or less with no "."
                outputFile.Header.AddColumn(new DbfColumn(writeCol, (DbfColumn.DbfColumnType)col.DataType, col.Length, col.NDecimals));
            }
        }
        /// <summary>
        /// Writes a record to the output file, locking around IO calls. Use this from previous Run()
        /// Assumes the outputRecord has been initialized with the same number of columns as data
        /// </summary>
        public void WriteRecord(object[] row)
        {
            // Columns are matched by position: row[j] maps to ColumnSpecs[j] and to dbf column j.
            // The shared outputRecord is filled and written under one lock, so concurrent callers
            // cannot overwrite each other's values.
            lock (outputFile)
            {
                int j;
                for (j = 0; j < Header.Count; j++)
                {
                    if (row[j] != null)
                    {
                        ColumnDefinition colSpec = ColumnSpecs[j];
                        try
                        {
                            if (colSpec.DataType == ColumnDefinition.DbfDataType.Number)
                            {
                                if (row[j] is double)
                                {
                                    // A double is rounded to the column's decimals first. Example with
                                    // NDecimals 2: 3.14159 -> "3.14".
                                    outputRecord[j] = Math.Round((double)row[j], colSpec.NDecimals).ToString(colSpec.DoubleFormat, CultureInfo.InvariantCulture);
                                }
                                else
                                {
                                    outputRecord[j] = row[j].ToString().Trim();
                                }
                            }
                            else
                            {
                                // for decimal, ensure there's no blank space before writing
                                outputRecord[j] = row[j].ToString().Trim();
                            }
                        }
                        catch (SocialExplorer.IO.FastDBF.DbfDataTruncateException ex)
                        {
                            string errMsg = string.Format("Output (dbf) Data Reference '{0}':\nData truncation error writing value '{1}' for the '{2}' column.\n The definition for this column is: Data Type:{3}, Length:{4}, Number of decimals:{5}. {6}",
                                Name, row[j], Header[j], Enum.GetName(typeof(ColumnDefinition.DbfDataType), ColumnSpecs[j].DataType), ColumnSpecs[j].Length, ColumnSpecs[j].NDecimals,
                                ColumnSpecs[j].DataType == ColumnDefinition.DbfDataType.Number ? "(Note: length must accommodate decimal point and minus sign if any.)" : "");
                            log.ErrorFormat(errMsg);
                            throw new ModelFrameworkException(ModelFrameworkException.Subtype.Other, errMsg);
                        }
                    }
                }
                outputFile.Write(outputRecord, true);
            }
        }

        /// <summary>
        /// Writes a record to the output file, neglecting to lock around IO calls. Used to write lines one by one to the same file in Models (ala Java PrintStream). Concurrent
        /// calls to Dbf.WriteRecord* are locked internally.
        /// </summary>
        public void WriteRecordForPreLockedFile(object[] row)
        {
            // Same field filling as WriteRecord, but the caller must already hold the lock on
            // outputFile.
            for (int j = 0; j < Header.Count; j++)
            {
                if (row[j] != null)
                {
                    ColumnDefinition colSpec = ColumnSpecs[j];
                    try
                    {
                        if (colSpec.DataType == ColumnDefinition.DbfDataType.Number)
                        {
                            if (row[j] is double)
                            {
                                outputRecord[j] = Math.Round((double)row[j], colSpec.NDecimals).ToString(colSpec.DoubleFormat, CultureInfo.InvariantCulture);
                            }
                            else
                            {
                                outputRecord[j] = row[j].ToString().Trim();
                            }
                        }
                        else
                        {
                            // for decimal, ensure there's no blank space before writing
                            outputRecord[j] = row[j].ToString().Trim();
                        }
                    }
                    catch (SocialExplorer.IO.FastDBF.DbfDataTruncateException ex)
                    {
                        string errMsg = string.Format("Output (dbf) Data Reference '{0}':\nData truncation error writing value '{1}' for the '{2}' column.\n The definition for this column is: Data Type:{3}, Length:{4}, Number of decimals:{5}. {6}",
                            Name, row[j], Header[j], Enum.GetName(typeof(ColumnDefinition.DbfDataType), ColumnSpecs[j].DataType), ColumnSpecs[j].Length, ColumnSpecs[j].NDecimals,
                            ColumnSpecs[j].DataType == ColumnDefinition.DbfDataType.Number ? "(Note: length must accommodate decimal point and minus sign if any.)" : "");
                        log.ErrorFormat(errMsg);
                        throw new ModelFrameworkException(ModelFrameworkException.Subtype.Other, errMsg);
                    }
                }
            }
            outputFile.Write(outputRecord, true);
        }

        public void CloseFile()
        {
            // Throws NullReferenceException if no file is open; Dispose is the null-tolerant
            // alternative.
            outputFile.Close();
            outputFile = null;
        }



        public void AddData(object o)
        {
            this.data.Add(o);
        }



        

        /// <summary>
        /// Cross-references header with config provided names, and obtains column definitions for each configured column that is found
        /// </summary>
        private List<string> GetDBFColumnNamesFromFile(DbfHeader header)
        {
            int colCount = header.ColumnCount;
            var columnNames = new List<string>(colCount);

            // One slot per configured column, filled in configured order; a slot stays null when
            // the file has no such column.
            ColumnDefinition[] tmpColumnSpecs = new ColumnDefinition[dataNames.Count];  // better to manage this differently, but simple at this point

            List<string> dataNamesUppered = new List<string>();
            foreach (string str in DataNames)
            {
                dataNamesUppered.Add(str.ToUpper());
            }

            for (int i = 0; i < colCount; i++)
            {
                columnNames.Add(header[i].Name);


                // Name matching ignores case, as in MapOffsetsFromDbfToDataColumns.
                int indexOf = dataNamesUppered.IndexOf(header[i].Name.ToUpper());
                if (indexOf != -1)
                {
                    tmpColumnSpecs[indexOf] = new ColumnDefinition(header[i]);
                }
            }
            ColumnSpecs = new List<ColumnDefinition>(tmpColumnSpecs);  // convert the spreadsheet of collected information into a list structure.

            return columnNames;
        }

        private List<string> DeserializeColumnsFromConfiguration(object columnsConfiguration)
        {
            JArray columnsToken = columnsConfiguration as JArray;
            var serializedData = new List<string>(columnsToken.Count);
            foreach (object o in columnsToken)
            {
                JToken jToken = o as JToken;
                // JToken.ToString on a string token gives the value without quotes, for example
                // "ZONE".
                string serializedColumn = jToken.ToString();
                serializedData.Add(serializedColumn);
            }
            return serializedData;
        }
        private List<KeyValuePair<string, string>> DeserializeParametersFromConfiguration(object parametersConfiguration)
        {
            JArray parametersToken = parametersConfiguration as JArray;
            var serializedData = new List<KeyValuePair<string, string>>(parametersToken.Count);
            foreach (object o in parametersToken)
            {
                JArray jArray = o as JArray;
                // Each parameter is a pair [key, value]; only the second element becomes a column
                // name.
                var serializedMember = new KeyValuePair<string, string>(jArray[0].ToString(), jArray[1].ToString());
                serializedData.Add(serializedMember);
            }
            return serializedData;
        }

        public void Sort(List<KeyValuePair<int, bool>> columnIndicesWithSortDirections)
        {
            ComparerForIListSort comparer = new ComparerForIListSort(columnIndicesWithSortDirections);
            // List.Sort is not stable, so rows with equal sort keys can come out in any order.
            data.Sort(comparer.Compare);
        }
        #region Read
        private void PreRead()
        {
            DbfFile dbfFile = new DbfFile();
            dbfFile.Open(this.Filename, FileMode.Open);
            try
            {
                DbfHeader header = dbfFile.Header;
                DbfRecord record = new DbfRecord(header); // a record points to the header, so operations on the record can manipulate data based on the header definition
                // ie. both the header and the record need to stick around as long as the dbf file is open
                Header = GetDBFColumnNamesFromFile(header); // all names in the dbf, not just the configured columns

                // An unmatched column throws here, so any null slot left in ColumnSpecs is never
                // used for reading.
                offsetsIntoDbfRow = MapOffsetsFromDbfToDataColumns(Header, dataNames);
            }
            finally
            {
                dbfFile.Close();
                dbfFile = null;
            }


        }

        /// <summary>
        /// Reads dbf file perusing columnSpecs established earlier. Will read entire file - used for unsorted read, or if you want a sorted read you just use IList.Sort.
        /// </summary>
        /// <param name="columnIndicesWithSortDirections">if null, then unsorted. else this is a list, each column index associated with true for asc sortDirection</param>
        private void ReadAllData(List<KeyValuePair<int, bool>> columnIndicesWithSortDirections)
        {
            DbfFile dbfFile = new DbfFile();
            dbfFile.Open(this.Filename, FileMode.Open);
            try
            {
                DbfHeader header = dbfFile.Header;

                DbfRecord record = new DbfRecord(header); // a record points to the header, so operations on the record can manipulate data based on the header definition
                // ie. both the header and the record need to stick around as long as the dbf file is open

                int count = offsetsIntoDbfRow.Count;
                int bailout = 0;
                while (dbfFile.ReadNext(record))
                {
                    object[] lineData = new object[count];
                    for (int i = 0; i < count; i++)
                    {
                        // Source index comes from the offset map, while ColumnSpecs is indexed by
                        // configured position.
                        lineData[i] = GetTypedData(record[offsetsIntoDbfRow[i]], ColumnSpecs[i]);
                    }

                    // a single 'IList<object[]>'; filtering happens later.
                    AddData(lineData);

                    // max recs for test case
                    if (++bailout >= MaxRecords)
                        break;
                }
            }
            finally
            {
                dbfFile.Close();
                dbfFile = null;
            }

            if (columnIndicesWithSortDirections != null)
            {
                Sort(columnIndicesWithSortDirections);
            }



        }

        private object GetTypedData(string rec, ColumnDefinition colDef)
        {
            int i;
            long l;
            switch (colDef.DataType)
            {
                case ColumnDefinition.DbfDataType.Number:
                    // With no decimals, values try int first, then long; anything unparseable,
                    // such as blanks, stays a string.
                    if (colDef.NDecimals == 0)
                    {
                        // A column can therefore mix int, long and string values, which matters
                        // when sorting or casting.
                        if (int.TryParse(rec, out i)) return i;
                        else if (long.TryParse(rec, out l)) return l;
                    }
                    else
                    {
                        double d;
                        // dBase stores a point as the decimal mark, whatever the current culture.
                        if (double.TryParse(rec, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d)) return (d);
                    }
                    break;
                case ColumnDefinition.DbfDataType.Integer:
                    if (int.TryParse(rec, out i)) return i;
                    if (long.TryParse(rec, out l)) return l;
                    break;
                default: break;
            }
            return (rec);
        }

        private List<int> MapOffsetsFromDbfToDataColumns(List<string> dbfColumnNames, List<string> dataColumnNames)
        {
            var mapping = new List<int>(dataColumnNames.Count);
            int i;
            List<string> unmatchedDataNames = new List<string>();
            foreach (string dataName in dataColumnNames)
            {
                i = dbfColumnNames.FindIndex((x) => { return x.ToUpper() == dataName.ToUpper(); });
                if (i == -1)
                {
                    unmatchedDataNames.Add(dataName);
                }
                else
                {
                    mapping.Add(i);
                }
            }
            if (unmatchedDataNames.Count > 0)
            {
                throw new ModelFrameworkException(ModelFrameworkException.Subtype.Other, string.Format(
                    "DBF DataReference '{0}': \n(file {1})\n" +
                    "The columns collection specifies {2} not found in the dbf file: \n{3}.\n The DBF columns are:\n{4}.",
                    Name, Path.GetFullPath(this.Filename), unmatchedDataNames.Count > 1 ? "the following columns that were" : "a column that was", string.Join(", ", unmatchedDataNames.ToArray()), string.Join(", ", dbfColumnNames.ToArray())));
            }
            return mapping;
        }

        private List<KeyValuePair<int, bool>> ParseSortCriteriaAndMapToColumnNames(object sortFromConfig, List<string> columnNames)
        {
            JArray sortToken = sortFromConfig as JArray;
            var parsedConfiguration = new List<KeyValuePair<string, bool>>(sortToken.Count);
            char[] separator = new char[] { ' ' };
            foreach (object o in sortToken)
            {
                JToken jToken = o as JToken;
                string column_i = jToken.ToString();
                var parts = column_i.Split(separator);
                bool sortAsc = true;
                // Only "NAME DESC" (any case) sorts descending; anything else, including "NAME
                // ASC" or extra spaces, sorts ascending.
                if (((parts.Length == 2) && (string.Compare("DESC", parts[1], true) == 0)))
                {
                    sortAsc = false;
                }
                parsedConfiguration.Add(new KeyValuePair<string, bool>(parts[0], sortAsc));
            }

            //match with column names forming a sort configuration based on names rather than index numbers

            List<KeyValuePair<int, bool>> columnsWithSortDirections = null; // the bool is column sort direction (i.e. ASC or DESC): true -> asc
            if (parsedConfiguration != null)
            {
                List<string> unmatchedColumns;
                int foundIndex;

                unmatchedColumns = new List<string>();
                columnsWithSortDirections = new List<KeyValuePair<int, bool>>();

                foreach (KeyValuePair<string, bool> column in parsedConfiguration)
                {
                    foundIndex = columnNames.FindIndex(
                                                          x => { return x.ToUpper() == column.Key.ToUpper(); }
                                                     );
                    if (foundIndex == -1)
                    {
                        unmatchedColumns.Add(column.Key);
                    }
                    else
                    {
                        columnsWithSortDirections.Add(new KeyValuePair<int, bool>(foundIndex, column.Value));
                    }
                }
                if (unmatchedColumns.Count > 0)
                {
                    throw new ModelFrameworkException(
                        ModelFrameworkException.Subtype.Other,
                        string.Format("DBF DataReference '{0}': in the configuration file, the following column{1} not found in the 'columns' collection:\n'{2}'" +
                        "Any sort columns must be included in the 'columns' collection. Check the spelling (not case sensitive) or add the column{3} in the 'columns' list", Name, unmatchedColumns.Count > 1 ? "s were" : " was", string.Join(", ", unmatchedColumns.ToArray()), unmatchedColumns.Count > 1 ? "s" : ""));
                }
            }

            return columnsWithSortDirections;
        }
        #endregion // read

        /// <summary>
        /// Closes the file if this is a source type file.
        /// </summary>
        public void Dispose()
        {
            lock (lockObject)
            {
                // Makes Dispose safe to call more than once, and after SaveData or CloseFile have
                // already set outputFile to null.
                if (outputFile == null)
                {
                    return;
                }
                if (!string.IsNullOrEmpty(outputFile.FileName))
                {
                    outputFile.Close();
                }
                outputFile = null;
            }
        }
        private object lockObject = new object();

        #region ColumnDefinition - col def struct to keep track of all the attributes about a dbf column that are needed by the .Net Framework fast.dbf calls
        public class ColumnDefinition
        {
            public enum DbfDataType : int
            {
                Character = 0,
                Number = 1,
                // Legacy treatment permitted treating integers distinctly (no decimal point), which needed to be called here with the number of actual digits allowed.
                Integer = 6,  // Integer column type available since Visual FoxPro v5.0
            }
            public string Name { get; set; }
            public DbfDataType DataType { get; set; }
            public int Length { get; set; }
            public int NDecimals { get; set; }
            /// <see cref="System.Double.ToString"/>
            /// <example>Converts to formatted string: cellValue.ToString(DoubleFmt)</example>
            public string DoubleFormat { get; set; }
            public ColumnDefinition(string name, DbfDataType dataType, int length, int nDecimals)
            {
                Name = name;
                DataType = dataType;
                Length = length;
                NDecimals = nDecimals;
                // see SocialExplorer.IO.FastDBF.DbfColumn
                if (dataType == DbfDataType.Integer)
                {
                    // Integer columns are fixed at 4 bytes whatever length is passed; changing
                    // nDecimals here has no effect, since NDecimals was already set.
                    this.Length = 4;
                    nDecimals = 0;
                }
                else if (dataType == DbfDataType.Character)
                {
                    nDecimals = 0;
                }
                else if (dataType == DbfDataType.Number)
                {
                    // Example: 3 decimals gives "F3", so 2.5 is written as "2.500".
                    DoubleFormat = string.Format("F{0}", nDecimals);
                }
            }
            public ColumnDefinition(DbfColumn col)
            {
                Name = col.Name;
                // Relies on the enum values matching DbfColumn.DbfColumnType numbering.
                DataType = (DbfDataType)col.ColumnType;
                Length = col.Length;
                NDecimals = col.DecimalCount;
                if (col.ColumnType == DbfColumn.DbfColumnType.Number)
                {
                    DoubleFormat = string.Format("F{0}", NDecimals);
                }
            }
            public ColumnDefinition(ColumnDefinition toCopy)
            {
                Name = toCopy.Name;
                DataType = toCopy.DataType;
                Length = toCopy.Length;
                NDecimals = toCopy.NDecimals;
                if (DataType == DbfDataType.Number)
                {
                    DoubleFormat = string.Format("F{0}", NDecimals);
                }
            }
        }
        #endregion
    }
    #endregion
}
