/*
 * Exercises per-person time-slot bookkeeping on a 48-slot day, counted in half hours from 3AM, and
 * the household, tour, escort-utility and slot-conversion code built on it. Person days are built
 * from start/end slot pairs, merged into group days, and fed to a household calculator whose free
 * windows are traced by hand below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModelFramework.Extensions;
using Xunit;

namespace ModelFramework.Tests
{
    public class HouseholdScheduleTests
    {
        /// <summary>
        /// Adds each start/end pair as a tour; an odd count reads past the array and throws.
        /// Day(10, 28) is an 8AM to 5PM tour.
        /// </summary>
        private static PersonTourDaySlots Day(params int[] tours)
        {
            var day = new PersonTourDaySlots();
            for (int i = 0; i < tours.Length; i += 2)
            {
                day.AddTour(tours[i], tours[i + 1]);
            }
            return day;
        }

        [Fact]
        public void PersonDayRecordsToursAndRoundTrips()
        {
            var day = new PersonTourDaySlots();
            day.AddTour(TimeSlot._8AM, TimeSlot._5PM);

            // 8AM and 5PM are 5 and 14 hours after 3AM, so slots 10 and 28 record the tour's two
            // ends.
            Assert.Equal(1, day.ArrivalPeriods3AMBased[10]);
            Assert.Equal(1, day.DeparturePeriods3AMBased[28]);
            // Only slots 11 to 27, strictly between the two ends, are blocked.
            Assert.Equal(Enumerable.Range(11, 17), Enumerable.Range(0, 48).Where(n => day.UnavailablePeriods3AMBased[n]));
            // The string runs from slot 47 down to 0: D at position 19 is slot 28 and A at
            // position 37 is slot 10.
            Assert.Equal(new string('O', 19) + "D" + new string('X', 17) + "A" + new string('O', 10), day.ToString());

            ulong used, arrivals, departures;
            // Three 64-bit masks carry all 48 slots; a day rebuilt from them must print and block
            // the same slots.
            day.ExportBitwiseEncodedValues(out used, out arrivals, out departures);
            var copy = new PersonTourDaySlots(used, arrivals, departures);
            Assert.Equal(day.ToString(), copy.ToString());
            Assert.Equal(day.UnavailablePeriods3AMBased, copy.UnavailablePeriods3AMBased);
        }

        [Fact]
        public void CanAddTourRefusesClashesAndSlotsOutOfRange()
        {
            var day = Day(10, 28);
            // Slot 48 lies past the last slot, 47, and -1 before the first.
            Assert.False(day.CanAddTour(30, 48));
            Assert.False(day.CanAddTour(-1, 5));

            // Against the 10-28 tour, 6-12, 4-20 and 12-14 reach into blocked slots, while 28-32
            // and 2-10 only share an end slot and 30-30 lies outside.
            var tours = new[] { new[] { 6, 12 }, new[] { 4, 20 }, new[] { 12, 14 }, new[] { 28, 32 }, new[] { 2, 10 }, new[] { 30, 30 } };
            var expected = new[] { false, false, false, true, true, true };
            Assert.Equal(expected, tours.Select(t => day.CanAddTour(t[0], t[1])));
            Assert.Equal(expected, tours.Select(t => day.CanAddTourAssumingValidInputs(t[0], t[1])));
        }

        [Fact]
        public void ParentWorkTourFillsTheRestOfAnEmptyDay()
        {
            var day = new PersonTourDaySlots();
            // 9AM and 4PM are slots 12 and 26; everything outside them is blocked, leaving the 15
            // free slots 12 to 26.
            day.AddParentWorkTour(TimeSlot._9AM, TimeSlot._4PM);

            Assert.Equal(Enumerable.Range(0, 12).Concat(Enumerable.Range(27, 21)), Enumerable.Range(0, 48).Where(n => day.UnavailablePeriods3AMBased[n]));
            Assert.Equal(15, day.GetMaxFreeBlock());
            Assert.ThrowsAny<Exception>(() => day.AddParentWorkTour(TimeSlot._9AM, TimeSlot._4PM));
        }

        [Fact]
        public void GroupDayMergesMembers()
        {
            var merged = new PersonTourDaySlots(new List<PersonTourDaySlots> { Day(10, 28), Day(28, 32) });

            Assert.False(merged.NoTimeSlotUsage);
            // One member's return and the other's start share slot 28, which closes it.
            Assert.True(merged.UnavailablePeriods3AMBased[28]);
            Assert.Equal(1, merged.ArrivalPeriods3AMBased[10]);
            Assert.Equal(1, merged.DeparturePeriods3AMBased[32]);
            Assert.True(new PersonTourDaySlots(new List<PersonTourDaySlots>()).NoTimeSlotUsage);
        }

        [Fact]
        public void HouseholdTimeWindowsAcrossGroups()
        {
            var household = new HouseholdTimeWindowCalculator();
            Assert.Equal(48, household.GetPairwiseMaxFreeTimeOverlapAcrossAdults());
            household.AddPerson(Day(10, 28), true);
            // A lone adult blocked from 11 to 27 gives its own longest free run, slots 28 to 47.
            Assert.Equal(20, household.GetPairwiseMaxFreeTimeOverlapAcrossAdults());
            household.AddPerson(Day(30, 40), true);
            household.AddPerson(Day(14, 20), false);

            // The adults together leave 0 to 10 (11 slots), 28 to 30 and 40 to 47 free; the child,
            // blocked from 15 to 19, keeps 20 to 47 (28) free.
            Assert.Equal(11, household.GetPairwiseMaxFreeTimeOverlapAcrossAdults());
            Assert.Equal(28, household.GetPairwiseMaxFreeTimeOverlapAcrossChildren());
            // Adult 10-28 with the child keeps 28 to 47 free (20) and adult 30-40 with the child
            // keeps 0 to 14 (15), so the mixed and the household pair maximum are both 20.
            Assert.Equal(20, household.GetPairwiseMaxFreeTimeOverlapAcrossMixedGroup());
            Assert.Equal(20, household.GetPairwiseMaxFreeTimeOverlapAcrossHousehold());

            // All three together leave 0 to 10 as the longest window. Day(0, 4) blocks 1 to 3,
            // leaving 40 to 47 (8) as the longest, and the 11 checked afterwards shows the trial
            // person is not kept.
            Assert.Equal(11, household.GetMaxFreeTimeWindowAcrossHousehold());
            Assert.Equal(8, household.GetMaxFreeTimeWindowAcrossHouseholdIfParticipating(Day(0, 4)));
            Assert.Equal(11, household.GetMaxFreeTimeWindowAcrossHousehold());
        }

        [Fact]
        public void GroupedTourSlotsCountsAndEscortFields()
        {
            // Hours 8.5 and 1.5 give the two slots; the random index is pinned for exactly these
            // arguments.
            var tour = new GroupedTour(3, 5, 10, 20, 8.5f, 1.5f, AgeTypeEnum.Age06To12, 2, new List<int>(), false);
            Assert.Equal(TimeSlot._8_30AM, tour.ArrivalSlot);
            Assert.Equal(TimeSlot._1_30AM, tour.DepartureSlot);
            Assert.Equal(1, tour.NumberEscortedOut);
            Assert.Equal(1, tour.OutType2);
            Assert.Equal(0, new GroupedTour(1, 1, 1, 1, 9f, 10f, AgeTypeEnum.Age25To34, 4, null, false).NumberEscortedIn);
            Assert.Equal(389, tour.GetRandomIndex());

            var people = new List<int> { 7, 8 };
            var escort = new GroupedTour(7, 1, 10, 0, 8f, 17f, AgeTypeEnum.Age35To44, 1, null, true)
            {
                OutEscortCategory = TourCategory.Mandatory, OutEscortPerson = people, OutEscortPersonNum = 2, OutLowAge = AgeTypeEnum.Age00To05,
                InEscortCategory = TourCategory.StandAlone, InEscortPersonNum = 1, InLowAge = AgeTypeEnum.Age13To15,
            };
            // Once linked as out and in groups, the escort tour supplies the out and in escort
            // fields, and the person list comes back as the same instance.
            tour.OutGroup = escort;
            tour.InGroup = escort;
            Assert.Equal(TourCategory.Mandatory, tour.OutEscortCategory);
            Assert.Same(people, tour.OutEscortPerson);
            Assert.Equal(2, tour.OutEscortPersonNum);
            Assert.Equal(AgeTypeEnum.Age00To05, tour.OutLowAge);
            Assert.Equal(TourCategory.StandAlone, tour.InEscortCategory);
            Assert.Equal(1, tour.InEscortPersonNum);
            Assert.Equal(AgeTypeEnum.Age13To15, tour.InLowAge);
        }

        [Fact]
        public void EscortUtilityAddsOutboundInboundAndCrossTerms()
        {
            // The exponent adds the scalar 0.5, 1 × 0.1 + 2 × 0.2 = 0.5, 3 × 0.3 = 0.9 and 2 ×
            // -0.5 = -1.0.
            var escort = new EscortAlternative("pair", 1, 0.5, 1, TourCategory.Mandatory, 2, TourCategory.StandAlone,
                new[] { 1.0, 2.0 }, new[] { 0.1, 0.2 }, new[] { 3.0 }, new[] { 0.3 }, new[] { 2.0 }, new[] { -0.5 });
            Assert.Throws<ModelFrameworkException>(() => escort.ExponentiatedUtility);

            Assert.Equal(Math.Exp(0.5 + 0.5 + 0.9 - 1.0), escort.CalculateExponentiatedUtility(), 12);
            // The property then holds exp(0.9), the 3 × 0.3 term alone, not the full value the
            // call returned.
            Assert.Equal(Math.Exp(0.9), escort.ExponentiatedUtility, 12);
        }

        [Fact]
        public void TimeSlotPeriodsAndConversions()
        {
            Assert.True(TimeSlot._7AM.IsAMPeakPeriod());
            Assert.True(TimeSlot._12Noon.IsMidDayPeriod() && TimeSlot._12Noon.IsLunchPeriod());
            Assert.True(TimeSlot._4PM.IsPMPeakPeriod());
            Assert.True(TimeSlot._10PM.IsNightPeriod() && TimeSlot._4AM.IsNightPeriod());
            Assert.True(TimeSlot._6PM.Is6PmToMidnight());
            Assert.False(TimeSlot._Midnight.Is6PmToMidnight());
            Assert.Equal(TravelPeriod.AMPeak, TimeSlot._8AM.ToTravelPeriod());
            Assert.Equal(TravelPeriod.Overnight, TimeSlot._2AM.ToTravelPeriod());

            Assert.Equal(12.0, TimeSlot._12Noon.ToMidnightBased24HrTime());
            Assert.Equal(0.0, TimeSlot._Midnight.ToMidnightBased24HrTime());
            Assert.Equal(TimeSlot._2AM, 2.0.ToTimeSlotFrom24HrTime());
            Assert.Equal(TimeSlot._3_30AM, 3.75.ToTimeSlotFrom24HrTime());
            Assert.Equal(48, TimeSlotExtensions.NumberOfTimeSlots());
        }
    }
}
