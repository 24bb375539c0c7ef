// Stand-in for the FastDBF library (namespace SocialExplorer.IO.FastDBF), which no package
// registry here serves: only the members ModelFramework calls, over real dBase III-style files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SocialExplorer.IO.FastDBF
{
    /// <summary>
    /// The table header: 32 bytes with the record count, header length and record length, one
    /// 32-byte descriptor per column, then the 0x0D terminator.
    /// </summary>
    public class DbfHeader
    {
        private List<DbfColumn> columns = new List<DbfColumn>();

        public int ColumnCount
        {
            get { return columns.Count; }
        }

        public DbfColumn this[int index]
        {
            get { return columns[index]; }
        }

        internal long RecordCount { get; set; }

        /// <summary>
        /// As read from the file; for a new table, what its columns take.
        /// </summary>
        internal int HeaderLength { get; private set; } = 33;

        /// <summary>
        /// The deletion flag plus every field.
        /// </summary>
        internal int RecordLength { get; private set; } = 1;

        public void AddColumn(DbfColumn column)
        {
            column.DataAddress = RecordLength;
            RecordLength += column.Length;
            columns.Add(column);
            HeaderLength += 32;
        }

        internal void Write(BinaryWriter writer)
        {
            var now = DateTime.Now;
            writer.Write((byte)0x03);
            writer.Write((byte)(now.Year - 1900));
            writer.Write((byte)now.Month);
            writer.Write((byte)now.Day);
            writer.Write((int)RecordCount);
            writer.Write((short)HeaderLength);
            writer.Write((short)RecordLength);
            writer.Write(new byte[20]);
            foreach (var column in columns)
            {
                var descriptor = new byte[32];
                var name = Encoding.ASCII.GetBytes(column.Name);
                Array.Copy(name, descriptor, Math.Min(11, name.Length));
                descriptor[11] = (byte)column.TypeCode;
                descriptor[16] = (byte)column.Length;
                descriptor[17] = (byte)column.DecimalCount;
                writer.Write(descriptor);
            }
            writer.Write((byte)0x0D);
        }

        internal static DbfHeader Read(BinaryReader reader)
        {
            var header = new DbfHeader();
            var fixedPart = reader.ReadBytes(32);
            if (fixedPart.Length < 32)
            {
                throw new InvalidDataException("The file is too short for a dBase header");
            }
            header.RecordCount = BitConverter.ToUInt32(fixedPart, 4);
            // Descriptors run up to the 0x0D terminator; the header may hold more bytes after it.
            for (byte first = reader.ReadByte(); first != 0x0D; first = reader.ReadByte())
            {
                var descriptor = new byte[32];
                descriptor[0] = first;
                reader.Read(descriptor, 1, 31);
                string name = Encoding.ASCII.GetString(descriptor, 0, 11).TrimEnd('\0', ' ');
                header.AddColumn(new DbfColumn(name, DbfColumn.TypeFromCode((char)descriptor[11]), descriptor[16], descriptor[17]));
            }
            header.HeaderLength = BitConverter.ToUInt16(fixedPart, 8);
            return header;
        }
    }
}
