/*
 * Models one person's day as 48 half-hour slots counted from 3AM, and tracks which slots are
 * blocked, where tours arrive and where tours depart. Slots can be filled by adding tours one at a
 * time, by adding a parent work tour, by merging several days, or by decoding three 48-bit masks;
 * ExportBitwiseEncodedValues writes those masks back out. The query methods (free-block length,
 * free-slot counts and whether a tour fits) all treat a slot as usable only when it is not blocked
 * and does not hold both an arrival and a departure. NoTimeSlotUsage marks a day with nothing
 * recorded, and several members branch on it.
 */
namespace ModelFramework
{
    #region Using Directives
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    #endregion

    /// <summary>
    /// Arrival and departure arrays hold counts per slot rather than flags, so two tours touching
    /// the same slot can be told apart from one.
    /// </summary>
    public class PersonTourDaySlots
    {
        /// <summary>
        /// Matches the 48 values of TimeSlot, so a TimeSlot cast to int can be used directly as an
        /// array index.
        /// </summary>
        private int N_TIME_PERIODS = 48;
        private int FIRST_TIME_PERIOD_INDEX = 0;
        private int LAST_TIME_PERIOD_INDEX = 47;

        /// <summary>
        /// Indexed by slot from 3AM (index 0) through 2:30AM (index 47); true means the slot lies
        /// inside some commitment.
        /// </summary>
        public bool[] UnavailablePeriods3AMBased { get; protected set; }
        public int[] ArrivalPeriods3AMBased { get; protected set; }
        public int[] DeparturePeriods3AMBased { get; protected set; }
        public bool NoTimeSlotUsage { get; protected set; }

        public PersonTourDaySlots()
        {
            UnavailablePeriods3AMBased = new bool[N_TIME_PERIODS];
            ArrivalPeriods3AMBased = new int[N_TIME_PERIODS];
            DeparturePeriods3AMBased = new int[N_TIME_PERIODS];
            // A new day has nothing recorded, which lets AddParentWorkTour and
            // CanAddTourAssumingValidInputs accept it without further checks.
            NoTimeSlotUsage = true;
        }

        /// <summary>
        /// The chained this() allocates fresh arrays and CopyTo fills them, so later tours added to
        /// the copy do not change the source.
        /// </summary>
        public PersonTourDaySlots(PersonTourDaySlots toCopy)
            : this()
        {
            NoTimeSlotUsage = toCopy.NoTimeSlotUsage;
            toCopy.UnavailablePeriods3AMBased.CopyTo(this.UnavailablePeriods3AMBased, 0);
            toCopy.ArrivalPeriods3AMBased.CopyTo(this.ArrivalPeriods3AMBased, 0);
            toCopy.DeparturePeriods3AMBased.CopyTo(this.DeparturePeriods3AMBased, 0);
        }

        /// <summary>
        /// Decodes masks where bit n stands for slot n, so only the low 48 bits are read. For
        /// example, arrivalSlots = 1UL &lt;&lt; 10 sets ArrivalPeriods3AMBased[10] to 1. Counts
        /// above one cannot be represented in this form and come back as 1.
        /// </summary>
        public PersonTourDaySlots(ulong usedSlots, ulong arrivalSlots, ulong departureSlots)
            : this()
        {
            // Note: only work using the 3am based day
            if (usedSlots == 0 && arrivalSlots == 0 && departureSlots == 0)
            {
                this.NoTimeSlotUsage = true;
                return;
            }

            this.NoTimeSlotUsage = false;

            for (int timeSlotIndex = 0; timeSlotIndex <= LAST_TIME_PERIOD_INDEX; timeSlotIndex++)
            {
                ulong mask = (1UL << timeSlotIndex);
                this.UnavailablePeriods3AMBased[timeSlotIndex] = (usedSlots & mask) == 0 ? false : true;
                this.ArrivalPeriods3AMBased[timeSlotIndex] = (arrivalSlots & mask) == 0 ? 0 : 1;
                this.DeparturePeriods3AMBased[timeSlotIndex] = (departureSlots & mask) == 0 ? 0 : 1;
            }
        }

