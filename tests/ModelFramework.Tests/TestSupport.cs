using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Data;

namespace ModelFramework.Tests
{
    /// <summary>
    /// Builds data references the way a caller of the library does: JSON configuration parsed by
    /// ModelFramework.JsonSerializer, each entry handed to DataReferenceFactory, then
    /// InitializeDataReferences over the dictionary by name.
    /// </summary>
    internal static class TestSupport
    {
        public static readonly JsonSerializer Serializer = new JsonSerializer();

        public static Dictionary<string, IDataReference> CreateDataReferences(string json, IDBPersist dbPersist = null)
        {
            var factory = new DataReferenceFactory(dbPersist, new Utils.Utils(), Serializer);
            var dataReferences = new Dictionary<string, IDataReference>();
            foreach (var entry in Serializer.Deserialize<List<Dictionary<string, object>>>(json))
            {
                var dataReference = factory.CreateDataReference(entry);
                dataReferences[dataReference.Name] = dataReference;
            }
            factory.InitializeDataReferences(dataReferences);
            return dataReferences;
        }

        public static IDataReference CreateDataReference(string json, IDBPersist dbPersist = null)
        {
            foreach (var dataReference in CreateDataReferences("[" + json + "]", dbPersist).Values)
            {
                return dataReference;
            }
            return null;
        }

        private static readonly string TemporaryRoot = Path.Combine(Path.GetTempPath(), "ModelFramework.Tests." + Guid.NewGuid().ToString("N"));

        static TestSupport()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, args) =>
            {
                if (Directory.Exists(TemporaryRoot))
                {
                    Directory.Delete(TemporaryRoot, true);
                }
            };
        }

        /// <summary>
        /// A new empty folder under a temporary folder that is removed when the tests end.
        /// </summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(TemporaryRoot, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Runs the action under a culture whose decimal mark is a comma, then restores the
        /// current culture.
        /// </summary>
        public static void WithCommaDecimalCulture(Action action)
        {
            var previous = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                action();
            }
            finally
            {
                CultureInfo.CurrentCulture = previous;
            }
        }

        /// <summary>
        /// A JSON string literal for a value such as a file path.
        /// </summary>
        public static string Quote(string value)
        {
            return Newtonsoft.Json.JsonConvert.ToString(value);
        }
    }
}
