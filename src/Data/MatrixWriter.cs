using System;
using System.Collections.Generic;
using System.IO;

namespace Data
{
    /// <summary>
    /// Writes a zone matrix file that Matrix reads back. Layout, little-endian:
    ///   int32 zone count, int32 core count,
    ///   each core name as a length-prefixed UTF-8 string (BinaryWriter.Write(string)),
    ///   then for each core in name order, for each zone 1 to zones, one row of zones doubles.
    /// The file is made full size at once, so rows never written read back as zeros.
    /// </summary>
    public class MatrixWriter : IDisposable
    {
        private FileStream stream;
        private BinaryWriter writer;
        private long dataStart;

        public int NumZones { get; private set; }
        public bool IsValid { get; private set; }
        public List<string> MatrixNames { get; private set; }

        public MatrixWriter(string fileName, int zones, int nCores, string[] coreNames)
        {
            NumZones = zones;
            MatrixNames = new List<string>(coreNames);
            if (zones < 1 || nCores != coreNames.Length)
            {
                return;
            }
            try
            {
                stream = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            }
            catch (IOException)
            {
                return;
            }
            catch (UnauthorizedAccessException)
            {
                return;
            }
            writer = new BinaryWriter(stream);
            writer.Write(zones);
            writer.Write(nCores);
            foreach (string coreName in coreNames)
            {
                writer.Write(coreName);
            }
            dataStart = stream.Position;
            stream.SetLength(dataStart + 8L * nCores * zones * zones);
            IsValid = true;
        }

        /// <summary>
        /// Writes the row of the named core for a zone numbered from 1; values holds one value per
        /// zone.
        /// </summary>
        public void SetRow(string coreName, int zone, double[] values)
        {
            int core = MatrixNames.IndexOf(coreName);
            if (core == -1 || zone < 1 || zone > NumZones || values.Length != NumZones)
            {
                throw new ArgumentException(string.Format("No row of {0} values for core '{1}', zone {2} in this matrix", NumZones, coreName, zone));
            }
            stream.Seek(dataStart + 8L * NumZones * ((long)core * NumZones + zone - 1), SeekOrigin.Begin);
            foreach (double value in values)
            {
                writer.Write(value);
            }
        }

        public void Dispose()
        {
            if (writer != null)
            {
                writer.Dispose();
                writer = null;
            }
        }
    }
}