        /// <summary>
        /// Merges several people's days into one. A slot stays blocked if any member has it
        /// blocked. A slot where one member arrives and another departs becomes blocked, while a
        /// slot with only arrivals or only departures keeps a flag of 1 regardless of how many
        /// members share it. An empty group leaves the result as a new, empty day.
        /// </summary>
        public PersonTourDaySlots(List<PersonTourDaySlots> group)
            : this()
        {
            int[] arrivalCount = new int[N_TIME_PERIODS];       // Count of arrivals in that 30-minute-slot
            int[] deptCount = new int[N_TIME_PERIODS];          // Count of departures in that 30-minute-slot
            bool[] isUnavail = new bool[N_TIME_PERIODS];        // True if person has any constraining other commitments in this slot
            bool allSlotsUnAvail = false;           // True if person has any other commitments

            foreach (var tds in group)
            {
                for (int timeSlotIndex = 0; timeSlotIndex < N_TIME_PERIODS; timeSlotIndex++)
                {
                    arrivalCount[timeSlotIndex] += tds.ArrivalPeriods3AMBased[timeSlotIndex];
                    deptCount[timeSlotIndex] += tds.DeparturePeriods3AMBased[timeSlotIndex];
                    isUnavail[timeSlotIndex] |= tds.UnavailablePeriods3AMBased[timeSlotIndex];
                    allSlotsUnAvail |= isUnavail[timeSlotIndex];     // OR operation - keeps getting more True to the extent *this* isUnavail is True
                }
            }

            // True only when no member has a blocked slot and no arrival or departure was counted
            // anywhere.
            this.NoTimeSlotUsage = (!allSlotsUnAvail && (arrivalCount.Sum() + deptCount.Sum()) == 0);

            for (int timeSlotIndex = 0; timeSlotIndex < N_TIME_PERIODS; timeSlotIndex++)
            {
                if (isUnavail[timeSlotIndex])
                {
                    this.UnavailablePeriods3AMBased[timeSlotIndex] = true;
                }
                else if (deptCount[timeSlotIndex] + arrivalCount[timeSlotIndex] > 0)
                {
                    // For example, one member arriving in slot 10 and another departing in slot 10
                    // leaves no usable part of slot 10 for a shared tour, so the slot is blocked.
                    if ((deptCount[timeSlotIndex] > 0 && arrivalCount[timeSlotIndex] > 0))
                    {
                        this.UnavailablePeriods3AMBased[timeSlotIndex] = true;
                    }
                    else if (arrivalCount[timeSlotIndex] > 0)
                    {
                        this.ArrivalPeriods3AMBased[timeSlotIndex] = 1;
                    }
                    else
                    {
                        this.DeparturePeriods3AMBased[timeSlotIndex] = 1;
                    }
                }
            }
        }

        /// <summary>
        /// This method adds a parent work tour to a personTourDaySlots after instantiating an empty  one.
        /// It marks all periods prior to the start of the parent work tour as unavailable,
        /// marks the start slot of the parent work tour as being used at that slot, 
        /// marks the departure slot as being used in that slot,
        /// marks all periods after the departure slot as unavailable.
        /// </summary>
        /// <param name="parentTourArrival"></param>
        /// <param name="parentTourDeparture"></param>
        public void AddParentWorkTour(TimeSlot parentTourArrival, TimeSlot parentTourDeparture)
        {
            // Only a day with nothing recorded is accepted, because the loops below overwrite
            // whole ranges of slots without merging them with existing entries.
            if (!this.NoTimeSlotUsage) 
            {
                throw new Exception("Cannot add parent tour to non-empty PersonTourDaySlots");
            }

            // Mark all times before the work tour as unavailable.
            for (int timeSlotIndex = 0; timeSlotIndex < (int)parentTourArrival; timeSlotIndex++)
            {
                this.UnavailablePeriods3AMBased[timeSlotIndex] = true;
            }

            // Mark arrival slot
            this.ArrivalPeriods3AMBased[(int)parentTourArrival] = 1;

            // Mark departure slot
            this.DeparturePeriods3AMBased[(int)parentTourDeparture] = 1;

            // Mark all times after the work tour as unavailable.
            for (int timeSlotIndex = 1 + (int)parentTourDeparture; timeSlotIndex < N_TIME_PERIODS; timeSlotIndex++)
            {
                this.UnavailablePeriods3AMBased[timeSlotIndex] = true;
            }

            this.NoTimeSlotUsage = false;
        }

