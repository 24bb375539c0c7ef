using System;

namespace ModelFramework.Extensions
{
    public static class TimeSlotExtensions
    {
		//
        // Indexed by time slot offset; model time slots start at 3:00 AM and are chunks of 30 minutes
        //
        private static TravelPeriod[] travelPeriodsByTimeSlotOffset = 
		{
		    TravelPeriod.Overnight,  //3:00 - 3:29 AM
		    TravelPeriod.Overnight,  //3:30 - 3:59 AM
		    TravelPeriod.Overnight,  //4:00 - 4:29 AM
		    TravelPeriod.Overnight,  //4:30 - 4:59 AM
		    TravelPeriod.Overnight,  //5:00 - 5:29 AM
		    TravelPeriod.Overnight,  //5:30 - 5:59 AM
		    TravelPeriod.Overnight,  //6:00 - 6:29 AM
			TravelPeriod.AMPeak,	 //6:30 - 6:59 AM
			TravelPeriod.AMPeak,	 //7:00 - 7:29 AM
			TravelPeriod.AMPeak,	 //7:30 - 7:59 AM
			TravelPeriod.AMPeak,	 //8:00 - 8:29 AM
			TravelPeriod.AMPeak,	 //8:30 - 8:59 AM
			TravelPeriod.Midday,	 //9:00 - 9:29 AM
			TravelPeriod.Midday,	 //9:30 - 9:59 AM
			TravelPeriod.Midday,	 //10:00 - 10:29 AM
			TravelPeriod.Midday,	 //10:30 - 10:59 AM
			TravelPeriod.Midday,	 //11:00 - 11:29 AM
			TravelPeriod.Midday,	 //11:30 - 11:59 AM
			TravelPeriod.Midday, 	 //12:00 - 12:29 PM
			TravelPeriod.Midday, 	 //12:30 - 12:59 PM
			TravelPeriod.Midday, 	 //1:00 - 1:29 PM
			TravelPeriod.Midday, 	 //1:30 - 1:59 PM
			TravelPeriod.Midday, 	 //2:00 - 2:29 PM
			TravelPeriod.Midday, 	 //2:30 - 2:59 PM
			TravelPeriod.Midday, 	 //3:00 - 3:29 PM
		    TravelPeriod.PMPeak, 	 //3:30 - 3:59 PM
		    TravelPeriod.PMPeak, 	 //4:00 - 4:29 PM
		    TravelPeriod.PMPeak, 	 //4:30 - 4:59 PM
		    TravelPeriod.PMPeak, 	 //5:00 - 5:29 PM
		    TravelPeriod.PMPeak, 	 //5:30 - 5:59 PM
		    TravelPeriod.PMPeak, 	 //6:00 - 6:29 PM
		    TravelPeriod.PMPeak, 	 //6:30 - 6:59 PM
			TravelPeriod.Overnight, //7:00 - 7:29 PM
			TravelPeriod.Overnight, //7:30 - 7:59 PM
		    TravelPeriod.Overnight, //8:00 - 8:29 PM
		    TravelPeriod.Overnight, //8:30 - 8:59 PM
		    TravelPeriod.Overnight, //9:00 - 9:29 PM
		    TravelPeriod.Overnight, //9:30 - 9:59 PM
		    TravelPeriod.Overnight, //10:00 - 10:29 PM
		    TravelPeriod.Overnight, //10:30 - 10:59 PM
		    TravelPeriod.Overnight, //11:00 - 11:29 PM
		    TravelPeriod.Overnight, //11:30 - 11:59 PM
		    TravelPeriod.Overnight, //12:00 - 12:29 AM
		    TravelPeriod.Overnight, //12:30 - 12:59 AM
		    TravelPeriod.Overnight, //1:00 - 1:29 AM
		    TravelPeriod.Overnight, //1:30 - 1:59 AM
		    TravelPeriod.Overnight, //2:00 - 2:29 AM
		    TravelPeriod.Overnight, //2:30 - 2:59 AM
		};

