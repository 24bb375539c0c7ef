/*
 * Checks that data references built from single-quoted JSON configuration give the expected rows,
 * column names and output. It covers in-memory arrays, constants, grids and memory tables, column
 * lookup by name, refused configurations, column mapping from a source, delimited files, console
 * output, computed formulas, database queries and Excel workbooks. Most tests build references
 * through the statically imported CreateDataReference and CreateDataReferences helpers, then read
 * AllData, DataNames or enumerate the reference. The database test hands in the nested
 * SqlitePersist, which runs the configured query on an already open in-memory SQLite connection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Data;
using Microsoft.Data.Sqlite;
using ModelFramework.Extensions;
using Xunit;
using static ModelFramework.Tests.TestSupport;

namespace ModelFramework.Tests
{
    public class DataReferenceTests
    {
        [Fact]
        public void InMemoryReferencesComeFromConfiguration()
        {
            // Five references of different types are built from one array, and the result is
            // looked up by each entry's name.
            var refs = CreateDataReferences(@"[
                {'name':'arr','type':'array','columns':['x','y'],'data':[[1,2],[3,4.5]]},
                {'name':'k','type':'constants','columns':['a','b'],'values':[1.5,2]},
                {'name':'ki','type':'constants','dataType':'int','columns':['n'],'values':[7]},
                {'name':'grid','type':'constantsgrid','columns':['c1','c2'],'rows':['r1','r2','r3'],'values':[[1,2],[3,4],[5,6]]},
                {'name':'mem','type':'memory','dataType':'int','columns':['p','q']}]");

            // Row 1 is [3,4.5], read back as double[], so the integer 3 becomes 3.0.
            Assert.Equal(new[] { 3.0, 4.5 }, (double[])refs["arr"].AllData[1]);
            // Offsets follow the configured column order, so "y", the second column, is offset 1.
            Assert.Equal(1, refs["arr"].GetDataOffset("y"));
            Assert.Equal(new[] { 1.5, 2.0 }, (double[])refs["k"].AllData[0]);
            // With dataType 'int', constants come back as int[] instead of the default double[].
            Assert.Equal(new[] { 7 }, (int[])refs["ki"].AllData[0]);
            // A grid without a dataType casts to the double form, and Data[2] is the row named r3.
            var grid = (ConstantsGridDataReference<double>)refs["grid"];
            Assert.Equal(new[] { "r1", "r2", "r3" }, grid.RowNames);
            Assert.Equal(new[] { 5.0, 6.0 }, grid.Data[2]);

            // A memory reference has no rows until AllocateDataRows is called.
            var memory = refs["mem"];
            ((IMemoryDataReference)memory).AllocateDataRows(3);
            Assert.Equal(3, memory.AllData.Count);
            // Each allocated int row holds int.MaxValue in every one of its two columns.
            Assert.Equal(new[] { int.MaxValue, int.MaxValue }, (int[])memory.AllData[2]);
        }

        [Fact]
        public void ColumnLookupPrefersExactNameThenIgnoresCase()
        {
            var arr = CreateDataReference("{'name':'arr','type':'array','data':[[1,2,3]]}");
            // The names are set after creation, and two of them differ only by case.
            arr.DataNames = new List<string> { "Zone", "ZONE", "pop" };

            // An exact match wins, so "ZONE" gives 1 even though "Zone" at 0 would match when case
            // is ignored.
            Assert.Equal(1, arr.GetDataOffset("ZONE"));
            // "zone" has no exact match, so the first name that matches ignoring case, at offset
            // 0, is used.
            Assert.Equal(0, arr.GetDataOffset("zone"));
            Assert.Equal(2, arr.GetDataOffset("POP"));
            // An unknown name throws, and the message contains the name that was asked for.
            var missing = Assert.Throws<ModelFrameworkException>(() => arr.GetDataOffset("income"));
            Assert.Contains("income", missing.Message);
        }

        [Fact]
        public void InvalidInMemoryConfigurationsAreRefused()
        {
            // 'Zone' and 'ZONE' count as the same column, so the configuration is refused with a
            // message that starts "ConfigurationError".
            var duplicate = Assert.Throws<ModelFrameworkException>(() => CreateDataReference(
                "{'name':'k','type':'constants','columns':['Zone','pop','ZONE'],'values':[1,2,3]}"));
            Assert.StartsWith("ConfigurationError", duplicate.Message);

            // A constants reference may not be marked as output.
            Assert.Throws<ModelFrameworkException>(() => CreateDataReference(
                "{'name':'k','type':'constants','isOutput':'true','columns':['a'],'values':[1]}"));
            // One row name against two value rows is refused.
            Assert.Throws<ModelFrameworkException>(() => CreateDataReference(
                "{'name':'g','type':'constantsgrid','columns':['c1','c2'],'rows':['r1'],'values':[[1,2],[3,4]]}"));
            // A value row with three entries against two columns is refused.
            Assert.Throws<ModelFrameworkException>(() => CreateDataReference(
                "{'name':'g','type':'constantsgrid','columns':['c1','c2'],'rows':['r1','r2'],'values':[[1,2],[3,4,5]]}"));
            var factory = new DataReferenceFactory(null, new Utils.Utils(), Serializer);
            // An unknown type makes the factory return null rather than throw, even with a null
            // first argument.
            Assert.Null(factory.CreateDataReference(Serializer.Deserialize<Dictionary<string, object>>("{'name':'u','type':'unknown','columns':['a']}")));
        }

        [Fact]
        public void MappedColumnsCopyFromSourceThroughAliases()
        {
            // The destination has no dataType, so its allocated row is double[].
            var destination = CreateDataReference("{'name':'dest','type':'memory','columns':['zone','income','other']}");
            ((IMemoryDataReference)destination).AllocateDataRows(1);
            var source = CreateDataReference("{'name':'src','type':'array','columns':['HHINC','Zone'],'data':[[0,0]]}");

            // Each destination column gets a source offset. zone matches "Zone" ignoring case,
            // giving 1. income goes through the alias "hhinc" to "HHINC", giving 0. other has no
            // source, giving null.
            var map = destination.MapDestinationColumnsFromSource(source, new Dictionary<string, string> { { "income", "hhinc" } });
            Assert.Equal(new int?[] { 1, 0, null }, map);

            // The source row's string "52000" is converted to 52000.0, and the unmapped column is
            // left as NaN.
            destination.CopyMappedDataFromSource(0, map, new object[] { "52000", 7 });
            Assert.Equal(new[] { 7.0, 52000.0, double.NaN }, (double[])destination.AllData[0]);

            // An object[] row takes the source values as they are, whatever its first value holds.
            var log = CreateDataReference("{'name':'log','type':'console','queryString':'{0}','parameters':[['z','zone'],['i','income']]}");
            ((IOutputDataReference)log).AddData(new object[] { "none", null });
            // The console reference's columns are zone and income, so the map is [1,0] and row 0
            // receives 7 and then "52000".
            log.CopyMappedDataFromSource(0, log.MapDestinationColumnsFromSource(source, new Dictionary<string, string> { { "income", "hhinc" } }), new object[] { "52000", 7 });
            // Neither value is converted: 7 stays an int and "52000" stays a string.
            Assert.Equal(new object[] { 7, "52000" }, (object[])log.AllData[0]);
        }

        [Fact]
        public void DelimitedFilesAreReadAndWritten()
        {
            string folder = NewFolder();
            string input = Path.Combine(folder, "in.csv");
            File.WriteAllLines(input, new[] { "zone,pop", "1,100", "2,250" });
            // Quote makes the path fit inside the configuration string. With hasHeader set, the
            // "zone,pop" line is not returned as data.
            var reader = CreateDataReference("{'name':'in','type':'csvfile','hasHeader':true,'filename':FILE}".Replace("FILE", Quote(input)));
            // Enumerating a csvfile reference yields string[] rows with the text unconverted.
            Assert.Equal(new[] { new[] { "1", "100" }, new[] { "2", "250" } }, reader.Cast<string[]>());

            string output = Path.Combine(folder, "out.csv");
            // The second entry of each parameter pair becomes the header name in the written file.
            var writer = (IOutputDataReference)CreateDataReference(
                "{'name':'out','type':'delimited','isOutput':true,'filename':FILE,'parameters':[['zone','ZoneId'],['name','ZoneName']]}"
                .Replace("FILE", Quote(output)));
            // This value contains a comma, so it is written inside double quotes.
            writer.AddData(new object[] { 1, "North, upper" });
            writer.AddData(new object[] { 2, "South" });

            // SaveData counts three lines here, the header plus two rows.
            Assert.Equal(3, writer.SaveData());
            Assert.Equal(new[] { "ZoneId,ZoneName", "1,\"North, upper\"", "2,South" }, File.ReadAllLines(output));
        }

        [Fact]
        public void ConsoleOutputFormatsEachRow()
        {
            // queryString is a composite format string whose {0} and {1} are filled from each
            // row's values in parameter order.
            var console = (IOutputDataReference)CreateDataReference(
                "{'name':'log','type':'console','queryString':'zone {0} has {1} people','parameters':[['zone','Zone'],['pop','Pop']]}");
            console.AddData(new object[] { 1, 100 });
            console.AddData(new object[] { 2, 250 });

            // Console.Out is swapped for a StringWriter to capture the output. The finally block
            // restores it even if the assertion fails, so later tests keep the real console.
            var output = new StringWriter();
            var previous = Console.Out;
            Console.SetOut(output);
            try
            {
                // Console SaveData returns 2, the number of rows written.
                Assert.Equal(2, console.SaveData());
            }
            finally
            {
                Console.SetOut(previous);
            }
            Assert.Contains("zone 1 has 100 people" + Environment.NewLine, output.ToString());
            Assert.Contains("zone 2 has 250 people" + Environment.NewLine, output.ToString());
        }

        [Fact]
        public void ComputedColumnsEvaluateFormulasOverOtherReferences()
        {
            // Decimal constants in formulas keep their point under a comma-decimal culture.
            Dictionary<string, IDataReference> refs = null;
            // The helper runs the creation under a culture that uses a comma as the decimal
            // separator, and refs is captured by the closure. "hh:inc" names a column of reference
            // hh, and ":a" names an earlier column of the same computed reference.
            WithCommaDecimalCulture(() => refs = CreateDataReferences(@"[
                {'name':'hh','type':'array','columns':['inc','size'],'data':[[0,0]]},
                {'name':'calc','type':'computed','parameters':[['a','hh:inc + 1'],['b',':a * hh:size'],
                    ['rich','hh:inc >= 50'],['poor','hh:inc < 50'],['both',':rich and :poor'],['either',':rich or :poor']]},
                {'name':'calc2','type':'computed','parameters':[['half','hh:size / 2'],['same','hh:size == 3'],['tenth','hh:size * 0.1']]}]"));
            var calc = (ComputedDataReference)refs["calc"];
            var calc2 = (ComputedDataReference)refs["calc2"];
            // Household values are inc = 60 and size = 3.
            var household = new object[] { 60, 3 };

            // Source values are loaded with UpdateFromDataReference before ComputeColumns
            // evaluates the formulas.
            calc.UpdateFromDataReference(refs["hh"], household);
            calc.ComputeColumns();
            calc2.UpdateFromDataReference(refs["hh"], household);
            calc2.ComputeColumns();

            // Worked values: a = 60+1 = 61, b = 61*3 = 183, rich = 60>=50 = 1, poor = 0, both = 1
            // and 0 = 0, either = 1. Comparisons and logic yield 1.0 or 0.0.
            Assert.Equal(new[] { 61.0, 183.0, 1.0, 0.0, 0.0, 1.0 }, calc.Data[0]);
            // half = 3/2 = 1.5 (no integer division), same = 3==3 = 1, tenth = 3*0.1. Rounding to
            // 9 places absorbs the floating-point error in 0.3.
            Assert.Equal(new[] { 1.5, 1.0, 0.3 }, calc2.Data[0].Select(v => Math.Round(v, 9)));
        }

        [Fact]
        public void BadFormulasAreConfigurationErrors()
        {
            // Each of these formulas must be refused when the reference is created, not later when
            // columns are computed.
            foreach (var formula in new[] { "hh:inc ^ 2", "income + 1", "1 + many" })
            {
                var error = Assert.Throws<ModelFrameworkException>(() => CreateDataReference(
                    "{'name':'c','type':'computed','parameters':[['x','" + formula + "']]}"));
                Assert.StartsWith("ConfigurationError", error.Message);
            }
        }

        [Fact]
        public void DatabaseQueryRowsComeThroughTheHandedInPersistence()
        {
            // A second connection to ":memory:" would open a separate, empty database. The rows
            // can only arrive through the SqlitePersist that wraps this open connection.
            using (var connection = new SqliteConnection("Data Source=:memory:"))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    // Zone 2 is inserted first, so the ORDER BY in the reference's query is really
                    // exercised.
                    command.CommandText = "CREATE TABLE zones (zone INTEGER, pop REAL); INSERT INTO zones VALUES ($z1, $p1), ($z2, $p2);";
                    command.Parameters.AddWithValue("$z1", 2);
                    command.Parameters.AddWithValue("$p1", 250.0);
                    command.Parameters.AddWithValue("$z2", 1);
                    command.Parameters.AddWithValue("$p2", 100.5);
                    command.ExecuteNonQuery();
                }
                var zones = CreateDataReference(
                    "{'name':'zones','type':'db','connectionString':'Data Source=:memory:','queryString':'SELECT zone, pop FROM zones ORDER BY zone','columns':['ZONE','POP']}",
                    new SqlitePersist(connection));

                // DataNames come from the configured 'columns', not from the SQL column names.
                Assert.Equal(new[] { "ZONE", "POP" }, zones.DataNames);
                // SQLite returns INTEGER values as long and REAL values as double.
                var expected = new[] { new object[] { 1L, 100.5 }, new object[] { 2L, 250.0 } };
                Assert.Equal(expected, zones.AllData.Cast<object[]>());
                // Enumerating twice checks that a second pass yields the same rows as the first.
                for (int pass = 0; pass < 2; pass++)
                {
                    var rows = new List<object[]>();
                    foreach (object[] row in zones)
                        rows.Add(row);
                    Assert.Equal(expected, rows);
                }
            }
        }

        [Fact]
        public void ExcelWorkbookRowsLoadWithUpperCasedNames()
        {
            string book = Path.Combine(NewFolder(), "zones.xlsx");
            // MiniExcel writes the dictionaries as rows under a header of Zone and Name.
            MiniExcelLibs.MiniExcel.SaveAs(book, new[]
            {
                new Dictionary<string, object> { { "Zone", 1 }, { "Name", "North" } },
                new Dictionary<string, object> { { "Zone", 2 }, { "Name", "South" } },
            });
            var excel = CreateDataReference("{'name':'x','type':'excel','filename':FILE,'queryString':'SELECT * FROM [Sheet1$]'}".Replace("FILE", Quote(book)));

            // Numbers come back from the workbook as double.
            var expected = new[] { new object[] { 1.0, "North" }, new object[] { 2.0, "South" } };
            Assert.Equal(expected, excel.AllData.Cast<object[]>());
            // Column names are returned upper-cased.
            Assert.Equal(new[] { "ZONE", "NAME" }, excel.DataNames);
            Assert.Equal(expected, excel.Cast<object[]>());

            // Creating a reference to a missing workbook does not throw. The failure shows up only
            // when AllData is read.
            var missing = CreateDataReference("{'name':'y','type':'excel','filename':FILE,'queryString':'SELECT * FROM [Sheet1$]'}"
                .Replace("FILE", Quote(book + ".missing")));
            Assert.ThrowsAny<Exception>(() => missing.AllData);
        }

        /// <summary>
        /// Runs the statement's SQL, handed in as the parameter, on SQLite and returns each row as
        /// object[].
        /// </summary>
        private class SqlitePersist : IDBPersist
        {
            private readonly SqliteConnection connection;

            public SqlitePersist(SqliteConnection connection)
            {
                this.connection = connection;
            }

            /// <summary>
            /// statementName is ignored, and the parameter's ToString() is run as SQL. Each row is
            /// an object[] cast to TResult, so TResult must accept an object[] or the cast throws
            /// InvalidCastException.
            /// </summary>
            public IList<TResult> SelectList<TParam, TResult>(string statementName, TParam parameter)
            {
                var rows = new List<TResult>();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = parameter.ToString();
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            var row = new object[reader.FieldCount];
                            // GetValues fills the array with the row's column values in query
                            // order.
                            reader.GetValues(row);
                            rows.Add((TResult)(object)row);
                        }
                    }
                }
                return rows;
            }
        }
    }
}
