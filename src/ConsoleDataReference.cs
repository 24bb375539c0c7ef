/*
 * Collects output rows in memory and prints them to the console using a configured format string.
 * The constructor reads the name, format string and parameter pairs from a configuration
 * dictionary. Rows arrive through AddData or the AllData setter, and SaveData prints them and
 * returns how many there were.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Collections;

namespace ModelFramework
{
    public class ConsoleDataReference : IDataReference, IEnumerable, IOutputDataReference
    {
        private string queryString;
        private List<object> outputData;

        public List<KeyValuePair<string, string>> Parameters { get; protected set; }

        public ConsoleDataReference(Dictionary<string, object> dataReference)
        {
            Name = dataReference["name"] as string;
            queryString = dataReference["queryString"] as string;
            JArray parametersToken = dataReference["parameters"] as JArray;
            Parameters = new List<KeyValuePair<string, string>>(parametersToken.Count);
            foreach (object o in parametersToken)
            {
                JArray jArray = o as JArray;
                // Each parameter is a two-element JSON array, so ["a","x"] becomes the pair
                // ("a","x"). DataNames exposes only the second element, "x".
                var serializedMember = new KeyValuePair<string, string>(jArray[0].ToString(), jArray[1].ToString());
                Parameters.Add(serializedMember);
            }
            outputData = new List<object>();
            // Set unconditionally: this reference never reads input.
            IsOutput = true;
        }
        public string Name { get; set; }

        public int SuggestedChunkSize { get; set; }

        public IList<string> DataNames
        {
            get
            {
                // A new list is built on each call, so editing the returned list leaves Parameters
                // unchanged.
                var dataNames = new List<string>(Parameters.Count);
                foreach (var item in Parameters)
                {
                    dataNames.Add(item.Value);
                }
                return dataNames;
            }

            set
            {
                throw new NotSupportedException("Data Names are created in ConsoleDataReference ctor");
            }
        }

        public IList<int> DataTypes { get; set; }
        public bool IsOutput { get; set; }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return outputData.GetEnumerator();
        }

        public IList AllData
        {
            get
            {
                return outputData;
            }

            set
            {
                // Clearing first makes assignment replace the rows rather than append to them.
                outputData.Clear();
                foreach (object o in value)
                {
                    outputData.Add(o);
                }
            }
        }

        public int SaveData()
        {
            foreach (object[] row in outputData)
            {
                // The row supplies the format arguments, so "{0} = {1}" with row {"a", 3} prints
                // "a = 3". Each row must be an object[], or the foreach cast throws.
                Console.WriteLine(queryString, row);
            }
            return outputData.Count;
        }

        public void AddData(object o)
        {
            outputData.Add(o);
        }
    }
}
