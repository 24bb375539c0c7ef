/*
 * Holds a table of doubles read from a configuration dictionary. The "name" entry becomes Name.
 * The "data" entry, which must be a Json.NET JArray of row arrays, is copied into a jagged array.
 * Enumeration yields the rows of that array, and AllData exposes the same array.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace ModelFramework
{
    public class ArrayDataReference: IDataReference, IEnumerable
    {
        #region Constructors
        public ArrayDataReference(Dictionary<string, object> dataReference)
        {
            this.Name = dataReference["name"] as string;
            
            this.data = ConvertJsonDataToTwoDArray(dataReference["data"]);
        }
        #endregion

        private double[][] ConvertJsonDataToTwoDArray(object data)
        {
            if(!(data is JArray))
            {
                throw new ArgumentException(String.Format("Expected a Json.linq.Jarray, got {0}", data.GetType()));
            }

            int nRows = (data as JArray).Count;
            // The column count is taken from row 0 only, so every row is read at that width; e.g.
            // [[1,2],[3,4],[5,6]] gives 3 rows of 2 doubles.
            int nColumns = ((data as JArray)[0] as JArray).Count;
            
            double[][] destination = new double[nRows][];
            
            for(int i = 0; i < nRows; i++)
            {
                destination[i] = new double[nColumns];
                
                for(int j = 0; j < nColumns ; j++)
                {
                    destination[i][j] = (data as JArray)[i][j].Value<double>();
                }
            }
            
            return destination;
        }

        public string Name { get; set; }
        public Dictionary<string, string> ConnectionParameters { get; set; }
        public int SuggestedChunkSize { get; set; }
        public IList<string> DataNames { get; set; }
        public bool IsOutput { get; set; }

        /// <summary>
        /// Underlying storage for data, available for direct access.
        /// </summary>
        public double[][] data { get; set; }

        public IEnumerator GetEnumerator()
        {
            return data.GetEnumerator();
        }

        public IList AllData
        {
            get { return this.data; }
            // The setter copies the given rows into the existing array starting at slot 0 rather
            // than replacing it, so data must already be allocated and large enough to take them.
            set { value.CopyTo(this.data, 0); }
        }
    }
}
