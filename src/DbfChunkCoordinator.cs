namespace ModelFramework
{
    #region Using Directives
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using Utils;
    #endregion



    /// <summary>
    /// Class allows two DbfDataChunkers to be coordinated as if they were a single chunker. 
    /// The chunkers must span the same zones and must generate chunks in the same order
    /// </summary>
    public class DbfChunkCoordinator
    {
        #region Fields

        /// <summary>
        /// Number of chunkers combined; currentData and currentZones are sized to match it.
        /// </summary>
        private readonly int NCHUNKERS = 2;
        #endregion

        #region Fields

        private DbfDataChunker[] chunkers;
        #endregion

        #region Public Constructors

        /// <summary>
        /// Loads the first chunk from each chunker before any call to GetNextChunk. Each chunker is
        /// expected to yield zones in ascending order, as the minimum-zone merge below relies on.
        /// </summary>
        public DbfChunkCoordinator(DbfDataChunker chunker1, DbfDataChunker chunker2)
        {
            this.chunkers = new DbfDataChunker[] { chunker1, chunker2 };
            currentZones = new int?[NCHUNKERS];
            Initialize();
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Get the next chunk of data from both chunkers. No data is returned if the chunkers are at the end of the 
        /// loaded data. Zone id is returned by reference and is null if false is returned
        /// The data tables are returned in the order that the chunkers were in the constructor
        /// </summary>
        /// <param name="data1">
        /// </param>
        /// <param name="data2">
        /// </param>
        /// <param name="zoneId">
        /// </param>
        /// <returns>
        /// </returns>
        public bool GetNextChunk(
            out List<IList> data1,
            out List<IList> data2,
            out int? zoneId)
        {
            // nextZone is the smallest zone still waiting in any chunker; a chunker whose current
            // zone is higher gives an empty list this round and keeps its data for a later call.
            zoneId = nextZone;
            if (!this.nextZone.HasValue)
            {
                data1 = new List<IList>();
                data2 = new List<IList>();
                return false;
            }

            List<IList>[] chunks = new List<IList>[NCHUNKERS];

            int i = 0;
            foreach (var cz in currentZones)
            {
                if (cz.HasValue && cz.Value == this.nextZone && this.nextZone.HasValue)
                {
                    chunks[i] = currentData[i];
                    // Only the chunkers that supplied this zone move forward; the others keep
                    // their current chunk.
                    LoadNextZone(i);
                }
                else
                {
                    chunks[i] = new List<IList>();
                }
                i++;
            }
            SetNextZone();
            data1 = chunks[0];
            data2 = chunks[1];
            return true;
        }

        /// <summary>
        /// This version of GetNextChunk is used when both of the chunkers' data need to be combined into a single 
        /// table. This does NOT check for consistency between chunkY, so don't use it for merging if their zone values don't align!
        /// </summary>
        /// <param name="data">
        /// </param>
        /// <param name="zoneId">
        /// </param>
        /// <returns>
        /// </returns>
        public bool GetNextChunk(out List<IList> data, out int? zoneId)
        {
            zoneId = nextZone;
            data = new List<IList>();

            if (!nextZone.HasValue)
            {
                return false;
            }

            int i = 0;
            foreach (var cz in currentZones)
            {
                if (cz.HasValue && cz.Value == this.nextZone && this.nextZone.HasValue)
                {
                    data.AddRange(currentData[i]);
                    LoadNextZone(i);
                }
                i++;
            }
            SetNextZone();
            return true;
        }

        #endregion

        #region Methods

        private void Initialize()
        {
            currentData = new List<IList>[NCHUNKERS];

            for (int i = 0; i < NCHUNKERS; i++)
            {
                LoadNextZone(i);
            }

            SetNextZone();

        }

        /// <summary>
        /// A chunker that is exhausted leaves a null zone, which SetNextZone then skips.
        /// </summary>
        private void LoadNextZone(int index)
        {
            List<IList> data = null;
            int? zone = null;
            chunkers[index].GetNextChunk(out data, out zone);
            currentData[index] = data;
            currentZones[index] = zone;
        }

        /// <summary>
        /// Picks the lowest pending zone; null when every chunker is exhausted, which makes
        /// GetNextChunk return false.
        /// </summary>
        private void SetNextZone()
        {
            this.nextZone = null;
            foreach (var cz in currentZones)
            {
                if (cz.HasValue)
                {
                    if (this.nextZone == null)
                    {
                        this.nextZone = cz;
                    }
                    else
                    {
                        this.nextZone = Math.Min(this.nextZone.Value, cz.Value);
                    }
                }
            }
        }
        #endregion

        #region Fields

        private List<IList>[] currentData;

        private int?[] currentZones;

        private int? nextZone = null;
        #endregion
    }
}
