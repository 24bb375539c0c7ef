// Stand-in for the Windows-only OLE DB Excel provider (namespace System.Data.OleDb) that
// ExcelDataReference connects to: only the members it calls; MiniExcel reads the workbook.
using System.Data.Common;

namespace System.Data.OleDb
{
    public class OleDbConnectionStringBuilder : DbConnectionStringBuilder
    {
        public OleDbConnectionStringBuilder(string connectionString)
        {
            ConnectionString = connectionString;
        }

        /// <summary>
        /// The "Data Source" entry: the workbook's path.
        /// </summary>
        public string DataSource
        {
            get { return TryGetValue("Data Source", out object value) ? (string)value : null; }
            set { this["Data Source"] = value; }
        }
    }
}
