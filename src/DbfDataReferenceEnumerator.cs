using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using SocialExplorer.IO.FastDBF;
using Utils;
using System.Reflection;

namespace ModelFramework
{
    /// <summary>
    /// Enumerator for DbfData readonly reference gives client applications access to underlying dbf data through a 
    /// recordset like api. ** In the ctor, this enumerator class initializes a dbf DbfRecord object to an initial
    /// state. The state thereafter reflects the dbf record data read into the dbfrecord; client is assumed to make
    /// no modification to the data, there isn't an underlying persistence mechanism issue in reading the data. **
    /// 
    /// -The enumerator is mostly a recordset-like wrapper to loading fields from the dbf record into the array
    /// returned as the value of Current.
    /// -Enumerator wraps the dbf api got creating a new instance of the record and opening the table, mapping the fields from
    ///  the open dbf to the table and 'walking' the dbf record fields into the elements of the row object returned
    ///  by Current.
    ///  
    ///  --Current and MoveNext() work together: MoveNext is called which reads a new row into the dbfrecord, and Current
    ///  parses the fields into the object[] which it returns to the client.
    /// </summary>    
    public class DbfDataReferenceEnumerator : IEnumerator, IDisposable {

        #region Logger 
        static readonly log4net.ILog log = log4net.LogManager.GetLogger( MethodBase.GetCurrentMethod().DeclaringType );

        #endregion
        #region Local Members

        private DbfFile dbfFile;
        private List<string> Header;
        private List<int> offsetsIntoDbfRow;
        private int colCount;
        private DbfRecord rec;
        private string dataReferenceName;
        private int nRecordsRead;
        /// <summary>
        /// The count is compared with ==, so a limit of 0 ends reading before the first record;
        /// this covers an empty table.
        /// </summary>
        private long maxRecords = long.MaxValue;
        #endregion

        #region Ctor

