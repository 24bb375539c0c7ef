// Stand-in for the FastDBF library (namespace SocialExplorer.IO.FastDBF), which no package
// registry here serves: only the members ModelFramework calls, over real dBase III-style files.
namespace SocialExplorer.IO.FastDBF
{
    /// <summary>
    /// One column of a table. Character is left-aligned text, Number right-aligned ASCII digits
    /// with DecimalCount decimals, Integer a 4-byte binary integer.
    /// </summary>
    public class DbfColumn
    {
        /// <summary>
        /// The numbers are fixed: DbfDataReference casts its own column types to and from them.
        /// </summary>
        public enum DbfColumnType
        {
            Character = 0,
            Number = 1,
            Integer = 6
        }

        public string Name { get; private set; }
        public DbfColumnType ColumnType { get; private set; }
        public int Length { get; private set; }
        public int DecimalCount { get; private set; }

        /// <summary>
        /// Offset of the field within a record, after the one-byte deletion flag; set by DbfHeader.
        /// </summary>
        internal int DataAddress { get; set; }

        public DbfColumn(string name, DbfColumnType type, int length, int decimalCount)
        {
            Name = name;
            ColumnType = type;
            Length = type == DbfColumnType.Integer ? 4 : length;
            DecimalCount = type == DbfColumnType.Number ? decimalCount : 0;
        }

        internal char TypeCode
        {
            get { return ColumnType == DbfColumnType.Number ? 'N' : ColumnType == DbfColumnType.Integer ? 'I' : 'C'; }
        }

        internal static DbfColumnType TypeFromCode(char code)
        {
            return code == 'N' || code == 'F' ? DbfColumnType.Number : code == 'I' ? DbfColumnType.Integer : DbfColumnType.Character;
        }
    }
}
