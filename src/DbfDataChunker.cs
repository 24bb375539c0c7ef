using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Utils;
using SocialExplorer.IO.FastDBF;

namespace ModelFramework
{
    /// <summary>
    /// Represents a DbfDataReference assumed to have been sorted in ascending order by some field
    /// and which the consumer wants to process one zone of data at a time.
    /// 
    /// The consuming application repeatedly calls GetNextChunk(out data, out zoneId) until GetNextChunk() returns false.  
    /// At each call, GetNextChunk supplies the rows for the next zone id found in the DataRef. When there is no
    /// more data in the dataReference, GetNextChunk() returns false.
    /// 
    /// Alternatively, the application can call GetMatchingChunk(zoneId) with ascending zone ids, possibly skipping zones;
    /// it returns the rows for the specified zone, which is empty if the zone has no rows.
    /// </summary>

    public class DbfDataChunker : IDisposable
    {

        #region Properties

        public DbfDataReference DataReference { get; protected set; }

        #endregion 

        #region Local members

        /// <summary>
        /// Nullable because GetNextChunk reports null as the zone once the data is used up.
        /// </summary>
        private int? currentZone;
        private int zoneColumn;
        /// <summary>
        /// Written by GetDataForMatchingZone only; the next-chunk path never updates it.
        /// </summary>
        private bool EOF = false;
        private IEnumerator theEnumerator;
        private List<IList> dataInCurrentZone;
        /// <summary>
        /// Holds the first row of the next zone, read ahead while the current zone was being
        /// collected; null when no such row is pending.
        /// </summary>
        private IList dataLookahead;

        #endregion
        /// <summary>
        /// Creates a chunker over the rows of the data reference
        /// </summary>
        /// <param name="dataReference">Data reference sorted by the zone column</param>
        /// <param name="zoneColumn">Offset of the zone column in each row</param>
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        public DbfDataChunker(DbfDataReference dataReference, int zoneColumn)
        {
            DataReference = dataReference;
            // Starting at 0 lets the first GetMatchingChunk call for any positive zone go ahead. A
            // call for zone 0 returns null data, because the zones are treated as equal and
            // nothing has been loaded yet.
            currentZone = 0; // 0 is the lowest zone number; no dbfDataRows will equal it
            this.zoneColumn = zoneColumn;
            // There is one forward-only enumerator, so rows can be read only once. Do not mix
            // GetNextChunk and GetMatchingChunk in ways that need earlier rows again.
            theEnumerator = DataReference.GetEnumerator();
        }



        /// <summary>
        /// Specify a particular zone, which is possibly more than one increment different from the
        /// previous zone for which data was gotten.  The implementation will hunt through the datarows 
        /// till it finds data for that zone. Repeatedly call this method to walk though the dataref
        /// one zone chunk at a time.
        /// </summary>
        /// <param name="zoneId">Zone id to match; must be >= the zone of the prior call</param>
        /// <returns>All rows in the DatReference where row[Column]==zoneId</returns>
        public List<IList> GetMatchingChunk(int zoneId)
        {
            SetCurrentZone(zoneId);
            // For a repeated zone id this returns the same list object as the previous call.
            return dataInCurrentZone;
        }

        /// <summary>
        /// This overload does not assume the client application has a specific expected offset, so no parameter is used.
        /// It returns, as its out arg zoneId, the ZoneId matched from the zone column of rows, and as its out arg dataForZone,
        /// the rows with the same key.
        /// </summary>
        /// <param name="dataForZone">The rows where row[zoneColumn]==zoneId</param>
        /// <param name="zoneId">The key for which data was found, or null </param>
        /// <returns>True if rows.Count >0, False if at EOF</returns>
        /// Use this to iterate through the rows of a data reference one accession zone at a time
        public bool GetNextChunk(out List<IList> dataForZone, out int? zoneId)
        {
            zoneId = null;
            // The previous lookahead is saved in a local first, because the call writes the new
            // lookahead into the same field through its out argument.
            IList previousLookAheadRow = dataLookahead;
            //Narrowing necessary to insure that previousLookAheadRow isn't overwritten by the call.
            dataInCurrentZone = GetDataForNextZone(previousLookAheadRow, theEnumerator, zoneColumn, out dataLookahead, out zoneId);
            // After the data runs out this sets currentZone to null. Any later GetMatchingChunk
            // call then compares against null, both checks come out false, and .Value throws.
            currentZone = zoneId;
            dataForZone = dataInCurrentZone;
            return dataForZone.Count > 0;
        }

        /// <summary>
        /// this local function retrieves enumerated rows from the data reference into the local member  dataInCurrentZone:
        /// -if the passed-in value for zoneId is the same as the current value for zone, it's a no-op
        /// -if the passed-in value for zoneId is less than the current value for zone, throws argument exception
        /// -if the passed-in value for zoneId is greater than the current value for zone, 
        /// it enumerates data in the dataref into the member dataInCurrentZone
        /// </summary>
        /// <param name="zoneId">id of zone for which data will be retrieved</param>
        private void SetCurrentZone(int zoneId)
        {
            // Zones can only go forward because rows that have already been read are not kept.
            if (zoneId < currentZone)
            {
                string msg = String.Format(
                    "Calls to this method must be sequenced so that supplied zones are >= zone in prior call; previous call was for zone {1}", zoneId, currentZone);
                throw new ArgumentOutOfRangeException("zoneId", msg);
            }
            if (zoneId == currentZone)
            {
                return;
            }

            currentZone = zoneId;
            IList previousLookAheadRow = dataLookahead;   //again a possibly subtle spot to narrow prior to passing it in as an arg
            dataInCurrentZone = GetDataForMatchingZone(previousLookAheadRow, theEnumerator, zoneColumn, out dataLookahead, currentZone.Value);
        }

