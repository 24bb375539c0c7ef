using System;
using System.Collections;
using System.Collections.Generic;

using Data;
using ModelFramework.Extensions;

namespace ModelFramework
{
	/// <summary>
	/// Serves household and person rows one zone at a time, keeping only the current zone's chunks
	/// in memory. Search positions carry over between calls, so lookups are fastest when households
	/// are requested in the same order as stored.
	/// </summary>
	public class HouseholdDataUtility : IDisposable
	{
		private DbfDataChunker householdChunker;
		private DbfDataChunker personChunker;
		private bool thisClassIsResponsibleForDisposingOfChunkers = false;
		private int? currentZone;
		private List<IList> householdsInCurrentZone;
		private List<IList> personsInCurrentZone;

		public DbfDataReference Households { get; protected set; }
		public DbfDataReference Persons { get; protected set; }

		private int col_hh_hhId;
		private int col_person_hhid;
		private int col_hh_zoneId;
		private int col_person_zoneId;


		/// <summary>
		/// Chunkers made here are owned by this instance and disposed with it; chunkers passed to
		/// the other constructor are left to the caller.
		/// </summary>
		public HouseholdDataUtility(DbfDataReference households, DbfDataReference persons,
			int householdIDColumn, int personHhIdColumn, int householdZoneColumn, int personZoneColumn)
			:this(new DbfDataChunker(households, householdZoneColumn), new DbfDataChunker(persons, personZoneColumn),
			householdIDColumn, personHhIdColumn, householdZoneColumn, personZoneColumn)
		{
			thisClassIsResponsibleForDisposingOfChunkers = true;
		}

		public HouseholdDataUtility(DbfDataChunker householdChunker, DbfDataChunker personChunker,
			int householdIDColumn, int personHhIdColumn, int householdZoneColumn, int personZoneColumn)
		{
			this.householdChunker = householdChunker;
			this.personChunker = personChunker;
			currentZone = null;

			col_hh_hhId = householdIDColumn;
			col_person_hhid = personHhIdColumn;
			col_hh_zoneId = householdZoneColumn;
			col_person_zoneId = personZoneColumn;
		}

		/// <summary>
		/// Returns null when the household is not in the zone. Switching zones reloads both
		/// household and person chunks together so they always refer to the same zone.
		/// </summary>
		public IList GetHouseholdData(int zoneId, int hhid)
		{
			// if we are not in the current zone, load the chunks for the requested zone
			if (!currentZone.HasValue || zoneId != currentZone.Value)
			{
				householdsInCurrentZone = householdChunker.GetMatchingChunk(zoneId);
				personsInCurrentZone = personChunker.GetMatchingChunk(zoneId);
				currentZone = zoneId;
			}

			// Search starts from the last hit; on a miss it retries from 0 so out-of-order
			// requests still succeed, only slower.
			int foundIndex = householdsInCurrentZone.FindIndex(nextHouseholdSearchIndex, x => Convert.ToInt32(x[col_hh_hhId]) == hhid);
			if (foundIndex == -1)
			{
				nextHouseholdSearchIndex = 0;
				foundIndex = householdsInCurrentZone.FindIndex(nextHouseholdSearchIndex, x => Convert.ToInt32(x[col_hh_hhId]) == hhid);
				if (foundIndex == -1)
				{
					nextHouseholdSearchIndex = 0;
					return null;
				}
			}

			// set the next item index so we can use it in the GetPersonsForHousehold method
			nextItemSearchIndex = foundIndex < householdsInCurrentZone.Count ? foundIndex : 0;
			return householdsInCurrentZone[foundIndex];
		}

		private int nextHouseholdSearchIndex = 0;

		/// <summary>
		/// Assumes persons of one household are contiguous in the chunk; only the first run of
		/// matching rows is returned. Empty list when none match.
		/// </summary>
		public List<IList> GetRelatedItemsForHousehold(int hhid)
		{
			if (comparer == null)
			{
				comparer = new IListColumnIndexComparer(col_person_hhid, 2);
			}

			List<IList> relatedPersons = new List<IList>();

			if (personsInCurrentZone == null)
			{
				throw new InvalidOperationException("GetHouseholdData() or GetHouseholdDataForNextZone() must be called first");
			}

			int indexFound = personsInCurrentZone.FindIndex(nextItemSearchIndex, x => Convert.ToInt32(x[col_person_hhid]) == hhid);

			if (indexFound == -1)
			{
				nextItemSearchIndex = 0;
				indexFound = personsInCurrentZone.FindIndex(nextItemSearchIndex, x => Convert.ToInt32(x[col_person_hhid]) == hhid);
			}
			int max = personsInCurrentZone.Count;

			if (indexFound != -1)
			{
				 while(indexFound < max && personsInCurrentZone[indexFound].GetInt(col_person_hhid) == hhid)
				{
					relatedPersons.Add(personsInCurrentZone[indexFound++]);
				}

				// set up nextItemSearchIndex so that the search will proceed from here in the next call or be reset to 0 if we are done
				nextItemSearchIndex = indexFound < max ? indexFound : 0;
			}
			else
			{
				nextItemSearchIndex = 0;
			}

			return relatedPersons;
		}

