using System.Collections.Generic;

namespace Data
{
    /// <summary>
    /// Runs a named statement with one parameter and returns the result rows. The caller of
    /// DataReferenceFactory hands the implementation in; DatabaseDataReference treats each item
    /// as an object[] row.
    /// </summary>
    public interface IDBPersist
    {
        IList<TResult> SelectList<TParam, TResult>(string statementName, TParam parameter);
    }
}
