/*
 * Round-trips a small three-zone matrix file through the writer and reader data references, and
 * checks how core names, missing files and time-span settings are validated. Each test writes its
 * own file into a fresh temporary folder, then opens it with reader configurations built from
 * JSON; the file is read only after the writer has been disposed.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;
using static ModelFramework.Tests.TestSupport;

namespace ModelFramework.Tests
{
    public class MatrixTests
    {
        private static readonly MatrixDataReferenceFactory Factory = new MatrixDataReferenceFactory(Serializer);

        private static Dictionary<string, object> Config(string file, string more)
        {
            // Quote turns the path into a JSON string so that characters such as backslashes
            // survive; the extra text is appended inside the same object.
            return Serializer.Deserialize<Dictionary<string, object>>("{'name':'skims','filename':" + Quote(file) + more + "}");
        }

        /// <summary>
        /// A three-zone matrix with cores "time" and "cost"; cost for zone 3 is never written.
        /// </summary>
        private static string WriteMatrix()
        {
            string file = Path.Combine(NewFolder(), "skims.mat");
            // Row writes without a core name go to the first listed core, 'time'.
            using (var writer = Factory.CreateMatrixWriterDataReference(Config(file, ",'matrixNames':['time','cost'],'zones':3")))
            {
                Assert.Equal(3, writer.NumZones);
                writer[1] = new[] { 1.0, 2.0, 3.0 };
                writer[3] = new[] { 7.0, 8.0, 9.0 };
                writer["cost", 2] = new[] { 0.5, 0.25, 0.125 };
            }
            return file;
        }

        [Fact]
        public void WrittenRowsReadBackByCoreAndZone()
        {
            var reader = Factory.CreateMatrixDataReference(Config(WriteMatrix(), ",'matrixNames':['time','cost']"));

            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, reader[1]);
            // Rows that were never written read back as zeros.
            Assert.Equal(new[] { 0.0, 0.0, 0.0 }, reader[2]);
            Assert.Equal(new[] { 0.5, 0.25, 0.125 }, reader["cost", 2]);
            // Switching the default core changes what the zone indexer returns.
            reader.SetDefaultCore("cost");
            Assert.Equal(new[] { 0.0, 0.0, 0.0 }, reader[3]);

            // Setting CurrentZone exposes that zone's row for each listed core by name.
            reader.CurrentZone = 3;
            Assert.Equal(new[] { 7.0, 8.0, 9.0 }, reader.CurrentRows["time"]);
            Assert.Equal(new[] { 0.0, 0.0, 0.0 }, reader.CurrentRows["cost"]);
        }

        [Fact]
        public void CoreNamesAndFilesAreChecked()
        {
            string file = WriteMatrix();
            var timeOnly = Factory.CreateMatrixDataReference(Config(file, ",'matrixNames':['time']"));

            // 'cost' is in the file but not listed in this configuration, which gives an
            // InvalidArguments error that mentions the matrix; an unknown core such as 'dist' gets
            // a message without that phrase.
            var unlisted = Assert.Throws<ModelFrameworkException>(() => timeOnly["cost", 1]);
            Assert.StartsWith("InvalidArguments", unlisted.Message);
            Assert.Contains("found in the matrix", unlisted.Message);
            var unknown = Assert.Throws<ModelFrameworkException>(() => timeOnly.SetDefaultCore("dist"));
            Assert.DoesNotContain("found in the matrix", unknown.Message);

            // A missing file fails at creation with InvalidData, and a listed core that the file
            // lacks fails with a message naming it.
            var missingFile = Assert.Throws<ModelFrameworkException>(() => Factory.CreateMatrixDataReference(Config(file + ".missing", ",'matrixNames':['time']")));
            Assert.StartsWith("InvalidData", missingFile.Message);
            Assert.Contains("IsValid reports false", missingFile.Message);
            var missingCore = Assert.Throws<ModelFrameworkException>(() => Factory.CreateMatrixDataReference(Config(file, ",'matrixNames':['time','dist']")));
            Assert.Contains("core name 'dist' not found", missingCore.Message);
        }

        [Fact]
        public void TimeSpanMatricesCoverTheirTimes()
        {
            string file = WriteMatrix();
            // The time-span flag needs start and end times, the times need the flag, and a start
            // that is not on a half hour is refused by name.
            Assert.Throws<ModelFrameworkException>(() => Factory.CreateMatrixDataReference(Config(file, ",'matrixNames':['time'],'isHighwayTimeSpanMatrix':'true'")));
            Assert.Throws<ModelFrameworkException>(() => Factory.CreateMatrixDataReference(Config(file, ",'matrixNames':['time'],'startTime':14.5,'endTime':16.5")));
            var notHalfHour = Assert.Throws<ModelFrameworkException>(() => Factory.CreateMatrixDataReference(
                Config(file, ",'matrixNames':['time'],'isHighwayTimeSpanMatrix':'true','startTime':14.25,'endTime':16.5")));
            Assert.Contains("startTime", notHalfHour.Message);

            // A JSON boolean and decimal times under a comma-decimal culture are read as written.
            MatrixReaderDataReference afternoon = null;
            WithCommaDecimalCulture(() => afternoon = Factory.CreateMatrixDataReference(
                Config(file, ",'matrixNames':['time'],'isHighwayTimeSpanMatrix':true,'startTime':14.5,'endTime':16.5")));
            // Start 22.5 and end 2.5 wrap past midnight, so the window holds 23 and 1 but not 12.
            var night = Factory.CreateMatrixDataReference(Config(file, ",'matrixNames':['time'],'isHighwayTimeSpanMatrix':'true','startTime':22.5,'endTime':2.5"));
            Assert.True(afternoon.ContainsTime(15));
            Assert.False(afternoon.ContainsTime(17));
            Assert.True(night.ContainsTime(23));
            Assert.True(night.ContainsTime(1));
            Assert.False(night.ContainsTime(12));

            // The end time 16.5 counts as inside the afternoon window; a time that no matrix
            // covers gives null.
            Assert.Same(afternoon, MatrixDataReference.FindMatrixForTime(16.5, night, afternoon));
            Assert.Same(night, MatrixDataReference.FindMatrixForTime(0.5, afternoon, night));
            Assert.Null(MatrixDataReference.FindMatrixForTime(9, afternoon, night));
        }
    }
}