        /// <summary>
        /// Returns the longest run of consecutive slots usable by both days. A slot breaks the run
        /// when either day has it blocked or holds both an arrival and a departure there. For
        /// example, if this day is blocked in slots 0 to 9 and 20 to 47 and the companion is empty,
        /// the run covers slots 10 to 19 and the result is 10.
        /// </summary>
        public int GetMaxCommonFreeBlock(PersonTourDaySlots companion)
        {
            int maxBlock = 0;
            int runLength = 0;

            for (int timeSlotIndex = FIRST_TIME_PERIOD_INDEX; timeSlotIndex <= LAST_TIME_PERIOD_INDEX; timeSlotIndex++)
            {
                if (UnavailablePeriods3AMBased[timeSlotIndex] || companion.UnavailablePeriods3AMBased[timeSlotIndex])
                {
                    maxBlock = Math.Max(maxBlock, runLength);
                    runLength = 0;
                }
                else if (this.HasArrivalAndDepartureInSameSlot(timeSlotIndex) ||
                         companion.HasArrivalAndDepartureInSameSlot(timeSlotIndex))
                {
                    maxBlock = Math.Max(maxBlock, runLength);
                    runLength = 0;
                }
                else
                {
                    runLength += 1;
                }
            }
            // The final Max covers a run that reaches slot 47 without a break.
            return Math.Max(maxBlock, runLength);
        }

        /// <summary>
        /// Compares against a new empty day, which blocks nothing, so only this day's slots limit
        /// the run.
        /// </summary>
        public int GetMaxFreeBlock()
        {
            PersonTourDaySlots empty = new PersonTourDaySlots();
            return GetMaxCommonFreeBlock(empty);
        }

        /// <summary>
        /// Intentionally ignore overlapping travel periods
        /// </summary>
        /// <returns></returns>
        public int GetAllFreeSlots()
        {
            return GetFreeSlotsInInclusiveInterval(FIRST_TIME_PERIOD_INDEX, LAST_TIME_PERIOD_INDEX);
        }

        /// <summary>
        /// TimeSlot._12Noon is 18 and _4_30PM is 27, so at most 10 slots can be counted.
        /// </summary>
        public int GetAfternoonFreeTime()
        {
            // 12 noon <= x <= 4:30p
            return GetFreeSlotsInInclusiveInterval((int)TimeSlot._12Noon, (int)TimeSlot._4_30PM);
        }

        /// <summary>
        /// Make sure start <= end and both are >= 0 and <= 47 or this may break
        /// </summary>
        /// <param name="startRelTo3am"></param>
        /// <param name="endRelTo3am"></param>
        /// <returns></returns>
        private int GetFreeSlotsInInclusiveInterval(int startRelTo3am, int endRelTo3am)
        {
            int nFreeSlots = 0;
            for (int n = startRelTo3am; n <= endRelTo3am; n++)
            {
                if (!UnavailablePeriods3AMBased[n] && !HasArrivalAndDepartureInSameSlot(n))
                {
                    nFreeSlots += 1;
                }
            }

            return nFreeSlots;
        }

        private bool HasArrivalAndDepartureInSameSlot(int slot)
        {
            return (ArrivalPeriods3AMBased[slot] > 0 && DeparturePeriods3AMBased[slot] > 0);
        }

