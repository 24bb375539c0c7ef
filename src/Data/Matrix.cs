/*
 * Opens a binary zone matrix file and reads its header: the zone count, the core count and the
 * core names. The file counts as valid only when its length matches the data block those counts
 * imply. Each row read opens the file again and seeks straight to that row's offset, so no handle
 * is held between reads.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Data
{
    /// <summary>
    /// Reads a zone matrix file in the layout MatrixWriter describes. IsValid is false when the
    /// file is missing or is not such a file.
    /// </summary>
    public class Matrix
    {
        private string fileName;
        private int zones;
        /// <summary>
        /// Byte offset of the first row, just past the last core name; every row seek in the
        /// indexer is measured from here.
        /// </summary>
        private long dataStart;

        public bool IsValid { get; private set; }
        public List<string> MatrixNames { get; private set; }

        public Matrix(string fileName)
        {
            this.fileName = fileName;
            MatrixNames = new List<string>();
            if (!File.Exists(fileName))
            {
                return;
            }
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(fileName)))
                {
                    zones = reader.ReadInt32();
                    int nCores = reader.ReadInt32();
                    // A zone count below one or a negative core count returns early with IsValid
                    // false and MatrixNames empty.
                    if (zones < 1 || nCores < 0)
                    {
                        return;
                    }
                    for (int i = 0; i < nCores; i++)
                    {
                        MatrixNames.Add(reader.ReadString());
                    }
                    dataStart = reader.BaseStream.Position;
                    // For example, 2 cores over 3 zones need exactly 8 * 2 * 3 * 3 = 144 bytes
                    // after the names; a shorter or longer file is invalid.
                    IsValid = reader.BaseStream.Length == dataStart + 8L * nCores * zones * zones;
                }
            }
            catch (Exception err) when (err is IOException || err is FormatException)
            {
                IsValid = false;
            }
        }

        /// <summary>
        /// The row of the named core for a zone numbered from 1, one value per zone.
        /// </summary>
        public double[] this[string coreName, int zone]
        {
            get
            {
                int core = MatrixNames.IndexOf(coreName);
                if (!IsValid || core == -1 || zone < 1 || zone > zones)
                {
                    throw new ArgumentException(string.Format("No row for core '{0}', zone {1} in matrix {2}", coreName, zone, fileName));
                }
                var row = new double[zones];
                using (var reader = new BinaryReader(File.OpenRead(fileName)))
                {
                    // Rows run core after core, each core holding zones rows of zones doubles;
                    // with 3 zones, core 1 zone 2 starts 8 * 3 * (1 * 3 + 1) = 96 bytes past
                    // dataStart.
                    reader.BaseStream.Seek(dataStart + 8L * zones * ((long)core * zones + zone - 1), SeekOrigin.Begin);
                    for (int i = 0; i < zones; i++)
                    {
                        row[i] = reader.ReadDouble();
                    }
                }
                return row;
            }
        }
    }
}