        /// <summary>
        /// The dataName parameter enumerator must correspond to the names of the dbf columns used in this dataRef.
        /// </summary>
        /// <param name="dataReferenceName"></param>
        /// <param name="filename"></param>
        /// <param name="dataNames"></param>
        /// <param name="maxRecords"></param>
        [SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes" )]
        public DbfDataReferenceEnumerator(string dataReferenceName, string filename, IList<string> dataNames, long maxRecords) {
            this.dataReferenceName = dataReferenceName;
            dbfFile = new DbfFile();
            // The file is opened before the try block, so if Open throws there is nothing to
            // close. Failures after opening close the file before throwing.
            dbfFile.Open(filename, System.IO.FileMode.Open);
            this.maxRecords = maxRecords;
            nRecordsRead = 0;

            try {
                DbfHeader header = dbfFile.Header;
                rec = new DbfRecord(header);
                Header = GetDBFColumnNamesFromFile(header);
                offsetsIntoDbfRow = MapOffsetsFromDbfToDataColumns(Header, dataNames);
                colCount = offsetsIntoDbfRow.Count;
            } catch ( Exception err ) {
                dbfFile.Close( );
                var msg = String.Format( "DbfDataReferenceEnumerator: error processing column info{0}", err.Message );
                log.Error( msg );
                throw new ModelFrameworkException( ModelFrameworkException.Subtype.Other, msg );
            }
        }
        #endregion

        /// <summary>
        /// Pull the names out of a file header and return them as a collection
        /// </summary>
        /// <param name="header">Dbf file column data</param>
        /// <returns></returns>
        private List<string> GetDBFColumnNamesFromFile(DbfHeader header) {
            int nCols = header.ColumnCount;
            List<string> columnNames = new List<string>( nCols );
            for ( int i = 0; i < nCols; ++i ) {
                columnNames.Add( header[i].Name );
            }
            return columnNames;
        }

        /// <summary>
        /// validate that each element of dataNames is contained in the headers, and map the
        /// position of that element to an offset into a dbf record that is equal to the position of the 
        /// corresponding data column; generates an error if any dataNames are not found in the file.
        /// </summary>
        /// <param name="dbfColumnNames">Names of the columns in the Dbf table</param>
        /// <param name="dataColumnNames">Names requested by the client code (typically from the model manager config file</param>
        /// <returns></returns>
        [SuppressMessage( "Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity" )]
        private List<int> MapOffsetsFromDbfToDataColumns(List<string> dbfColumnNames, IList<string> dataColumnNames) {
            List<int> offsetsIntoDbfRow = new List<int>(dataColumnNames.Count);
            List<string> notFound = new List<string>();
            foreach ( string name in dataColumnNames ) {
                // The names are matched ignoring case. The result is one offset per requested
                // name, in the order requested, which sets the order of columns in each row
                // returned by Current.
                int nameOffset = dbfColumnNames.FindIndex( x => x.ToUpper() == name.ToUpper() ); 
                if ( nameOffset == -1 ) {
                    notFound.Add( name );
                    continue;
                }
                offsetsIntoDbfRow.Add( nameOffset );
            }

            // Every missing name is collected first, so one exception lists all of them together
            // with the columns the file actually has.
            if ( notFound.Count > 0 ) {
                throw new ModelFrameworkException( ModelFrameworkException.Subtype.Other, 
                    string.Format( "DBF DataReference '{0}': columns collection specifies {1} not found in the dbf file: \n{2}.\n The DBF columns are:\n{3}.",
                        dataReferenceName, notFound.Count > 1 ? "columns which were" : "a column which was", string.Join(", ", notFound.ToArray()), string.Join(", ", dbfColumnNames.ToArray())));
            }
            return offsetsIntoDbfRow;
        }

        #region IEnumerator implementation
        public object Current {
            get {
                // Before the first MoveNext, or after reaching the limit, there is no current
                // record.
                if ( nRecordsRead == 0 ) return null;

                // A new array is made on every read, so rows already handed out are not
                // overwritten by later records.
                object[] dataFromDbfForCurrentRecord = new object[colCount];
                for ( int i = 0; i < colCount; ++i ) {
                    var datastring = rec[offsetsIntoDbfRow[i]];    //get a string out of the dbfRecord
                    var recordMetadata = rec.Column( offsetsIntoDbfRow[i] );

                    int theInt;
                    long theLong;
                    switch ( recordMetadata.ColumnType ) {
                        case DbfColumn.DbfColumnType.Number:
                            if ( recordMetadata.DecimalCount == 0 ) {
                                // Whole numbers become int when they fit and long when they do
                                // not. Values that parse as neither, for example blanks, are left
                                // null.
                                if ( Int32.TryParse( datastring, out theInt ) ) { 
                                    dataFromDbfForCurrentRecord[i] = theInt; 
                                    continue; 
                                } 
                                if ( Int64.TryParse( datastring, out theLong ) ) { 
                                    dataFromDbfForCurrentRecord[i] = theLong; 
                                    continue; 
                                } 
                                continue; //unparsable values are left null
                            }
                            double theDouble;
                            if ( Double.TryParse( datastring, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out theDouble ) ) { 
                                dataFromDbfForCurrentRecord[i] = theDouble; 
                                continue; 
                            }
                            continue;
                        case DbfColumn.DbfColumnType.Integer:
                            if ( Int32.TryParse( datastring, out theInt ) ) { 
                                dataFromDbfForCurrentRecord[i] = theInt; 
                                continue;
                            } 
                            if ( Int64.TryParse( datastring, out theLong ) ) { 
                                dataFromDbfForCurrentRecord[i] = theLong; 
                                continue; 
                            } continue;
                    }
                    // Only columns that are neither Number nor Integer arrive here; for those two
                    // types every path leaves with continue.
                    dataFromDbfForCurrentRecord[i] = datastring;      //other column types are returned as strings
                }
                return dataFromDbfForCurrentRecord;  
            }
        }


        public bool MoveNext() {
            // When the limit is reached the state goes back to zero, so a later MoveNext reads
            // again from record 0.
            if (nRecordsRead == maxRecords) {   // == used here because in the empty dbf scenario what will result is maxRows=0;
                rec.Clear();                    // and nRecordsRead is initialized to 0...
                //reset so that Current returns null, and don't read anything in
                nRecordsRead = 0;
                return false;
            }
            //retrieve bool from call to read next.
            bool worked;
            if ( nRecordsRead == 0 ) {
                // The first read seeks to record 0 explicitly; each later read follows on from the
                // one before.
                worked = dbfFile.Read( 0, rec ); //starts from record 0
            } else {
                worked = dbfFile.ReadNext( rec );
            }
            
            if (worked) {
                nRecordsRead++;
            }
            return worked;
        }

        public void Reset() { 
            // Clearing the count makes the next MoveNext seek back to record 0.
            nRecordsRead = 0;       //semantics: keep it zero based
        }

        #endregion

        public void Dispose() {
            if ( !String.IsNullOrEmpty( dbfFile.FileName ) ) {
                dbfFile.Close( );
            }
        }

    }
}
