/*
 * Exposes a Data.MatrixWriter as a data reference whose indexers write rows, either to the current
 * core or to a named core. The constructor validates the writer and the requested core names
 * before the object can be used. It collects every problem found and throws one exception listing
 * them all. Dispose passes straight to the writer.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ModelFramework
{

    public class MatrixWriterDataReference :  MatrixDataReference, IDisposable {

        #region Public Members

        protected Data.MatrixWriter theWriter;

        public int NumZones { get { return theWriter.NumZones; } }

        /// <summary>
        /// Writes a row of the current core
        /// </summary>
        /// <param name="rowIndex"></param>
        public double [] this [int rowIndex]

        {
            set { theWriter.SetRow( currentCore, rowIndex, value ); }
        }

        /// <summary>
        /// Writes a row of the named core
        /// </summary>
        /// <param name="coreName"></param>
        /// <param name="rowIndex"></param>
        public double[] this[string coreName, int rowIndex] {
            // The name goes through CheckCoreName before any row is handed to the writer.
            set { CheckCoreName( coreName );
            theWriter.SetRow( coreName, rowIndex, value ); }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Validates the writer and the requested core names
        /// </summary>
        /// <param name="name">Name of the data reference</param>
        /// <param name="coreNames">Names of cores on matrix</param>
        /// <param name="writer">matrix file IO object that does the work</param>
        public MatrixWriterDataReference(string name, List<string> coreNames, Data.MatrixWriter writer, double? startTime, double? endTime, bool isHighwayTimeSpanMatrix) 
            : base( name, coreNames, startTime, endTime, isHighwayTimeSpanMatrix ) {
            // The writer is stored before validation runs.
            theWriter = writer;
            List<string> problems = new List<string>();
            // A null writer stops the remaining checks, because both IsValid and MatrixNames need
            // an instance.
            if ( null == theWriter ) {
                problems.Add( "parameter theMatrix cannot be null" );
            } else if (!theWriter.IsValid) {
                problems.Add( "theWriter.IsValid reports false");
            } else {
                var theCoreNames = theWriter.MatrixNames.AsReadOnly();
                // A null or empty coreNames skips the name check. IndexOf compares names exactly,
                // so case must match.
                if (null != coreNames && coreNames.Count > 0) {
                    foreach (var coreName in coreNames) {
                        var idx = theCoreNames.IndexOf(coreName);
                        if (idx == -1) problems.Add(String.Format("core name '{0}' not found in matrix file", coreName));
                    }
                }
            }
            if ( problems.Count > 0 ) {
                // A heading line is placed first, using "name missing" when name is null. For
                // example, two unknown cores produce a three-line message.
                problems.Insert( 0, String.Format( "MatrixDataReference ctor for '{0}':", ( name ?? "name missing" ) ) );
                throw new ModelFrameworkException( ModelFrameworkException.Subtype.InvalidData, String.Join( "\n", problems.ToArray() ) );
            }

        }

        /// <summary>
        /// The copy shares the same writer instance, so disposing either reference disposes the
        /// writer for both.
        /// </summary>
        public MatrixWriterDataReference( MatrixWriterDataReference matrixWriterRef )
            : this( matrixWriterRef.Name, matrixWriterRef.CoreNames.ToList(), matrixWriterRef.theWriter, 
                matrixWriterRef.StartTime, matrixWriterRef.EndTime, matrixWriterRef.IsHighwayTimeSpanMatrix ) { }

        #endregion Constructors

        #region Override functions

        /// <summary>
        /// This points the base class's core-name lookups at the writer's list.
        /// </summary>
        protected override List<string> MatrixNames { get { return theWriter.MatrixNames; } }

        #endregion

        #region IDisposable

        public void Dispose() {
            theWriter.Dispose();
        }

        #endregion

    }
}
