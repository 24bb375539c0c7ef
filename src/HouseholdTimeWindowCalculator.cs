using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Utils;
using System.Diagnostics.CodeAnalysis;

namespace ModelFramework
{
    /// <summary>
    /// This class tracks the available time (free time approach) for a household defined as collection of persons. The choice model for each person is set
    /// to generate a schedule based on this time space. 
    /// </summary>

    public class HouseholdTimeWindowCalculator
    {
        //Note that the public collections and methods for this class are all expressed using 30 minute discrete slots (as opposed to the 
        //working 3 am based 15 minute slots). 
        private List<PersonTourDaySlots> adultUsage = new List<PersonTourDaySlots>();
        /// <summary>
        /// Both lists hold copies made by MarkAdjacentTourIntersectionSlotAsUnavailable, never the
        /// profiles passed in, so later changes to a caller's profile do not reach this calculator.
        /// </summary>
        private List<PersonTourDaySlots> childUsage = new List<PersonTourDaySlots>();

        #region constructors

        public HouseholdTimeWindowCalculator()
        {
        }

        #endregion

        /// <summary>
        /// The supplied profile is the usage schedule for a person who is in-home during the day and who is not in the household entourage.
        /// </summary>           
        public void AddPerson(PersonTourDaySlots profile, bool isAdult)
        {
            // The flag only chooses the list; adults and children get the same boundary marking,
            // and the split matters only to the across-children, across-adults and mixed-group
            // overlap queries.
            if (isAdult)
                AddAdultSchedule(profile);
            else
                AddChildSchedule(profile);
        }

        /// <summary>
        /// The supplied profile is the usage schedule for an Adult person who is in-home during the day and who is not in the household entourage.
        /// </summary>           
        public void AddAdultSchedule(PersonTourDaySlots adultTourProfile)
        {
            adultUsage.Add(MarkAdjacentTourIntersectionSlotAsUnavailable(adultTourProfile));
        }

        /// <summary>
        /// The supplied profile is the usage schedule for a person who is in-home during the day and who is not in the household entourage.
        /// </summary>           
        public void AddChildSchedule(PersonTourDaySlots childTourProfile)
        {
            childUsage.Add(MarkAdjacentTourIntersectionSlotAsUnavailable(childTourProfile));
        }

        /// <summary>
        /// With no children this returns 48, the empty-list result, not zero.
        /// </summary>
        public int GetPairwiseMaxFreeTimeOverlapAcrossChildren()
        {
            return GetPairwiseMaxFreeTimeOverlap(childUsage);
        }

        public int GetPairwiseMaxFreeTimeOverlapAcrossAdults()
        {
            return GetPairwiseMaxFreeTimeOverlap(adultUsage);
        }

        /// <summary>
        /// Each pair here is one child with one adult; pairs within the same group are not scored.
        /// If either group is empty the result is 48.
        /// </summary>
        public int GetPairwiseMaxFreeTimeOverlapAcrossMixedGroup()
        {
            return GetPairwiseMaxFreeTimeOverlap(childUsage, adultUsage);
        }

        
        /// <summary>
        /// Looks at all persons (added previously with the Add[Adult/Child]Schedule methods).
        /// Result will be 48 if there are 0 elements
        /// Result will be the max free length if there is only 1 element
        /// For an arbitrary n elements, it's the max over all n(n-1)/2 pairs of persons
        /// </summary>        
        /// <returns>
        /// Number of time slots for which no individual person in the entourage has a event; tour arrival and departure
        /// periods only count for event scheduled for the person
        /// </returns>
        public int GetPairwiseMaxFreeTimeOverlapAcrossHousehold()
        {
            // Adults are copied into a new list before children are appended, so the stored lists
            // are not changed by the query.
            List<PersonTourDaySlots> allPeopleInHousehold = new List<PersonTourDaySlots>(adultUsage);
            allPeopleInHousehold.AddRange(childUsage);
            return GetPairwiseMaxFreeTimeOverlap(allPeopleInHousehold);
        }

        /// <summary>
        /// Iterates through each valid slot and computes the # of people w/ that slot free
        /// </summary>        
        /// <returns> Number of time slots for which no individual person in the entourage has a event; tour arrival and departure
        /// periods only count for event scheduled for the person </returns>
        public int GetMaxFreeTimeWindowAcrossHousehold()
        {
            // The entourage container is built again on every call from the current lists, so
            // schedules added later are picked up.
            PersonTourDaySlots entourageUsage = GenerateEntourageSlotUsage();
            return entourageUsage.GetMaxFreeBlock();
        }

        /// <summary>
        /// Find free time window length available for all HH members assuming the candidate HH member will attend escorting tour
        /// Using this information, each chosen candidate will be assessed for how much cost they'll add
        /// </summary>
        /// <param name="candidate">HH Member considered to be escorted travel companion</param>
        /// <returns>A window which the household will have available if the candidate also schedules for the escorting tour</returns>
        public int GetMaxFreeTimeWindowAcrossHouseholdIfParticipating(PersonTourDaySlots candidate)
        {
            // The candidate is only appended to a temporary list; calling this does not add the
            // candidate to the household.
            PersonTourDaySlots entourageUsage = GenerateEntourageSlotUsageIfParticipating(candidate);
            return entourageUsage.GetMaxFreeBlock();
        }

