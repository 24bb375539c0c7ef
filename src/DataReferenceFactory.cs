/*
 * Builds IDataReference objects from configuration dictionaries keyed by a "type" string, then
 * completes the setup of computed references once all references exist. CreateDataReference reads
 * the JSON-valued "columns", "parameters", "rows" and "values" entries through the shared
 * JsonSerializer, rejecting duplicate column names, then picks the concrete reference class by
 * type and assigns the column names unless that class sets its own. Callers must create every
 * reference first and only then pass the finished name-keyed dictionary to
 * InitializeDataReferences, because a computed reference resolves its operands against the column
 * offsets of other references at that point.
 */
using System;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using Utils;
using Data;

namespace ModelFramework
{
	public class DataReferenceFactory
	{
		/// <summary>
		/// Handed to the database and Excel references; the other reference types are built without
		/// it.
		/// </summary>
		private Utils.Utils utils;
		/// <summary>
		/// Used by the private helpers to turn the JSON text of configuration entries into lists.
		/// </summary>
		private JsonSerializer serializer;
		private IDBPersist dbPersist;

		public DataReferenceFactory(IDBPersist dbPersist, Utils.Utils utils, JsonSerializer serializer)
		{
			//
			// Need this to create database data references
			//
			this.dbPersist = dbPersist;
			this.utils = utils;
			this.serializer = serializer;
		}

		public IDataReference CreateDataReference(Dictionary<string, object> dataReference)
		{
            // Stays null for any type the switch does not recognise, so the caller gets null back.
            IDataReference dataRef = null;

			// A configuration entry without "type" is not an error here; it just yields no
			// reference.
			if (!dataReference.ContainsKey("type")) return null;
			var typeName = dataReference["type"] as string;
				
			List<string> columnNames = null;
			List<ArrayList> parameters = null;

			// "columns" takes precedence: when it is present, "parameters" is never read and stays
			// null.
			if (dataReference.ContainsKey("columns"))
			{
				columnNames = GetColumnNames(dataReference);
			}
			else if (dataReference.ContainsKey("parameters"))
			{
				parameters = GetParameters(dataReference);
			}

			//
			// By default, the names of the columns are set here. Computed data references may wish to
			// do this themselves
            //

		    bool memberNamesRequired = true;
		    
            switch (typeName)
            {
                case "array":
                    dataRef = new ArrayDataReference(dataReference);
	                break;

                case "db":
					dataRef = new DatabaseDataReference(dataReference, dbPersist, utils);
                    break;

                // "delimited" and "csvfile" both build a DelimitedDataReference from the same
                // dictionary.
                case "delimited":
                    dataRef = new DelimitedDataReference(dataReference);
                    break;

                case "excel":
					dataRef = new ExcelDataReference(dataReference, utils);
                    break;

                case "dbffile":
                    dataRef = new DbfDataReference(dataReference);
		            memberNamesRequired = false;
                    break;

                case "csvfile":
                    dataRef = new DelimitedDataReference(dataReference);
                    break;

                case "console":
                    dataRef = new ConsoleDataReference(dataReference);
                    break;
                    
                case "computed":
                    // Gets the parsed parameter rows, each holding a column name at element 0 and
                    // a formula at element 1; its operands cannot be resolved yet, which is why
                    // InitializeDataReferences exists.
                    dataRef = new ComputedDataReference(dataReference, parameters);
		            memberNamesRequired = false;
                    break;

                case "constants":
		            //
                    // data names defined in data refrence constructors
                    // text in config file Can specify type of data as "int" with member "dataType"
                    // otherwise, Double is assumed
		            //
                {
                    string dataType = "double";
			        
                    // Any dataType other than "int", including a missing or non-string value,
                    // falls through to double.
                    if (dataReference.ContainsKey("dataType"))
                    {
                        dataType = dataReference["dataType"] as string;
                    }
                    switch (dataType)
                    {
                        case "int":
                            var intValues = GetValues<int>(dataReference["values"]);
                            dataRef = new ConstantDataReference<int>(dataReference, intValues, columnNames);
                            break;
                        default:
                            var doubleValues = GetValues<double>(dataReference["values"]);
                            dataRef = new ConstantDataReference<double>(dataReference, doubleValues, columnNames);
                            break;
                    }

                    memberNamesRequired = false;
                }
	                break;

                case "constantsgrid":
                    //
                    // data names defined in data refrence constructors
                    // text in config file Can specify type of data as "int" with member "dataType"
                    // otherwise, Double is assumed
                    //
                    {
                        string dataType = "double";
                        List<string> rowNames = null;

                        // Row names are optional; without "rows" the grid gets null for them.
                        if (dataReference.ContainsKey("rows"))
                        {
                            rowNames = GetRowNames(dataReference);
                        }

                        if (dataReference.ContainsKey("dataType"))
                        {
                            dataType = dataReference["dataType"] as string;
                        }

                        switch (dataType)
                        {
                            case "int":
                                var intValues = GetValueGrid<int>(dataReference["values"]);
                                dataRef = new ConstantsGridDataReference<int>(dataReference, intValues, columnNames, rowNames);
                                break;
                            default:
                                var doubleValues = GetValueGrid<double>(dataReference["values"]);
                                dataRef = new ConstantsGridDataReference<double>(dataReference, doubleValues, columnNames, rowNames);
                                break;
                        }

                        memberNamesRequired = false;
                    }
                    break;

                // Unlike the constants types, memory references keep memberNamesRequired set, so
                // they receive the configured column names below.
                case "memory":
                {
                    string dataType = "double";
			        
                    if (dataReference.ContainsKey("dataType"))
                    {
                        dataType = dataReference["dataType"] as string;
                    }

                    switch (dataType)
                    {
                        case "int":
                            dataRef = new MemoryDataReference<int>(dataReference);
                            break;
                        default:
                            dataRef = new MemoryDataReference<double>(dataReference);
                            break;
                    }
                }
                    break;

			    default:
			        break;
            }

			// This assigns the configured column names to every reference type that does not set
			// its own; an unrecognised type returns null.
			if (memberNamesRequired && (columnNames != null) && (dataRef != null))
			{
				dataRef.DataNames = columnNames;
			}
			
			return dataRef;
		}