        /// <summary>
        /// Inverse of the three-mask constructor: bit n is set when slot n is blocked, or has at
        /// least one arrival or departure. Bits 48 to 63 are always zero.
        /// </summary>
        public void ExportBitwiseEncodedValues(out ulong usedSlots, out ulong arrivalSlots, out ulong departureSlots)
        {
            usedSlots = 0;
            arrivalSlots = 0;
            departureSlots = 0;

            for (int n = 0; n <= this.LAST_TIME_PERIOD_INDEX; n++)
            {
                ulong mask = 1UL << n;
                if (this.UnavailablePeriods3AMBased[n])
                {
                    usedSlots |= mask;
                }

                if (this.ArrivalPeriods3AMBased[n] >= 1)
                {
                    arrivalSlots |= mask;
                }

                if (this.DeparturePeriods3AMBased[n] >= 1)
                {
                    departureSlots |= mask;
                }
            }
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException for any slot outside 0 to 47; argumentName is used
        /// only to build the message.
        /// </summary>
        public void ValidateSlotIndex(int slot, string argumentName)
        {
            if (slot < FIRST_TIME_PERIOD_INDEX || slot > LAST_TIME_PERIOD_INDEX)
            {
                throw new ArgumentOutOfRangeException(
                    String.Format(
                        "{0} parameter value was {1}; it must be in the range {2} to {3}",
                        argumentName,
                        slot,
                        FIRST_TIME_PERIOD_INDEX,
                        LAST_TIME_PERIOD_INDEX));
            }
        }

        public void AddTour(TimeSlot arrival, TimeSlot departure)
        {
            this.AddTour((int)arrival, (int)departure);
        }

        /// <summary>
        /// arrival AND the return slot must both be valid slot indexes or an exception is thrown
        /// </summary>
        /// <param name="arrival3AMBased"></param>
        /// <param name="departure3AMBased"></param>
        public void AddTour(int arrival3AMBased, int departure3AMBased)
        {
            // Make sure the arrival is valid
            ValidateSlotIndex(arrival3AMBased, "arrival3AMBased");
            ValidateSlotIndex(departure3AMBased, "departure3AMBased");

            // Set before the loop, so even a departure earlier than the arrival (which skips the
            // loop) marks the day as used.
            this.NoTimeSlotUsage = false;
            for (int n = arrival3AMBased; n <= departure3AMBased; n++)
            {
                if (n == arrival3AMBased || n == departure3AMBased) // This slot is where either the tour starts or ends.
                {
                    if (n == arrival3AMBased)   // increment arrival
                    {
                        this.ArrivalPeriods3AMBased[n] += 1;
                    }

                    if (n == departure3AMBased)  // increment departure
                    {
                        this.DeparturePeriods3AMBased[n] += 1;
                    }
                }
                else    // This slot is between the arrival and departure slot.
                {
                    this.UnavailablePeriods3AMBased[n] = true;
                }
            }
        }

        private void MarkSlotsWithBothArrivalAndDepartureAsUnavailable()
        {
            for (int n = FIRST_TIME_PERIOD_INDEX; n <= LAST_TIME_PERIOD_INDEX; n++)
            {
                if (this.HasArrivalAndDepartureInSameSlot(n))
                {
                    this.UnavailablePeriods3AMBased[n] = true;
                }
            }
        }

        /// <summary>
        /// Builds a 48-character picture from slot 47 down to slot 0, so the leftmost character is
        /// 2:30AM and the rightmost is 3AM. O means free, X blocked, A arrival, D departure and B
        /// both. T and the accented letters mark arrivals or departures in slots that are also
        /// blocked.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            for (int n = LAST_TIME_PERIOD_INDEX; n >= FIRST_TIME_PERIOD_INDEX; n--)
            {
                if (ArrivalPeriods3AMBased[n] > 0)
                {
                    if (this.DeparturePeriods3AMBased[n] > 0)   // Arrival + Departure
                    {
                        if (UnavailablePeriods3AMBased[n])  
                        {   // Tour interior.    Should not be.
                            sb.Append("T");
                        }
                        else
                        {
                            sb.Append("B");
                        }
                    }
                    else
                    {   // OUTBOUND
                        if (UnavailablePeriods3AMBased[n])
                        {                            
                            sb.Append("Ⱥ"); 
                        }
                        else
                        {
                            sb.Append("A");
                        }
                    }
                }
                else if (this.DeparturePeriods3AMBased[n] > 0)  // INBOUND
                {
                    if (UnavailablePeriods3AMBased[n])
                    {
                        sb.Append("Ȼ");
                    }
                    else
                    {
                        sb.Append("D");
                    }

                }
                else if (UnavailablePeriods3AMBased[n]) // Unavailable
                {
                    sb.Append("X");
                }
                else
                {
                    sb.Append("O");
                }
            }
             
            return sb.ToString();
        }

        private string ConvertSlotToSlotName(int slot)
        {            
          return Enum.Parse(typeof(TimeSlot), slot.ToString()).ToString().Substring(1).Replace("_", ":");        
        }

