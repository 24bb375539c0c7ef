using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Newtonsoft.Json.Linq;

namespace ModelFramework
{
    /// <summary>
    /// As the name states, this represents a data stored in a delimited file.  The easiest of the 
    /// three formats to write (as opposed to the structure of MatrixMemory and MatrixFile), a 
    /// comma-separated-value file (csv) is the first of three file formats that a data reference 
    /// can support.
    /// </summary>
    public class DelimitedDataReference : IDataReference, System.Collections.IEnumerable, IOutputDataReference
    {
        /// <summary>
        /// Only consulted when reading input; output files always begin with the header row queued
        /// by the constructor instead.
        /// </summary>
        private bool hasHeader;
        private List<object> data;

        /// <summary>
        /// Read-Only list of parameters to be output in the header row. <see name="IsOutput">IsOutput</see>
        /// </summary>
        public List<KeyValuePair<string, string>> Parameters { get; protected set; }

        /// <summary>
        /// Filename to be written to as output. <see name="IsOutput">IsOutput</see>
        /// </summary>
        public string Filename { get; protected set; }
        /// <summary>
        /// Delimiter character, or string, used to seperate the data columns within a single 
        /// data row. <see name="IsOutput">IsOutput</see>
        /// </summary>
        public string Delimiter { get; protected set; }
        /// <summary>
        /// Array of column header names used to write to the header row. <see name="IsOutput">IsOutput</see>
        /// </summary>
        public string[] Header { get; protected set; }

        /// <summary>
        /// Constructs a delimited data reference from a dictionary (obtained from JSON deserialization of the
        /// configuration file's modelRuntime.dataReferences collection), defaulting to comma-seperated-value (CSV)
        /// output.
        /// </summary>
        /// <param name="dataReference">The configuration (as a Dictionary) containing enough information to 
        /// determine what the header row, data columns, and data-delimiter are.</param>
        public DelimitedDataReference(Dictionary<string, object> dataReference)
            : this(dataReference, ",")
        {
        }
        /// <summary>
        /// Constructs a delimited data reference from a dictionary (obtained from JSON deserialization of the
        /// configuration file's modelRuntime.dataReferences collection), optionally specifying the delimiter.
        /// to use (defaults to a comma for a csv).
        /// </summary>
        /// <param name="dataReference">The configuration, as a Dictionary, containing enough information to 
        /// determine what the header row, data columns, and data-delimiter are.</param>
        /// <param name="delimiter">A string to be used to seperate the data columns in the data section.</param>
        public DelimitedDataReference(Dictionary<string, object> dataReference, string delimiter)
        {
            // "hasHeader" and "isOutput" are parsed from their text, so a JSON boolean or a quoted
            // string both work.
            Name = dataReference["name"] as string;
            Filename = dataReference["filename"] as string;
            data = new List<object>();
            Delimiter = delimiter;
            hasHeader = false;
            if (dataReference.ContainsKey("hasHeader"))
                hasHeader = Boolean.Parse(dataReference["hasHeader"].ToString());

            IsOutput = false;
            if (dataReference.ContainsKey("isOutput"))
                IsOutput = Boolean.Parse(dataReference["isOutput"].ToString());

            if (IsOutput)
            {
                // Each parameter is a two-element array; element 0 is the key and element 1
                // becomes the header text, so ["zone","ZoneId"] writes "ZoneId" as the column
                // heading.
                JArray configParams = dataReference["parameters"] as JArray;
                Parameters = new List<KeyValuePair<string, string>>(configParams.Count);
                Header = new string[configParams.Count];
                int idx = 0;

                foreach (JArray param in configParams)
                {
                    var kvp = new KeyValuePair<string, string>(param[0].ToString(), param[1].ToString());
                    Parameters.Add(kvp);
                    Header[idx++] = kvp.Value;
                }

                // The header is queued as the first data row, so SaveData writes it before any
                // rows added later and the returned count includes it.
                AddData(Header);
            }
            else
            {
                // Input files are read whole at construction; a missing file throws here rather
                // than on first use.
                List<string> lines = new List<string>(System.IO.File.ReadAllLines(Filename));

                if (hasHeader)
                {
                    // Split treats every character of Delimiter as a separator, so a delimiter of
                    // ", " splits on both comma and space; quoted fields are not recognised on
                    // read.
                    Header = lines[0].Split(Delimiter.ToCharArray());
                    lines.RemoveAt(0);
                }

                // Replaces the list created above, so input rows are string[] values, one per
                // line, with the header line already removed.
                data = new List<object>(lines.Count);
                foreach (string row in lines)
                    data.Add(row.Split(Delimiter.ToCharArray()));
            }
        }

        /// <summary>
        /// The name given to this data reference.  This is both a key used in the configuration file to
        /// refer to this data reference and the data object in the configuration file is loaded from
        /// ("hasConfig" tag).
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// Not implemented.
        /// </summary>
        public int SuggestedChunkSize { get; set; }
        /// <summary>
        /// Not implemented.
        /// </summary>
        public IList<string> DataNames { get; set; }
        /// <summary>
        /// Not implemented.
        /// </summary>
        public IList<int> DataTypes { get; set; }
        /// <summary>
        /// Identifies whether or not this data reference is input-only (therefore, a file to read
        /// data in from), or if it is an output-only (a file to write log data out to).
        /// </summary>
        public bool IsOutput { get; set; }

        /// <summary>
        /// An IList of the data loaded, where each row of the data is stored in an array of string[]
        /// split by the character set identified in the Ctor.
        /// </summary>
        public System.Collections.IList AllData
        {
            get 
            {
                return data;
            }
            set
            {
                 // Copies into the existing list rather than replacing it, so an enumerator
                 // obtained earlier sees the new rows.
                 data.Clear();
                 foreach (object o in value)
                     data.Add(o);
            }
        }

        /// <summary>
        /// Returns a list of the data loaded, where each row of the data is stored in an array
        /// of string[] split by the character set identified in the Ctor.
        /// </summary>
        /// <returns>An IList of the data loaded.</returns>
        public System.Collections.IEnumerator GetEnumerator()
        {
            return data.GetEnumerator();
        }
        /// <summary>
        /// Saves the collected data to file specified in the Ctor using the delimiting object also
        /// identified in the Ctor.
        /// </summary>
        /// <returns>The currently assigned number of rows that were saved.</returns>
        public int SaveData()
        {
            // Overwrites the file each call (append is false), so repeated saves rewrite every
            // collected row.
            StreamWriter writer = new StreamWriter(Filename, false);
            foreach (object line in data)
            {
                // Rows that are not object[] are written with ToString(). A string[] row, such as
                // an input row or the header, is an object[] too, so it is written field by field.
                var arr = line as object[];
                if (arr == null)
                    writer.WriteLine(line.ToString());
                else if (arr.Length > 0)
                {
                    for (int i = 0; i < arr.Length; i++)
                    {
                        if (i > 0)
                            writer.Write(Delimiter);

                        // Only string fields containing the delimiter are quoted; embedded quote
                        // characters are not escaped.
                        if (arr[i] is string && arr[i].ToString().Contains(Delimiter))
                            writer.Write('"' + arr[i].ToString() + '"');
                        else
                            writer.Write(arr[i]);
                    }

                    // Empty object[] rows produce no line at all, not a blank line.
                    writer.WriteLine();
                }

            }

            writer.Flush();
            writer.Close();

            // Returns the count of all held rows, including the header row for outputs and any
            // empty rows that wrote nothing.
            return data.Count;
        }

        public void AddData(object o)
        {
            data.Add(o);
        }
    }
}