		public List<IList> GetPersonsForHousehold(int hhid)
		{
			return GetRelatedItemsForHousehold(hhid);
		}

		private IListColumnIndexComparer comparer = null;
		public void InitializeComparer(int firstIndex, int secondIndex)
		{
			comparer = new IListColumnIndexComparer(firstIndex, secondIndex);
		}

		private int nextItemSearchIndex = 0;

		/// <summary>
		/// Requires the person chunk sorted by the comparer's two columns, else BinarySearch gives
		/// arbitrary results. Forward then backward scan collects all neighbours with the same
		/// household id, so the result is not in stored order.
		/// </summary>
		public List<IList> GetPersonsForHousehold(int firstValue, int secondValue)
		{
			List<IList> personsForHh = new List<IList>();

			if (personsInCurrentZone == null)
			{
				throw new InvalidOperationException("GetHouseholdData() or GetHouseholdDataForNextZone() must be called first");
			}

			// Probe row only fills the two compared columns; other slots are never read by the
			// comparer.
			IList tempRow = new int[Math.Max(comparer.FirstIndex,comparer.SecondIndex)+1];
			tempRow[comparer.FirstIndex] = firstValue;
			tempRow[comparer.SecondIndex] = secondValue;

			// get an index to any person that has matching values for the specified fields
			int matchingIndex = personsInCurrentZone.BinarySearch(tempRow, comparer);
			if (matchingIndex < 0)
			{
				return personsForHh;
			}

			// neighbours belong to the matched person's household, whichever comparer column holds its id
			int hhid = personsInCurrentZone[matchingIndex].GetInt(col_person_hhid);

			// check forward in list from the matched index for additional persons
			for (int i = matchingIndex; i < personsInCurrentZone.Count; i++)
			{
				if (personsInCurrentZone[i].GetInt( col_person_hhid) != hhid)
				{
					break;
				}
				personsForHh.Add(personsInCurrentZone[i]);
			}

			// check backwards in list from the matched index for additional persons
			for (int i = matchingIndex - 1; i >= 0; i--)
			{
				if (personsInCurrentZone[i].GetInt( col_person_hhid) != hhid)
				{
					break;
				}
				personsForHh.Add(personsInCurrentZone[i]);
			}

			return personsForHh;
		}
		private class IListColumnIndexComparer:IComparer<IList>
		{
			public int FirstIndex { get; protected set; }
			public int SecondIndex { get; protected set; }

			public IListColumnIndexComparer(int firstIndex, int secondIndex)
			{
				FirstIndex = firstIndex;
				SecondIndex = secondIndex;
			}

			public int Compare(IList x, IList y)
			{
				int result;
				int xFirstItemValue = x.GetInt(this.FirstIndex);
				result = xFirstItemValue.CompareTo(y.GetInt(this.FirstIndex));

				if (result == 0)
				{
					result = x.GetInt(this.SecondIndex).CompareTo(y.GetInt(this.SecondIndex));
				}
				return result;
			}
		}





		/// <summary>
		/// Advances to the next zone in storage order and resets both search positions. Returns
		/// false once the household chunker is exhausted.
		/// </summary>
		public bool GetHouseholdDataForNextZone(out List<IList> householdsForZone, out int? zoneId)
		{
			householdsForZone = null;

			if (householdChunker.GetNextChunk(out householdsInCurrentZone, out zoneId))
			{
				householdsForZone = householdsInCurrentZone;
				personsInCurrentZone = personChunker.GetMatchingChunk(zoneId.Value);
				nextItemSearchIndex = 0; // reset
				nextHouseholdSearchIndex = 0; // reset
			}

			currentZone = zoneId;

			return currentZone.HasValue; // can cahnge the logic here to determine if we've run out of chunks
		}

		public void Dispose()
		{
			// if this class lost its reference to the chunkers, we would have to have a reference that is not nulled and we do not want to wait for the GC
			if (thisClassIsResponsibleForDisposingOfChunkers)
			{
				householdChunker.Dispose();
				personChunker.Dispose();
			}
		}
	}
}