		/// <summary>
		/// Slots 7 to 11 cover 6:30 to 8:59 AM, matching the AMPeak entries in the table.
		/// </summary>
		public static bool IsAMPeakPeriod(this TimeSlot timeSlot)
        {
            return timeSlot >= TimeSlot._6_30AM && timeSlot <= TimeSlot._8_30AM;
        }

		public static bool IsMidDayPeriod(this TimeSlot timeSlot)
		{
			// Slot 12 is 9:00 AM and slot 24 is 3:00 to 3:29 PM.
			return timeSlot >= TimeSlot._9AM && timeSlot <= TimeSlot._3PM;
		}

		public static bool IsPMPeakPeriod(this TimeSlot timeSlot)
		{
			return timeSlot >= TimeSlot._3_30PM && timeSlot <= TimeSlot._6_30PM;
		}

        /// <summary>
        /// Night wraps past the end of the day: slots 32 to 47 are 7:00 PM to 2:59 AM, and slots 0
        /// to 6 are 3:00 to 6:29 AM.
        /// </summary>
        public static bool IsNightPeriod(this TimeSlot timeSlot)
        {
            return (timeSlot >= TimeSlot._7PM && timeSlot <= TimeSlot._2_30AM) ||
                    timeSlot <= TimeSlot._6AM;
        }

        public static bool Is6PmToMidnight(this TimeSlot timeSlot)
        {
            // Slot 30 is 6:00 PM, and the upper bound excludes 42 (midnight), so the last slot
            // included is 41 (11:30 PM).
            return (timeSlot >= TimeSlot._6PM && timeSlot < TimeSlot._Midnight);
        }

        public static bool IsLunchPeriod(this TimeSlot timeSlot)
		{
			// Slots 16 to 20 cover 11:00 AM to 1:29 PM.
			return timeSlot >= TimeSlot._11AM && timeSlot <= TimeSlot._1PM;
		}
        /// <summary>
        /// Returns the 30 minute time slot as a 24 hour time based on midnight. For example, slot 0 
        /// would be 3.0 (3:00 AM), slot 1 would be 3.5 (3:30 AM), slot 18 would be 12.0 (noon), etc.
        /// </summary>
        public static double ToMidnightBased24HrTime(this TimeSlot timeSlot)
        {
            // The modulo wraps late slots past midnight. For example, slot 42 gives 21 + 3 = 24,
            // and 24 % 24 = 0.0.
            return  (((int)timeSlot) / 2.0 + 3.0) % 24.0; // Model time slots start at 3:00 AM AND are chunks of 30 minutes
        }
        /// <summary>
        /// Returns the 30 minute time slot containing the given midnight-based 24 hour time. For example, 
        /// 3.0 (3:00 AM) would be slot 0, 12.0 (noon) would be slot 18, etc.
        /// </summary>
        public static TimeSlot ToTimeSlotFrom24HrTime(this double time24Hr)
        {
            // Adding 24 keeps times before 3:00 AM from going negative. For 2.0, (24 + 2 - 3) % 24
            // = 23, and 23 * 2 = slot 46. The int cast drops partial half hours.
            return (TimeSlot)((int)((24.0 + time24Hr - 3.0) % 24.0 * 2.0)); // Model time slots start at 3:00 AM AND are chunks of 30 minutes
        }

		public static TravelPeriod ToTravelPeriod(this TimeSlot timeSlot)
		{
		    var offset = (int) timeSlot;
			// The offset must be between 0 and 47, or the array index throws.
			return travelPeriodsByTimeSlotOffset[offset];
		}

		public static int NumberOfTimeSlots(this TimeSlot timeslot)
		{
			// This gives the number of enum members, not the highest value, and the instance
			// argument is ignored.
			return Enum.GetNames(typeof (TimeSlot)).Length;
		}

		public static int NumberOfTimeSlots()
		{
			return Enum.GetNames(typeof(TimeSlot)).Length;
		}
    }
}