        /// <summary>
        /// Returns 48 for an empty list and the max free block for a single element
        /// </summary>        
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private int GetPairwiseMaxFreeTimeOverlap(List<PersonTourDaySlots> list)
        {
            if (list.Count == 0)
            {
                // 48 is a full day of 30 minute slots: with nobody scheduled, the whole day counts
                // as shared free time.
                return 48;
            }
            else if (list.Count == 1)
            {
                // A single person has no pair, so that person's own longest free block is used.
                return list[0].GetMaxFreeBlock();
            }

            // We iterate through every pair in the list if the list has more than one element.
            var pairwise = new PairwiseCollection<PersonTourDaySlots>(list);
            // Starting at 0 means the result is never negative; when no pair has any common free
            // slot the answer is 0.
            int maxFreeOverlap = 0;
            foreach (Pair<PersonTourDaySlots, PersonTourDaySlots> pair in pairwise)
            {
                // For three people A, B and C this scores A-B, A-C and B-C and keeps the best, so
                // the result is the best window two people share, not one shared by everybody.
                maxFreeOverlap = Math.Max(maxFreeOverlap, pair.A.GetMaxCommonFreeBlock(pair.B));
            }
            return maxFreeOverlap;
        }
        /// <summary>
        /// iterates through the list, to check each one against the other
        /// returns 48 if either list is empty
        /// </summary> 
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        private int GetPairwiseMaxFreeTimeOverlap(List<PersonTourDaySlots> list1, List<PersonTourDaySlots> list2)
        {
            if (list1.Count == 0 || list2.Count == 0)
            {
                // An empty side gives no pairs, so the full-day value is returned instead of the 0
                // that an empty loop would give.
                return 48;
            }

            // we iterate through every pair (all elements from all the list2) contained in each element of list1
            var pairwise = new PairwiseCollection<PersonTourDaySlots>(list1, list2);
            int maxFreeOverlap = 0;
            foreach (var pair in pairwise)
                maxFreeOverlap = Math.Max(maxFreeOverlap, pair.A.GetMaxCommonFreeBlock(pair.B));
            return maxFreeOverlap;
        }

        //Mark tour boundaries as unavailable for events: time spent traveling could be spent with the joint partner
        private PersonTourDaySlots MarkAdjacentTourIntersectionSlotAsUnavailable(PersonTourDaySlots personTourProfile)
        {
            // The profile is copied before marking so the caller's object keeps its original
            // slots.
            PersonTourDaySlots dailySchedule = new PersonTourDaySlots(personTourProfile);
            // A person with no usage has no tour boundaries to mark, so the plain copy is
            // returned.
            if (dailySchedule.NoTimeSlotUsage) return dailySchedule;
            for (int i = 0; i < dailySchedule.UnavailablePeriods3AMBased.Length; i++)
            {
                // A slot with both an arrival and a departure is where one tour ends and the next
                // begins; it is blocked so the gap between back-to-back tours is not counted as
                // free.
                if (dailySchedule.ArrivalPeriods3AMBased[i] >= 1 && dailySchedule.DeparturePeriods3AMBased[i] >= 1)
                {
                    dailySchedule.UnavailablePeriods3AMBased[i] = true;
                }
            }
            return dailySchedule;
        }

        /// <summary>
        /// Combines all usage for all household memebers into new personTourDaySlots container
        /// </summary>        
        public PersonTourDaySlots GenerateEntourageSlotUsage()
        {
            List<PersonTourDaySlots> allPeopleInHousehold = new List<PersonTourDaySlots>(adultUsage);
            allPeopleInHousehold.AddRange(childUsage);
            // The combined container is built from every member, so a slot used by any one person
            // is not free for the entourage.
            return new PersonTourDaySlots(allPeopleInHousehold);
        }

        private PersonTourDaySlots GenerateEntourageSlotUsageIfParticipating(PersonTourDaySlots candidate)
        {
            List<PersonTourDaySlots> allPeopleInHousehold = new List<PersonTourDaySlots>(adultUsage);
            allPeopleInHousehold.AddRange(childUsage);
            allPeopleInHousehold.Add(candidate);
            return new PersonTourDaySlots(allPeopleInHousehold);
        }



        public override string ToString()
        {
            var results = new StringBuilder();
            results.AppendLine("Children:");
            foreach (PersonTourDaySlots child in childUsage)
            {
                results.Append(child.ToString());
            }
            results.AppendLine("Adults:");
            foreach (PersonTourDaySlots adult in adultUsage)
            {
                results.Append(adult.ToString());
            }
            return results.ToString();
        }

    }
}
