// Stand-in for the FastDBF library (namespace SocialExplorer.IO.FastDBF), which no package
// registry here serves: only the members ModelFramework calls, over real dBase III-style files.
using System;
using System.Globalization;
using System.Text;

namespace SocialExplorer.IO.FastDBF
{
    /// <summary>
    /// One fixed-width record laid out by a header: a one-byte deletion flag, then every field. A
    /// field that is not set keeps its value, also across writes.
    /// </summary>
    public class DbfRecord
    {
        private DbfHeader header;

        internal byte[] Data { get; private set; }

        /// <summary>
        /// When true, a Number value wider than its column loses the decimals beyond the column's
        /// DecimalCount; a value that still does not fit throws DbfDataTruncateException.
        /// </summary>
        public bool AllowDecimalTruncate { get; set; }

        public DbfRecord(DbfHeader header)
        {
            this.header = header;
            Data = new byte[header.RecordLength];
            Clear();
        }

        public DbfColumn Column(int index)
        {
            return header[index];
        }

        /// <summary>
        /// Blanks every field: spaces for text and numbers, zero for Integer fields.
        /// </summary>
        public void Clear()
        {
            for (int i = 0; i < Data.Length; i++)
            {
                Data[i] = (byte)' ';
            }
            for (int i = 0; i < header.ColumnCount; i++)
            {
                if (header[i].ColumnType == DbfColumn.DbfColumnType.Integer)
                {
                    Array.Clear(Data, header[i].DataAddress, 4);
                }
            }
        }

        /// <summary>
        /// Gets the field's text without its padding; sets the field from text.
        /// </summary>
        public string this[int index]
        {
            get
            {
                var column = header[index];
                if (column.ColumnType == DbfColumn.DbfColumnType.Integer)
                {
                    return BitConverter.ToInt32(Data, column.DataAddress).ToString(CultureInfo.InvariantCulture);
                }
                string text = Encoding.Latin1.GetString(Data, column.DataAddress, column.Length);
                return column.ColumnType == DbfColumn.DbfColumnType.Number ? text.Trim(' ', '\0') : text.TrimEnd(' ', '\0');
            }
            set
            {
                var column = header[index];
                if (column.ColumnType == DbfColumn.DbfColumnType.Integer)
                {
                    int number;
                    if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                    {
                        throw new DbfDataTruncateException(string.Format("Value '{0}' does not fit the 4-byte Integer column {1}", value, column.Name));
                    }
                    BitConverter.GetBytes(number).CopyTo(Data, column.DataAddress);
                    return;
                }

                string text = value;
                int point = text.IndexOf('.');
                if (column.ColumnType == DbfColumn.DbfColumnType.Number && AllowDecimalTruncate
                    && text.Length > column.Length && point != -1)
                {
                    text = text.Substring(0, column.DecimalCount == 0 ? point : Math.Min(text.Length, point + 1 + column.DecimalCount));
                }
                if (text.Length > column.Length)
                {
                    throw new DbfDataTruncateException(string.Format("Value '{0}' is wider than the {1} characters of column {2}", value, column.Length, column.Name));
                }
                text = column.ColumnType == DbfColumn.DbfColumnType.Number ? text.PadLeft(column.Length) : text.PadRight(column.Length);
                Encoding.Latin1.GetBytes(text, 0, text.Length, Data, column.DataAddress);
            }
        }
    }
}