        /// <summary>
        /// Checks the conditions in order and records only the first failing one. After that it
        /// appends the slots and a ToString snapshot of the day, then throws ArgumentException. A
        /// same-slot tour whose slot already holds both an arrival and a departure is allowed only
        /// at slot 0 or slot 47.
        /// </summary>
        private void ValidateNewTour(int arr, int ret)
        {
            StringBuilder sb = new StringBuilder();
            if (this.UnavailablePeriods3AMBased[arr])
            {
                sb.AppendLine("Start slot is unavailable");
            }
            else if (this.UnavailablePeriods3AMBased[ret])
            {
                sb.AppendLine("Return slot is unavailable");
            }
            else if (arr == ret &&
                     this.ArrivalPeriods3AMBased[arr] != 0 &&
                     this.DeparturePeriods3AMBased[arr] != 0 &&
                     // Okay if this is the first or last, but not an interior slot
                     arr != FIRST_TIME_PERIOD_INDEX && ret != LAST_TIME_PERIOD_INDEX)
            {
                sb.AppendLine("Arrival and return already occurs for this slot.");
            }
            else if (ret - arr == 1 &&
                     this.ArrivalPeriods3AMBased[arr] != 0 &&
                     this.DeparturePeriods3AMBased[ret] != 0)
            {
                sb.AppendLine("Identical tour already scheduled");
            }
            else
            {
                // Only the interior slots are scanned; the end slots were checked above, so a tour
                // may start where another ends.
                for (int n = arr + 1; n < LAST_TIME_PERIOD_INDEX && n < ret; n++)
                {
                    if (this.ArrivalPeriods3AMBased[n] != 0 || this.DeparturePeriods3AMBased[n] != 0 || this.UnavailablePeriods3AMBased[n])
                    {
                        sb.AppendLine("Interior slot of tour is used for another tour");
                        break;
                    }
                }
            }

            if (sb.Length > 0)
            {
                sb.AppendLine(String.Format("(arr {0}, ret {1})", arr, ret));
                sb.AppendLine(String.Format("Person day prior to attempt to add tour:"));
                sb.AppendLine(this.ToString());

                throw new ArgumentException(sb.ToString());
            }

        }

        /// <summary>
        /// Turns range errors and conflicts into a false result by catching every exception thrown
        /// by the three checks.
        /// </summary>
        public bool CanAddTour(int arrival3AMBased, int departure3AMBased)
        {
            try
            {
                // Make sure the arrival is valid
                ValidateSlotIndex(arrival3AMBased, "arrival3AMBased");
                ValidateSlotIndex(departure3AMBased, "departure3AMBased");

                ValidateNewTour(arrival3AMBased, departure3AMBased);          // this may throw an exception
            }
            catch
            {
                return false;
            }
            return true;
            
        }

        /// <summary>
        /// Covers the same conditions without exceptions, plus one further condition at the end.
        /// Both slots must already be within 0 to 47, since they are used as array indices
        /// unchecked. An empty day accepts any tour at once.
        /// </summary>
        public bool CanAddTourAssumingValidInputs(int arr, int ret)
        {
            // This is faster than calling the exception-throwing ValidateNewTour and catching the exceptions
            if (this.NoTimeSlotUsage)
            {
                return true;
            }

            if (this.UnavailablePeriods3AMBased[arr])
            {
                return false;
            }
            if (this.UnavailablePeriods3AMBased[ret])
            {
                return false;
            }
            if (arr == ret &&
                this.ArrivalPeriods3AMBased[arr] != 0 &&
                this.DeparturePeriods3AMBased[arr] != 0 &&
                // Okay if this is the first or last, but not an interior slot
                arr != FIRST_TIME_PERIOD_INDEX && ret != LAST_TIME_PERIOD_INDEX)
            {
                return false;
            }
            if (ret - arr == 1 &&
                this.ArrivalPeriods3AMBased[arr] != 0 &&
                this.DeparturePeriods3AMBased[ret] != 0)
            {
                return false;
            }
            // Unlike ValidateNewTour, this rejects any arrival slot that already holds both an
            // arrival and a departure, whatever the departure slot is.
            if (this.ArrivalPeriods3AMBased[arr] != 0 && this.DeparturePeriods3AMBased[arr] != 0)
            {
                return false;
            }
            for (int n = arr + 1; n < LAST_TIME_PERIOD_INDEX && n < ret; n++)
            {
                if (this.UnavailablePeriods3AMBased[n] || this.ArrivalPeriods3AMBased[n] != 0 || this.DeparturePeriods3AMBased[n] != 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// True only when the slot holds exactly one arrival and is not blocked; a count of 2 or
        /// more returns false.
        /// </summary>
        public bool SlotIsAvailableButPartlyUsedForArrival(int slot)
        {
            if (ArrivalPeriods3AMBased[slot] == 1 && UnavailablePeriods3AMBased[slot])
            {
                return false;
            }
            else if (ArrivalPeriods3AMBased[slot] == 1)
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// Mirrors the arrival check: true only for exactly one departure in a slot that is not
        /// blocked.
        /// </summary>
        public bool SlotIsAvailableButPartlyUsedForDeparture(int slot)
        {
            if (DeparturePeriods3AMBased[slot] == 1 && UnavailablePeriods3AMBased[slot])
            {
                return false;
            }
            else if (DeparturePeriods3AMBased[slot] == 1)
            {
                return true;
            }
            return false;
        }
    }
}
