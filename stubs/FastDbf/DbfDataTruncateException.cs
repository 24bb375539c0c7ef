// Stand-in for the FastDBF library (namespace SocialExplorer.IO.FastDBF), which no package
// registry here serves: only the members ModelFramework calls.
using System;

namespace SocialExplorer.IO.FastDBF
{
    /// <summary>
    /// Thrown when a value does not fit its field.
    /// </summary>
    public class DbfDataTruncateException : Exception
    {
        public DbfDataTruncateException(string message) : base(message) { }
    }
}
