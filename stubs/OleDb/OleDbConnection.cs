// Stand-in for the Windows-only OLE DB Excel provider (namespace System.Data.OleDb) that
// ExcelDataReference connects to: only the members it calls; MiniExcel reads the workbook.
using System.IO;

namespace System.Data.OleDb
{
    public class OleDbConnection : IDisposable
    {
        public string ConnectionString { get; set; }

        internal string Workbook
        {
            get { return new OleDbConnectionStringBuilder(ConnectionString).DataSource; }
        }

        /// <summary>
        /// Throws when the Data Source workbook does not exist.
        /// </summary>
        public void Open()
        {
            if (!File.Exists(Workbook))
            {
                throw new FileNotFoundException("The workbook named as Data Source does not exist", Workbook);
            }
        }

        public void Dispose()
        {
        }
    }
}