        /// <summary>
        /// The zone returned is taken from the first row found, either the saved lookahead row or
        /// the first row read. When both are missing the result is an empty list with a null zone.
        /// </summary>
        protected List<IList> GetDataForNextZone(IList previousLookAheadResult, IEnumerator enumerator, int zoneOffset, out IList lookAheadResult, out int? zoneId)
        {
            zoneId = null;
            lookAheadResult = null;
            List<IList> dataForMatchingZone = new List<IList>();
            
            // if the last call to this method found a row for the next zone, it was kept as the lookahead
            // result; it is the first row to be returned, and it sets the zone id
            if (previousLookAheadResult != null)
            {
                dataForMatchingZone.Add(previousLookAheadResult);
                zoneId = Convert.ToInt32(previousLookAheadResult[zoneOffset]);
            }

            while (enumerator.MoveNext())
            {
                IList rowForDataRef = enumerator.Current as IList;
                int rowZoneValue = Convert.ToInt32(rowForDataRef[zoneOffset]);

                if (!zoneId.HasValue)
                {
                    zoneId = rowZoneValue;
                }
                // A zone ends at the first row with a different value, not only a higher one. If
                // the file is not sorted, the same zone can come back as more than one chunk.
                if (rowZoneValue == zoneId.Value)
                {
                    dataForMatchingZone.Add(rowForDataRef);
                }
                else
                {//If and when we find data for a valid next //zoneId, put it where it will be retrieved next time
                    lookAheadResult = rowForDataRef;
                    break;
                }
            }

            return dataForMatchingZone;
        }

        /// <summary>
        /// Enumerates through the source dataref rows looking for rows whose zone column matches zoneToMatch.
        /// Rows for zones before zoneToMatch are skipped; the first row with a greater zone is kept as the
        /// lookahead result. Sets EOF when the enumerator is exhausted.
        /// </summary>
        /// <param name="previousLookAheadResult">Lookahead row left by the previous call, or null</param>
        /// <param name="enumerator">source to enumerate responses from.</param>
        /// <param name="zoneColumn">Zone by which the source (survey) data is sorted</param>
        /// <param name="lookAheadResult">This will be returned with the first zone id value greater than the specified zone id found or null if EOF</param>
        /// <param name="zoneToMatch">Zone for which we wish to find partitioned data</param>
        /// <returns>data that has been collected from the dataref</returns>
        protected List<IList> GetDataForMatchingZone(IList previousLookAheadResult, IEnumerator enumerator, int zoneColumn, out IList lookAheadResult, int zoneToMatch)
        {
            lookAheadResult = null; // may be filled in as method iterates over response data
            bool isMoreDataInDataRef = true; // will be set to false if we're at the end of the response data
            List<IList> dataForMatchingZone = new List<IList>();

            // look at the previousLookAheadResult, if there is one, and figure out if it's in the desired zone 

            if (previousLookAheadResult != null)
            {
                int zoneId = Convert.ToInt32(previousLookAheadResult[zoneColumn]);
                // A saved row beyond the requested zone means the zone has no rows; the row is
                // kept and nothing else is read.
                if (zoneId > zoneToMatch)
                {
                    lookAheadResult = previousLookAheadResult;
                    return dataForMatchingZone;
                }
                if (zoneId == zoneToMatch)
                {
                    dataForMatchingZone.Add(previousLookAheadResult);
                }
            }


            // Once we've handled the lookahead result or we don't have any, we move through the enumerator until
            // we find a record in the zone of interest (stop enumerating as soon as we do) or a rec with a larger zone id or
            // until we find we're at eof on the data ref
            bool hasDataForMatchingZone = false;
            while (isMoreDataInDataRef = enumerator.MoveNext())
            {
                IList dataRow = enumerator.Current as IList;
                int zoneId = Convert.ToInt32(dataRow[zoneColumn]);
                // A row beyond the zone before any match means the zone is empty; that row becomes
                // the new lookahead.
                if (zoneId > zoneToMatch)
                {
                    lookAheadResult = dataRow;
                    return dataForMatchingZone;  // return the collected data as we've found a non matching zone
                }

                if (zoneId == zoneToMatch)
                {
                    // The first loop stops at the first match; the second loop gathers the rest of
                    // the zone.
                    dataForMatchingZone.Add(dataRow);
                    hasDataForMatchingZone = true;
                    break;
                }
            }

            EOF = !isMoreDataInDataRef;

            // either we've reached the end of the dataref, or we've found the first row for the
            // zone and continue collecting the remaining rows of the zone

            if (!hasDataForMatchingZone) return dataForMatchingZone;

            while (isMoreDataInDataRef = enumerator.MoveNext())
            {

                IList dataRow = enumerator.Current as IList;
                int zoneId = Convert.ToInt32(dataRow[zoneColumn]);

                if (zoneId == zoneToMatch)
                {
                    dataForMatchingZone.Add(dataRow);
                }
                else
                { // wind up here when we've reached the next key; keep the row as the lookahead result
                    // The row that ends the zone is kept so the next call starts from it instead
                    // of losing it.
                    lookAheadResult = dataRow;
                    break;
                }


            }

            EOF = !isMoreDataInDataRef; // eof if nothing returned by the enumerator
            return dataForMatchingZone;

        }

        #region IDisposable Members

        public void Dispose()
        {
            // The 'as' cast gives null for an enumerator that does not implement IDisposable, and
            // Dispose then throws; DataReference's enumerator is assumed to be disposable.
            if (theEnumerator != null)
            {
                (theEnumerator as IDisposable).Dispose();
            }
            theEnumerator = null;
        }
        #endregion
    }
}
