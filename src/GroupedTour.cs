using System;
using System.Collections;
using ModelFramework.Extensions;

namespace ModelFramework
{
    /// <summary>
    /// Container for properties of a tour grouped with a tour made by another person
    /// </summary> 
    public class GroupedTour
    {
        //these are references to objects which would allow us to walk the grouping structure back and forth..
        private GroupedTour outGroup;
        private GroupedTour inGroup;

        #region INTRINSIC PROPERTIES

        /// <summary>
        /// Container for properties of a tour grouped with a tour made by another person.
        /// </summary>
        /// <param name="personId">Integer id of person person</param>
        /// <param name="tourId">Integer id of contianing tour</param>
        /// <param name="homeZone">Home zone. Used for sizing EngorageZonalHousehold array. Also used to assign tour destination.</param>
        /// <param name="schoolZone">School Zone. Used for sizing EngorageZonalHousehold array.</param>
        /// <param name="arrival">Arrival time 24 hr format</param>
        /// <param name="departure">Departure time 24 hr format</param>
        /// <param name="age">Age of tour taker</param>
        /// <param name="personTypeId">1H or 2H or OH</param>
        public GroupedTour(int personId, int tourId, int homeZone, int schoolZone, float arrival, float departure,
                           AgeTypeEnum age, int personTypeId, IList tour, bool hasChild1SAH)
        {
            PersonId = personId;
            TourId = tourId;
            HomeZone = homeZone;
            SchoolZone = schoolZone;
            Arrival = arrival;
            Departure = departure;
            // The slots are worked out once here from the 24 hour times; Arrival and Departure
            // have protected setters, so the two forms cannot drift apart through the public
            // surface.
            ArrivalSlot = ((double)arrival).ToTimeSlotFrom24HrTime();     //time slot made from Arrival, for convenience
            DepartureSlot = ((double)departure).ToTimeSlotFrom24HrTime(); //time slot made from Departure, for convenience
            // Until a group is attached, the youngest person on each leg is the tour taker.
            Age = OutLowAge = InLowAge = age;
            PersonTypeId = personTypeId;
            // Each leg starts by counting only the tour taker. For type 2, NumberEscortedOut and
            // NumberEscortedIn are 1; any other type id sets no flag, so both counts stay 0.
            switch (personTypeId)
            {
                case 1:
                    OutType1 = 1;
                    InType1 = 1;
                    break;
                case 2:
                    OutType2 = 1;
                    InType2 = 1;
                    break;
                case 3:
                    OutType3 = 1;
                    InType3 = 1;
                    break;
            }
            // The list reference is stored as given, not copied.
            ChildTour = tour;
            HasChild1SAH = hasChild1SAH;
            //Default each group member to "NoEscort"
            OutEscortCategory = TourCategory.NoEscort;
            InEscortCategory = TourCategory.NoEscort;
        }

        /// <summary>Integer id of person</summary>
        public int PersonId { get; protected set; }
        /// <summary>Integer id of containing tour</summary>
        public int TourId { get; protected set; }
        /// <summary>Home zone. Used for sizing ModelFramework.EngorageZonalHousehold array. Also used to assign tour destination.</summary>
        public int HomeZone { get; protected set; }
        /// <summary>School Zone. Used for sizing ModelFramework.EngorageZonalHousehold array.</summary>
        public int SchoolZone { get; protected set; }
        /// <summary>Arrival time in 24 hr format</summary>
        public float Arrival { get; protected set; }
        /// <summary>Departure time in 24 hr format</summary>
        public float Departure { get; protected set; }
        /// <summary>Arrival time in TimeSlot format made from actual Arrival time; more convenient for some computations</summary>
        public TimeSlot ArrivalSlot { get; protected set; }
        /// <summary>Departure time in TimeSlot format made from actual Departure time; more convenient for some computations</summary>
        public TimeSlot DepartureSlot { get; protected set; }
        /// <summary>Age group of tour taker</summary>
        public AgeTypeEnum Age { get; protected set; }
        /// <summary>Person type id of the tour taker (1, 2 or 3)</summary>
        public int PersonTypeId { get; protected set; }
        /// <summary>Allows us to pass the collection of childTourData into the GroupedTour Class.</summary>
        public IList ChildTour { get; protected set; }
        /// <summary>
        /// Set only by the constructor; this class does not use it otherwise.
        /// </summary>
        public bool HasChild1SAH { get; protected set; }

