/*
 * Runs the configured query against a workbook file through OleDb and reads all the resulting rows
 * into memory. Rows are loaded once, on the first read of AllData, and cached for later reads.
 * GetEnumerator reads AllData, so the first enumeration also triggers the load. DataNames is
 * filled from the result columns during that load and stays unset until it happens. Each
 * enumerator walks the same cached jagged array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LOG4NET=log4net;
using System.Data;
using System.Data.OleDb;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
namespace ModelFramework
{
    /// <summary>
    /// Data reference that loads the rows returned by a query against an Excel workbook.
    /// </summary>
    [SuppressMessage( "Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling" )]
    public class ExcelDataReference : IDataReference {

        /// <summary>
        /// The logger is per instance and records the connection and fill failures raised inside
        /// AllData.
        /// </summary>
        private readonly LOG4NET.ILog log = LOG4NET.LogManager.GetLogger( typeof( ExcelDataReference ) );
        #region Connection String

        /// <summary>
        /// This is a template only: GetConnectionString keeps its provider and extended properties
        /// and replaces just the data source with fileName. HDR=YES tells the provider that the
        /// first sheet row holds the column names.
        /// </summary>
        private const string baseConnectionString =
            "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=c:\\myFolder\\myExcel2007file.xlsx;Extended Properties=\"Excel 12.0 Xml;HDR=YES\";";
        #endregion
        #region Local Members

        private string queryString;
        private string fileName;
        private bool dataLoaded = false;
        /// <summary>
        /// Holds one ItemArray per result row, and is null until AllData has loaded successfully.
        /// </summary>
        private object[][] allData;

        #endregion
        #region Properties
        public string Name { get; set; }
        public int SuggestedChunkSize { get; set; }
        public IList<string> DataNames { get; set; }
        public bool IsOutput { get; set; }
        #endregion
        #region Constructors
        /// <summary>
        /// The name, filename and queryString keys are read with the dictionary indexer, so a
        /// missing key throws KeyNotFoundException. A value that is not a string becomes null
        /// through the as cast.
        /// </summary>
        public ExcelDataReference( Dictionary<string, object> dataReference, Utils.Utils utils ) {
            Name = dataReference[ "name" ] as string;
            fileName = dataReference["filename"] as string;
            queryString = dataReference["queryString"] as string;
            if ( dataReference.ContainsKey( "chunkSize" ) ) {
                // These config values are parsed from their text, so a JSON value or a quoted
                // string both work.
                SuggestedChunkSize = Int32.Parse( dataReference[ "chunkSize" ].ToString() );
            }
            // IsOutput stays false unless isOutput is present. Boolean.Parse accepts "true" or
            // "false" in any case and throws FormatException on other text.
            IsOutput = false;
            if ( dataReference.ContainsKey( "isOutput" ) ) {
                IsOutput = Boolean.Parse( dataReference[ "isOutput" ].ToString() );
            }
        }
        #endregion

        #region Implement IEnumerable
        /// <summary>
        /// The cast holds because the getter returns the allData array itself. Each call creates a
        /// fresh enumerator positioned before the first row.
        /// </summary>
        public IEnumerator GetEnumerator() {
            return new ExcelRowEnumerator((object[][])this.AllData);
        }
        #endregion

        public IList AllData {
            get { // get all data within the dataset
                // dataLoaded is set only after the fill and copy succeed, so a failed load is
                // attempted again on the next access.
                if ( dataLoaded ) {
                    return allData;
                } else {
                    var ds = new DataSet();

                    // create the connection
                    using ( var conn = new OleDbConnection() ) {
                        try {
                            // A failure to open is written to the log and the console, then
                            // rethrown to the caller.
                            conn.ConnectionString = GetConnectionString();
                            conn.Open();
                        } catch (Exception err) {
                            string msg = String.Format("OleDbConnection.Open() failed for DataReference {0}:\nfilename{1}\nexception{2}\nInnerException={3}\nStack:{4}",
                                Name, fileName, err.Message, err.InnerException, err.StackTrace);
                            log.ErrorFormat(msg);
                            System.Console.WriteLine(msg);
                            throw err;
                        }

                        // create the DataAdapter and DataSet
                        var adapter = new OleDbDataAdapter( queryString, conn );

                        // fill the dataset from the query and log if failure
                        try{
                            // The adapter puts the query result into the DataSet's first table,
                            // and that is the only table read below.
                            adapter.Fill(ds);
                        } catch (Exception err) {
                            string msg = String.Format("OleDbDataAdapter.Fill(DataSet) failed for DataReference {0}:\nfilename{1}\nexception{2}\nqueryString= {3}\nInnerException={4}\nStack:{5}",
                                Name, fileName, err.Message, queryString, err.InnerException, err.StackTrace);
                            log.ErrorFormat(msg);
                            System.Console.WriteLine(msg);
                            throw err;
                        }
                    }

                    //extract all of the data column names
                    DataNames = new List<string>();
                    // Column names are upper-cased, so a column named Zone is listed as ZONE.
                    foreach ( DataColumn col in ds.Tables[0].Columns ) {
                        DataNames.Add( col.ColumnName.ToUpper() );
                    }

                    var rows = ds.Tables[0].Rows;
                    // The array is sized to the row count, and i fills it in row order.
                    allData = new object[ds.Tables[0].Rows.Count][];
                    int i = 0;
                    foreach ( DataRow dr in rows ) {
                        allData[ i++ ] = dr.ItemArray;
                    }

                    dataLoaded = true;
                    return allData;
                }
            }
            set {
                // The data comes only from the query, so assignment is always refused.
                throw new NotSupportedException("ExcelDataReference.AllData cannot be set");
            }
        }

        private string GetConnectionString() {
            // get a template connection string for Excel 12
            var sb = new OleDbConnectionStringBuilder( baseConnectionString );
            // set the data source
            sb.DataSource = fileName;

            return sb.ToString();
        }

        #region INNER CLASS
        /// <summary>
        /// Note that this enumerator doesn't call dispose on the item it returns in Next().
        /// </summary>    
        [SuppressMessage( "Microsoft.Design", "CA1039:ListsAreStronglyTyped" )]
        [SuppressMessage( "Microsoft.Design", "CA1035:ICollectionImplementationsHaveStronglyTypedMembers" )]
        private class ExcelRowEnumerator : IEnumerator<object[]> {
            private object[][] list;
            /// <summary>
            /// The cursor starts at -1, before the first row, and Reset returns it there.
            /// </summary>
            private int cursor = -1;
            private int nRows = -1;

            public ExcelRowEnumerator(object[][] list) {
                this.list = list;
                this.cursor = -1;
                // For a jagged array GetLength(0) is the number of rows.
                this.nRows = list.GetLength(0);
            }

            public object[] Current {
                get { return (object[])((IEnumerator)this).Current; }
            }

            public void Dispose()
            {
                this.list = null;
            }

            object System.Collections.IEnumerator.Current {
                get {
                    // Outside 0..nRows-1 the enumerator returns null instead of throwing. With 3
                    // rows, MoveNext returns true at cursors 0, 1 and 2, and false at 3. The
                    // cursor keeps growing on later calls, and Current stays null.
                    if (-1 < cursor && cursor < nRows) {
                        return list[cursor];
                    } else {
                        return null;
                    }
                }
            }
            public bool MoveNext() {
                // The cursor is incremented before the bounds test, so the first call lands on row
                // 0.
                cursor++;
                return cursor < nRows;
            }

            public void Reset() {
                cursor = -1;
            }
        }	//ExcelRowEnumerator INNER CLASS
        #endregion
    }	//ExcelDataReference CLASS
}	//namespace
