// Stand-in for the FastDBF library (namespace SocialExplorer.IO.FastDBF), which no package
// registry here serves: only the members ModelFramework calls, over real dBase III-style files.
using System.IO;

namespace SocialExplorer.IO.FastDBF
{
    /// <summary>
    /// A dBase table opened for reading (FileMode.Open, shared so one file can be open twice) or
    /// written from scratch (FileMode.Create: add the columns to Header before the first Write).
    /// </summary>
    public class DbfFile
    {
        private FileStream stream;
        private bool writing;
        private bool headerWritten;
        private long lastReadIndex = -1;

        public DbfHeader Header { get; private set; }

        /// <summary>
        /// The open file's path; null when no file is open.
        /// </summary>
        public string FileName { get; private set; }

        public void Open(string path, FileMode mode)
        {
            writing = mode != FileMode.Open;
            if (writing)
            {
                stream = new FileStream(path, mode, FileAccess.ReadWrite, FileShare.Read);
                Header = new DbfHeader();
                headerWritten = false;
            }
            else
            {
                stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                Header = DbfHeader.Read(new BinaryReader(stream));
            }
            FileName = path;
            lastReadIndex = -1;
        }

        /// <summary>
        /// Reads the record at a 0-based index; false past the end.
        /// </summary>
        public bool Read(long index, DbfRecord record)
        {
            if (index < 0 || index >= Header.RecordCount)
            {
                return false;
            }
            stream.Seek(Header.HeaderLength + index * Header.RecordLength, SeekOrigin.Begin);
            if (stream.Read(record.Data, 0, Header.RecordLength) < Header.RecordLength)
            {
                return false;
            }
            lastReadIndex = index;
            return true;
        }

        /// <summary>
        /// Reads the record after the last one read, or the first when none was; false at the end.
        /// </summary>
        public bool ReadNext(DbfRecord record)
        {
            return Read(lastReadIndex + 1, record);
        }

        /// <summary>
        /// Appends the record, writing the header first when it has not been written. The record
        /// keeps its values; flush hands the bytes to the operating system at once.
        /// </summary>
        public void Write(DbfRecord record, bool flush)
        {
            if (!headerWritten)
            {
                WriteHeader();
            }
            stream.Seek(Header.HeaderLength + Header.RecordCount * Header.RecordLength, SeekOrigin.Begin);
            stream.Write(record.Data, 0, Header.RecordLength);
            Header.RecordCount++;
            if (flush)
            {
                stream.Flush();
            }
        }

        /// <summary>
        /// Rewrites the header with the current record count.
        /// </summary>
        public void WriteHeader()
        {
            stream.Seek(0, SeekOrigin.Begin);
            var writer = new BinaryWriter(stream);
            Header.Write(writer);
            writer.Flush();
            headerWritten = true;
        }

        /// <summary>
        /// A written file gets its final header and end-of-file mark here.
        /// </summary>
        public void Close()
        {
            if (writing)
            {
                WriteHeader();
                stream.Seek(Header.HeaderLength + Header.RecordCount * Header.RecordLength, SeekOrigin.Begin);
                stream.WriteByte(0x1A);
            }
            stream.Dispose();
            stream = null;
            FileName = null;
        }
    }
}
