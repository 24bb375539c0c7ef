/*
 * Exposes the rows returned by one database query, read through IDBPersist, as a data reference.
 * The constructor takes its settings from a configuration dictionary. GetEnumerator runs the query
 * once, keeps the rows in a single cached enumerator and only rewinds it on later calls, while
 * AllData runs the query again on each read.
 */
using System;
using System.Collections.Generic;

using Data;
using Utils;

namespace ModelFramework
{
	public class DatabaseDataReference : IDataReference
	{
		private string connectionString;
		private string queryString;

		private IDBPersist dbPersist;

		public DatabaseDataReference(Dictionary<string, object> dataReference, IDBPersist dbPersist, Utils.Utils utils)
		{
			this.dbPersist = dbPersist;
			// Required keys are read with the indexer, so a missing connectionString, queryString
			// or name throws KeyNotFoundException; a value that is present but not a string
			// becomes null.
			connectionString = dataReference["connectionString"] as string;
			queryString = dataReference["queryString"] as string;
			this.Name = dataReference["name"] as string;
			if (dataReference.ContainsKey("chunkSize"))
			{
				// chunkSize and isOutput are parsed from their text, so a JSON value or a quoted
				// string both work.
				SuggestedChunkSize = Int32.Parse(dataReference["chunkSize"].ToString());
			}
			if (dataReference.ContainsKey("columns"))
			{
				DataNames = dataReference["columns"] as IList<String>;

			}

			IsOutput = false;
			if (dataReference.ContainsKey("isOutput"))
			{
				IsOutput = Boolean.Parse(dataReference["isOutput"].ToString());
			}

		}

		public string Name
		{
			get;
			set;
		}

		public int SuggestedChunkSize
		{
			get;
			set;
		}

		public IList<string> DataNames
		{
			get;
			set;
		}

		public IList<int> DataTypes
		{
			get;
			set;
		}

		public bool IsOutput
		{
			get;
			set;
		}


		private DatabaseRowEnumerator enumerator;

		private class DatabaseRowEnumerator : IEnumerator<object[]>
		{
			private IDBPersist dbPersist;
			protected int nRows;
			private IList<object> list;
			public List<object> objList = new List<object>();
			public Array array = new Object[1];

			protected int cursor = -1;

			public DatabaseRowEnumerator(IDBPersist dbPersist, string queryString)
			{
				this.dbPersist = dbPersist;
				
				list = this.dbPersist.SelectList<string, object>("Select", queryString);
				nRows = list.Count;
			}

			public object[] Current
			{
				get
				{ 
					// Each row returned by the query must be an object[], or this cast throws.
					return (object[])((System.Collections.IEnumerator)this).Current;
				}
			}

			object System.Collections.IEnumerator.Current
			{
				get 
				{ 
					// Before the first MoveNext and after the last row, Current is null.
					if(0 <= cursor && cursor < nRows)
					{
						return list[cursor];
					}
					return null;
				}
			}




			public bool MoveNext()
			{
				cursor++;
				return cursor < nRows;
			}

			public void Reset()
			{
				cursor = -1;
			}

			public void Dispose()
			{
				Reset();
			}
		}

		public System.Collections.IEnumerator GetEnumerator()
		{
			// Every caller shares this one enumerator and its cursor, so starting a second
			// enumeration rewinds the first.
			if (enumerator == null)
			{
				enumerator = new DatabaseRowEnumerator(dbPersist, queryString);
			}
			else
			{
				enumerator.Reset();
			}
			return enumerator;
		}


		public System.Collections.IList AllData
		{
			get
			{
				IList<object> list = dbPersist.SelectList<string, object>("Select", queryString);
				return (System.Collections.IList)list;
			}
			set
			{
				// The rows come only from the query; assigning them is not supported.
				throw new NotSupportedException();
			}
		}
	}
}