        #endregion
        #region TOUR OUT PROPERTIES

        /// <summary>Container for properties of a tour grouped with a tour made by another person</summary>
        public GroupedTour OutGroup
        {
            get { return outGroup; }
            set
            {
                // Assigning a group copies the escort fields from it once. Later changes on the
                // group are not seen here unless it is assigned again. A null value throws after
                // the field has been set, so outGroup ends up null while the copied fields keep
                // their old values.
                outGroup = value;
                OutEscortCategory = outGroup.OutEscortCategory;
                OutEscortPerson = outGroup.OutEscortPerson;
                OutEscortPersonNum = outGroup.OutEscortPersonNum;
                OutEscortTour = outGroup.OutEscortTour;
                OutLowAge = outGroup.OutLowAge;
            }
        }

        /// <summary>Indicator whether the tour in/out person typeID is 1 (i.e. 2 Child)</summary>
        public int OutType1 { get; set; }
        /// <summary>Indicator whether the tour in/out person typeID is 2 (i.e. 2 Child Adult)</summary>
        public int OutType2 { get; set; }
        /// <summary>Indicator whether the tour in/out person typeID is 3 (i.e. Other Hhld)</summary>
        public int OutType3 { get; set; }
        /// <summary>Age group of the youngest person who will accompany tour out taker</summary>
        public AgeTypeEnum OutLowAge { get; set; }
        /// <summary>Total number of people who will accompany tour out taker</summary>
        public int NumberEscortedOut { get { return OutType1 + OutType2 + OutType3; } }

        #endregion
        #region TOUR IN PROPERTIES
        /// <summary>Container for properties of a tour grouped with a tour made by another person</summary>
        public GroupedTour InGroup
        {
            get { return inGroup; }
            set
            {
                // Same one-time copy as OutGroup, for the in leg; a null value fails the same way.
                inGroup = value;
                InEscortCategory = inGroup.InEscortCategory;
                InEscortPerson = inGroup.InEscortPerson;
                InEscortPersonNum = inGroup.InEscortPersonNum;
                InEscortTour = inGroup.InEscortTour;
                InLowAge = inGroup.InLowAge;
            }
        }

        /// <summary>Indicator whether the tour in/out person typeID is 1 (i.e. 2 Child)</summary>
        public int InType1 { get; set; }
        /// <summary>Indicator whether the tour in/out person typeID is 2 (i.e. 2 Child Adult)</summary>
        public int InType2 { get; set; }
        /// <summary>Indicator whether the tour in/out person typeID is 3 (i.e. Other Hhld)</summary>
        public int InType3 { get; set; }
        /// <summary>Age group of the youngest person who will accompany tour in taker</summary>
        public AgeTypeEnum InLowAge { get; set; }
        /// <summary>Total number of people who will accompany tour in taker</summary>
        public int NumberEscortedIn { get { return InType1 + InType2 + InType3; } }

        #endregion

        #region OutEscortCategory

        /// <summary>Number of people accompanying tour taker</summary>
        public int OutEscortPersonNum { get; set; }
        /// <summary>List of people acommpanying tour taker</summary>
        public IList OutEscortPerson { get; set; }
        /// <summary>Type of escort accompanying first leg of tour; "Alone", "Custodial", "Noncustodial", "Stay At Home" etc.</summary>
        public TourCategory OutEscortCategory { get; set; }
        /// <summary>List of tours accompanying first leg of tour</summary>
        public IList OutEscortTour { get; set; }

        #endregion

        #region InEscortCategory

        /// <summary>Number of people accompanying tour taker</summary>
        public int InEscortPersonNum { get; set; }
        /// <summary>List of people acommpanying tour taker</summary>
        public IList InEscortPerson { get; set; }
        /// <summary>Type of escort accompanying last leg of tour; "Alone", "Custodial", "Noncustodial", "Stay At Home" etc.</summary>
        public TourCategory InEscortCategory { get; set; }
        /// <summary>List of tours accompanying last leg of tour</summary>
        public IList InEscortTour { get; set; }

        #endregion

        public int GetRandomIndex()
        {
            // The index depends only on PersonId and TourId, so the same person and tour get the
            // same draw on every run.
            return ReproducibleRandom.GetRandomIndex(PersonId, TourId);
        }

    }

}