		/// <summary>
		/// Must run after every entry of the dictionary has been created, since each computed
		/// reference looks up other references by name and reads their DataNames to place its
		/// operands. Non-computed references are left untouched.
		/// </summary>
		public void InitializeDataReferences(Dictionary<string, IDataReference> dataReferences)
		{
			foreach(var dataReference in dataReferences.Values)
			{
				if (dataReference is ComputedDataReference)
				{
					(dataReference as ComputedDataReference).Initialize(dataReferences);
				}
			}
		}
        #region private methods

		/// <summary>
		/// Deserializes the "columns" entry from its text form. Names are compared
		/// case-insensitively, so "Cost" and "cost" count as duplicates, and every clash found is
		/// reported together in one ConfigurationError. A list with zero or one name skips the
		/// check.
		/// </summary>
		private List<string> GetColumnNames(Dictionary<string, object> dataReference)
		{
			//
			// Make sure there are no duplicate column names
			//
			var columnNames = serializer.Deserialize<List<string>>(dataReference["columns"].ToString());
			if (columnNames.Count > 1)
			{
				var pairs = new PairwiseCollection<string>(columnNames);
				var duplicateColumnNames = new List<string>();
				foreach (var pair in pairs)
				{
					if (string.Compare(pair.A, pair.B, /* ignore case*/ true) == 0)
					{
						duplicateColumnNames.Add(pair.A);
					}
				}
				if (duplicateColumnNames.Count > 0)
				{
					var errMsg = string.Format("Data Reference {0} has duplicate column names for {1}: {2}",
								dataReference["name"],
                                duplicateColumnNames.Count == 1 ? "this column" : "these columns",
								string.Join(" ,", duplicateColumnNames.ToArray()));
					throw new ModelFrameworkException(ModelFrameworkException.Subtype.ConfigurationError, errMsg);
				}
			}

			return columnNames;
		}

		/// <summary>
		/// Same duplicate check as GetColumnNames, applied to element 0 of each parameter row,
		/// which is the computed column's name; the formula at element 1 is not compared.
		/// </summary>
		private List<ArrayList> GetParameters(Dictionary<string, object> dataReference)
		{
			//
			// Make sure there are no duplicate column names
			//
			var parameters = serializer.Deserialize<List<ArrayList>>(dataReference["parameters"].ToString());
			if (parameters.Count > 1)
			{
				var pairs = new PairwiseCollection<ArrayList>(parameters);
				var duplicateColumnNames = new List<string>();
				foreach (var pair in pairs)
				{
					if (string.Compare(pair.A[0].ToString(), pair.B[0].ToString(), /* ignore case*/ true) == 0)
					{
						duplicateColumnNames.Add(pair.A[0].ToString());
					}
				}
				if (duplicateColumnNames.Count > 0)
				{
					var errMsg = string.Format("Data Reference {0} has duplicate column names for {1}: {2}",
								dataReference["name"],
                                duplicateColumnNames.Count == 1 ? "this column" : "these columns",
								string.Join(" ,", duplicateColumnNames.ToArray()));
					throw new ModelFrameworkException(ModelFrameworkException.Subtype.ConfigurationError, errMsg);
				}
			}

			return parameters;
		}

		private List<string> GetRowNames(Dictionary<string, object> dataReference)
		{
			return serializer.Deserialize<List<string>>(dataReference["rows"].ToString());
		}

		/// <summary>
		/// Relies on the value's ToString producing JSON text that the serializer can read back as
		/// a list of T.
		/// </summary>
		private List<T> GetValues<T>(object values)
		{
			return serializer.Deserialize<List<T>>(values.ToString());
		}

        /// <summary>
        /// Grid form of GetValues: the JSON text must be an array of arrays, one inner list per
        /// row.
        /// </summary>
        private List<IList<T>> GetValueGrid<T>(object values)
        {
            return serializer.Deserialize<List<IList<T>>>(values.ToString());
        }

        #endregion
	}
}
