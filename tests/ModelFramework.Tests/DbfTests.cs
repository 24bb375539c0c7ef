/*
 * Checks dBase table writing and reading through DbfDataReference, and the zone-grouped readers
 * built on it: DbfDataChunker, DbfChunkCoordinator, HouseholdDataUtility and the grouping methods
 * of DbfDataReferenceEnumerator. Helpers write a table through an output reference, either with
 * explicit ColumnDefinitions or without them. They then read it back through an input reference
 * configured with columns and options such as sort, maxrecords and deferredLoad. The household and
 * person fixtures are written already sorted by zone, and the chunker tests depend on that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ModelFramework.Extensions;
using Xunit;
using static ModelFramework.DbfDataReference.ColumnDefinition;
using static ModelFramework.Tests.TestSupport;

namespace ModelFramework.Tests
{
    public class DbfTests
    {
        /// <summary>
        /// Wraps ColumnDefinition construction, with decimals defaulting to 0.
        /// </summary>
        private static DbfDataReference.ColumnDefinition Column(string name, DbfDataType type, int length, int decimals = 0)
        {
            return new DbfDataReference.ColumnDefinition(name, type, length, decimals);
        }

        private static DbfDataReference Output(string file, params string[] columns)
        {
            // Each column becomes a pair of the lower-cased name and the name itself, e.g. "ZONE"
            // gives ['zone','ZONE'].
            string parameters = string.Join(",", columns.Select(c => "['" + c.ToLower() + "','" + c + "']"));
            return (DbfDataReference)CreateDataReference(
                "{'name':'out','type':'dbffile','isOutput':'true','filename':" + Quote(file) + ",'parameters':[" + parameters + "]}");
        }

        /// <summary>
        /// Writes a table through an output DbfDataReference and SaveData(colDefs).
        /// </summary>
        private static string WriteTable(DbfDataReference.ColumnDefinition[] columns, params object[][] rows)
        {
            // Each table goes into a new folder, so tests never share a file.
            string file = System.IO.Path.Combine(NewFolder(), "table.dbf");
            var output = Output(file, columns.Select(c => c.Name).ToArray());
            foreach (var row in rows)
            {
                output.AddData(row);
            }
            // SaveData with column definitions must report one written record per row passed in.
            Assert.Equal(rows.Length, output.SaveData(columns));
            return file;
        }

        private static DbfDataReference Input(string file, string columns, string more = "")
        {
            // more is appended right after the columns array, so it must start with a comma.
            return (DbfDataReference)CreateDataReference(
                "{'name':'in','type':'dbffile','filename':" + Quote(file) + ",'columns':[" + columns + "]" + more + "}");
        }

        private static List<object[]> Rows(IEnumerable rows)
        {
            // Each enumerated row is cast to object[] so rows can be compared with Assert.Equal.
            return rows.Cast<object[]>().ToList();
        }

        private static string ZoneTable()
        {
            // The rows are written unsorted by zone (2,1,2,1). BIG holds 5000000000, which does
            // not fit in an int, and INC has 2 decimals.
            return WriteTable(
                new[] { Column("ZONE", DbfDataType.Number, 5), Column("HHID", DbfDataType.Number, 8), Column("BIG", DbfDataType.Number, 12),
                        Column("INC", DbfDataType.Number, 8, 2), Column("CNT", DbfDataType.Integer, 4), Column("NAME", DbfDataType.Character, 10) },
                new object[] { 2, 11, 5000000000L, 10.5, 3, "b" },
                new object[] { 1, 12, 7, 2.25, 1, "a" },
                new object[] { 2, 13, 8, 0.5, 4, "c" },
                new object[] { 1, 14, 9, 1.0, 2, "d" });
        }

        [Fact]
        public void TableRowsComeInConfiguredOrderAndTypes()
        {
            // A dBase number keeps its decimal point under a comma-decimal culture.
            string file = ZoneTable();
            DbfDataReference table = null;
            // Columns are requested in lower case and in an order different from the file's order.
            WithCommaDecimalCulture(() => table = Input(file, "'name','zone','big','inc','cnt'"));

            // DataNames keep the configured spelling, while matching against the file's upper-case
            // names ignores case.
            Assert.Equal(new[] { "name", "zone", "big", "inc", "cnt" }, table.DataNames);
            var rows = Rows(table);
            Assert.Equal(4, rows.Count);
            // Types depend on the column and the value. Number columns without decimals give int,
            // or long when the value is too large (5000000000L). INC with decimals gives double,
            // and the Integer column gives int.
            Assert.Equal(new object[] { "b", 2, 5000000000L, 10.5, 3 }, rows[0]);
            // BIG is 7 in this row and comes back as int, not long, because Assert.Equal on object
            // arrays would fail for 7L.
            Assert.Equal(new object[] { "a", 1, 7, 2.25, 1 }, rows[1]);
        }

        [Fact]
        public void ReadRulesSortLimitAndColumns()
        {
            string file = ZoneTable();

            // Sorting is by ZONE ascending, then HHID descending: zone 1 gives 14 then 12, and
            // zone 2 gives 13 then 11.
            var sorted = Input(file, "'ZONE','HHID'", ",'sort':['ZONE','HHID DESC']");
            Assert.Equal(new[] { "1/14", "1/12", "2/13", "2/11" }, Rows(sorted).Select(r => r[0] + "/" + r[1]));
            // maxrecords limits how many rows are loaded.
            Assert.Equal(2, Input(file, "'ZONE'", ",'maxrecords':2").AllData.Count);

            // A missing column fails creation. The message names the column and lists every file
            // column in file order.
            var missing = Assert.Throws<ModelFrameworkException>(() => Input(file, "'ZONE','INCOME'"));
            Assert.Contains("INCOME", missing.Message);
            Assert.Contains("ZONE, HHID, BIG, INC, CNT, NAME", missing.Message);
            // An input with no columns configured is refused.
            Assert.Throws<ModelFrameworkException>(() => CreateDataReference("{'name':'in','type':'dbffile','filename':" + Quote(file) + "}"));
            // deferredLoad cannot be combined with sort.
            Assert.Throws<ModelFrameworkException>(() => Input(file, "'ZONE'", ",'deferredLoad':true,'sort':['ZONE']"));
        }

        [Fact]
        public void DeferredLoadReadsTheFileOnEachEnumeration()
        {
            // With deferredLoad, nothing is loaded into AllData, and rows are read from the file
            // only during enumeration.
            var table = Input(ZoneTable(), "'HHID','ZONE','INC'", ",'deferredLoad':true");

            Assert.Empty(table.AllData);
            var expected = new[] { new object[] { 11, 2, 10.5 }, new object[] { 12, 1, 2.25 }, new object[] { 13, 2, 0.5 }, new object[] { 14, 1, 1.0 } };
            WithCommaDecimalCulture(() => Assert.Equal(expected, Rows(table)));
            // Reset after two MoveNext calls starts again from the first record.
            var enumerator = (DbfDataReferenceEnumerator)table.GetEnumerator();
            enumerator.MoveNext();
            enumerator.MoveNext();
            enumerator.Reset();
            Assert.True(enumerator.MoveNext());
            Assert.Equal(expected[0], enumerator.Current);
            enumerator.Dispose();
        }

        [Fact]
        public async Task WrittenTablesReadBack()
        {
            string folder = NewFolder();
            string legacy = System.IO.Path.Combine(folder, "legacy.dbf");
            // Without column definitions, SaveData chooses the column types, and 3.7 reads back as
            // the integer 4.
            var output = Output(legacy, "ZONE", "VALUE");
            output.AddData(new object[] { 1, 3.7 });
            output.AddData(new object[] { 2, 10 });
            Assert.Equal(2, output.SaveData());
            Assert.Equal(new[] { new object[] { 1, 4 }, new object[] { 2, 10 } }, Rows(Input(legacy, "'ZONE','VALUE'")));

            // INC keeps 2 decimals, and CNT is an Integer column 10 wide.
            var columns = new[] { Column("NAME", DbfDataType.Character, 6), Column("INC", DbfDataType.Number, 8, 2), Column("CNT", DbfDataType.Integer, 10) };
            string typed = null;
            WithCommaDecimalCulture(() => typed = WriteTable(columns, new object[] { "north", 12.346, 3 }, new object[] { "south", 7, -2 }));
            // 12.346 is stored as 12.35 at 2 decimals, 7 reads back as 7.0 because the column has
            // decimals, and -2 keeps its sign.
            Assert.Equal(new[] { new object[] { "north", 12.35, 3 }, new object[] { "south", 7.0, -2 } }, Rows(Input(typed, "'NAME','INC','CNT'")));

            string streamed = System.IO.Path.Combine(folder, "streamed.dbf");
            var writer = Output(streamed, "NAME", "INC", "CNT");
            // Streaming writes go OpenFileForWriting, then WriteRecord for each row, then
            // CloseFile, without buffering rows through AddData.
            writer.OpenFileForWriting(columns);
            writer.WriteRecord(new object[] { "east", 1.5, 9 });
            writer.WriteRecord(new object[] { "west", null, 8 });
            writer.CloseFile();
            Assert.Equal(new[] { new object[] { "east", 1.5, 9 }, new object[] { "west", 1.5, 8 } }, Rows(Input(streamed, "'NAME','INC','CNT'")));

            // Rows written at once from several threads each keep their own values.
            string shared = System.IO.Path.Combine(folder, "shared.dbf");
            var sharedWriter = Output(shared, "NAME", "INC", "CNT");
            sharedWriter.OpenFileForWriting(columns);
            // Four long-running tasks share one writer. Task t writes every fourth i starting at
            // t, so 0..19999 are each written exactly once.
            await Task.WhenAll(Enumerable.Range(0, 4).Select(t => Task.Factory.StartNew(() =>
            {
                for (int i = t; i < 20000; i += 4)
                    sharedWriter.WriteRecord(new object[] { "r" + i, i + 0.5, i });
            }, TaskCreationOptions.LongRunning)));
            sharedWriter.CloseFile();
            var rows = Rows(Input(shared, "'NAME','INC','CNT'"));
            // Sorted CNT values must be exactly 0..19999, so no record is lost or written twice.
            Assert.Equal(Enumerable.Range(0, 20000), rows.Select(r => (int)r[2]).OrderBy(x => x));
            // The NAME and INC of each row must match its own CNT, so fields from different
            // records are never mixed.
            Assert.All(rows, r => Assert.Equal(new object[] { "r" + r[2], (int)r[2] + 0.5 }, r.Take(2)));
        }

        [Fact]
        public void ValueTooWideForItsColumnIsReported()
        {
            var columns = new[] { Column("NAME", DbfDataType.Character, 3), Column("POP", DbfDataType.Number, 4) };
            // "abcdef" exceeds NAME's width of 3, and the error names the column in quotes.
            var tooLong = Assert.Throws<ModelFrameworkException>(() => WriteTable(columns, new object[] { "abcdef", 1 }));
            Assert.Contains("'NAME'", tooLong.Message);
            // 12345 needs 5 digits, which exceeds POP's width of 4.
            var tooBig = Assert.Throws<ModelFrameworkException>(() => WriteTable(columns, new object[] { "ab", 12345 }));
            Assert.Contains("'POP'", tooBig.Message);
        }

        /// <summary>
        /// Households (HHID, ZONE) in zones 1, 1, 2, 4 and persons (PERSID, HHID, ZONE) in zones
        /// 1, 2, 2, 3, each sorted by zone.
        /// </summary>
        private static DbfDataReference Households(string more = "")
        {
            // HHID is 6 wide and ZONE is 4 wide.
            string file = WriteTable(new[] { Column("HHID", DbfDataType.Number, 6), Column("ZONE", DbfDataType.Number, 4) },
                new object[] { 11, 1 }, new object[] { 12, 1 }, new object[] { 21, 2 }, new object[] { 41, 4 });
            return Input(file, "'HHID','ZONE'", more);
        }

        private static DbfDataReference Persons()
        {
            string file = WriteTable(new[] { Column("PERSID", DbfDataType.Number, 6), Column("HHID", DbfDataType.Number, 6), Column("ZONE", DbfDataType.Number, 4) },
                new object[] { 1, 11, 1 }, new object[] { 2, 21, 2 }, new object[] { 3, 21, 2 }, new object[] { 4, 31, 3 });
            return Input(file, "'PERSID','HHID','ZONE'");
        }

        private static IEnumerable<int> Column(IEnumerable<IList> rows, int column)
        {
            // Reads one field of each row as an int.
            return rows.Select(r => Convert.ToInt32(r[column]));
        }

        [Fact]
        public void ChunkerHandsOutOneZoneAtATime()
        {
            // The 1 is the offset of ZONE in the household rows (HHID, ZONE).
            var chunker = new DbfDataChunker(Households(), 1);
            var zones = new List<string>();
            List<IList> chunk;
            int? zone;
            // GetNextChunk returns false at the end and then leaves zone null.
            while (chunker.GetNextChunk(out chunk, out zone))
            {
                zones.Add(zone + ":" + string.Join(" ", Column(chunk, 0)));
            }
            // Each zone that has rows yields one chunk, and zone 3 never appears.
            Assert.Equal(new[] { "1:11 12", "2:21", "4:41" }, zones);
            Assert.Null(zone);

            var matching = new DbfDataChunker(Households(), 1);
            // Requests can skip zones: 3 has no rows and gives an empty chunk, and 4 skips past
            // zone 2.
            Assert.Equal(new[] { 11, 12 }, Column(matching.GetMatchingChunk(1), 0));
            Assert.Empty(matching.GetMatchingChunk(3));
            Assert.Equal(new[] { 41 }, Column(matching.GetMatchingChunk(4), 0));
            // Zone 2 was already passed, so asking for it now throws, which means requested zones
            // must ascend.
            Assert.Throws<ArgumentOutOfRangeException>(() => matching.GetMatchingChunk(2));
            matching.Dispose();
        }

        [Fact]
        public void CoordinatorMergesZonesOfTwoChunkers()
        {
            // Zone is column 1 of household rows and column 2 of person rows. Each call hands out
            // the lowest zone left in either table, with an empty list on the side that has no
            // rows for it.
            var coordinator = new DbfChunkCoordinator(new DbfDataChunker(Households(), 1), new DbfDataChunker(Persons(), 2));
            var zones = new List<string>();
            List<IList> households, persons;
            int? zone;
            while (coordinator.GetNextChunk(out households, out persons, out zone))
            {
                zones.Add(zone + ":" + string.Join(" ", Column(households, 0)) + "/" + string.Join(" ", Column(persons, 0)));
            }
            // Worked values: zone 3 has only person 4, and zone 4 has only household 41.
            Assert.Equal(new[] { "1:11 12/1", "2:21/2 3", "3:/4", "4:41/" }, zones);

            var merged = new DbfChunkCoordinator(new DbfDataChunker(Households(), 1), new DbfDataChunker(Persons(), 2));
            List<IList> data;
            Assert.True(merged.GetNextChunk(out data, out zone));
            Assert.Equal(1, zone);
            // The single-list overload puts both sides in one list: zone 1 has 2 households and 1
            // person, giving 3 rows.
            Assert.Equal(3, data.Count);
        }

        [Fact]
        public void HouseholdUtilityFindsHouseholdsAndTheirPersons()
        {
            using (var utility = new HouseholdDataUtility(Households(), Persons(), 0, 1, 1, 2))
            {
                // Household 12 is found in zone 1, and a missing id gives null.
                Assert.Equal(12, Convert.ToInt32(utility.GetHouseholdData(1, 12)[0]));
                Assert.Null(utility.GetHouseholdData(1, 99));
                // Household 11 has person 1, while household 12 has no persons and gives an empty
                // result.
                Assert.Equal(new[] { 1 }, Column(utility.GetPersonsForHousehold(11), 0));
                Assert.Empty(utility.GetPersonsForHousehold(12));

                List<IList> households;
                int? zone;
                // After the lookups above, the next zone handed out is 2.
                Assert.True(utility.GetHouseholdDataForNextZone(out households, out zone));
                Assert.Equal(2, zone);
                Assert.Equal(new[] { 21 }, Column(households, 0));
                // Judging by the two calls that follow, InitializeComparer sets the order of
                // GetPersonsForHousehold's arguments: with (2,1) it is zone then household, and
                // with (1,2) it is household then zone.
                utility.InitializeComparer(2, 1);
                Assert.Equal(new[] { 2, 3 }, Column(utility.GetPersonsForHousehold(2, 21), 0).OrderBy(x => x));
                utility.InitializeComparer(1, 2);
                Assert.Equal(new[] { 2, 3 }, Column(utility.GetPersonsForHousehold(21, 2), 0).OrderBy(x => x));

                Assert.True(utility.GetHouseholdDataForNextZone(out households, out zone));
                Assert.Equal(4, zone);
                // Zone 4 was the last zone, so the next call returns false.
                Assert.False(utility.GetHouseholdDataForNextZone(out households, out zone));
            }
        }

        [Fact]
        public void DeferredEnumeratorGroupsRowsByAttributeValue()
        {
            var enumerator = (DbfDataReferenceEnumerator)Households(",'deferredLoad':true").GetEnumerator();
            IList next;
            int? value;
            // Starting with no read-ahead row, this reads the rows whose column 1 equals the first
            // value (zone 1). It sets value, and next holds the first row of the following zone
            // (HHID 21).
            var first = enumerator.GetDataForNextAttributeValue(null, 1, out next, out value);
            Assert.Equal(1, value);
            Assert.Equal(new[] { 11, 12 }, Column(first, 0));
            Assert.Equal(21, Convert.ToInt32(next[0]));

            // Zone 2 is skipped on the way to 3, which has no rows; the zone 4 row is read ahead.
            IList after, again;
            // From read-ahead row 21 in zone 2, seeking 3 skips zone 2 and returns nothing. The
            // zone 4 row becomes the new read-ahead.
            Assert.Empty(enumerator.GetDataForMatchingAttributeValue(next, 1, out after, 3));
            Assert.Equal(41, Convert.ToInt32(after[0]));
            // Seeking 3 again with a read-ahead row beyond it reads nothing and hands back that
            // same row instance.
            Assert.Empty(enumerator.GetDataForMatchingAttributeValue(after, 1, out again, 3));
            Assert.Same(after, again);
            Assert.Equal(new[] { 41 }, Column(enumerator.GetDataForMatchingAttributeValue(after, 1, out again, 4), 0));
            // After the last zone's rows, there is no read-ahead row left.
            Assert.Null(again);
            enumerator.Dispose();

            // With no read-ahead row, rows below the desired value are skipped too.
            var fresh = (DbfDataReferenceEnumerator)Households(",'deferredLoad':true").GetEnumerator();
            // Zone 1's rows are skipped, zone 2 yields HHID 21, and the zone 4 row is read ahead.
            Assert.Equal(new[] { 21 }, Column(fresh.GetDataForMatchingAttributeValue(null, 1, out after, 2), 0));
            Assert.Equal(41, Convert.ToInt32(after[0]));
            fresh.Dispose();
        }
    }
}
