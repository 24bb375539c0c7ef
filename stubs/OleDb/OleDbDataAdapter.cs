// Stand-in for the Windows-only OLE DB Excel provider (namespace System.Data.OleDb) that
// ExcelDataReference connects to: only the members it calls; MiniExcel reads the workbook.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MiniExcelLibs;

namespace System.Data.OleDb
{
    /// <summary>
    /// Runs "SELECT * FROM [Sheet$]" or "SELECT col1, col2 FROM [Sheet$]" on the connection's
    /// workbook, taking the first row as the column names (HDR=YES).
    /// </summary>
    public class OleDbDataAdapter
    {
        private static readonly Regex SelectPattern = new Regex(@"^\s*SELECT\s+(.+?)\s+FROM\s+\[(.+)\$\]\s*;?\s*$", RegexOptions.IgnoreCase);

        private string selectCommandText;
        private OleDbConnection connection;

        public OleDbDataAdapter(string selectCommandText, OleDbConnection connection)
        {
            this.selectCommandText = selectCommandText;
            this.connection = connection;
        }

        /// <summary>
        /// Adds one table with the selected rows, numbers as double and text as string, and
        /// returns the row count.
        /// </summary>
        public int Fill(DataSet dataSet)
        {
            var match = SelectPattern.Match(selectCommandText ?? "");
            if (!match.Success)
            {
                throw new NotSupportedException(string.Format("Only SELECT * or SELECT columns FROM [Sheet$] is supported, not: {0}", selectCommandText));
            }
            string workbook = connection.Workbook;
            string sheet = match.Groups[2].Value;
            var sheetColumns = MiniExcel.GetColumns(workbook, useHeaderRow: true, sheetName: sheet).ToList();
            var columns = sheetColumns;
            if (match.Groups[1].Value.Trim() != "*")
            {
                columns = new List<string>();
                foreach (string requested in match.Groups[1].Value.Split(','))
                {
                    string name = requested.Trim().Trim('[', ']');
                    string found = sheetColumns.FirstOrDefault(x => string.Equals(x, name, StringComparison.OrdinalIgnoreCase));
                    if (found == null)
                    {
                        throw new ArgumentException(string.Format("Sheet {0} has no column {1}", sheet, name));
                    }
                    columns.Add(found);
                }
            }

            var table = new DataTable(sheet);
            foreach (string column in columns)
            {
                table.Columns.Add(column, typeof(object));
            }
            foreach (IDictionary<string, object> row in MiniExcel.Query(workbook, useHeaderRow: true, sheetName: sheet))
            {
                table.Rows.Add(columns.Select(column => row[column] ?? DBNull.Value).ToArray());
            }
            dataSet.Tables.Add(table);
            return table.Rows.Count;
        }
    }
}
