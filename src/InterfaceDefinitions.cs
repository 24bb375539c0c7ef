namespace ModelFramework
{
    #region Using Directives
    using System;
    using System.Collections;
    using System.Collections.Generic;
    #endregion

    /// <summary>
    /// age range type which is associated with a person
    /// </summary>
    public enum AgeTypeEnum
    {
        /// <summary>
        /// Starts at 1, so the default value 0 of this type is not a named age band.
        /// </summary>
        Age00To05 = 1,
        Age06To12,       
        Age13To15,          
        Age16To17,          
        Age18To24,
        Age25To34,
        Age35To44,
        Age45To54,
        Age55To64,
        Age65To74,    
        Age75To84,
        Age85Plus,          
    } 

    /// <summary>
    /// 30 minute time periods, starting at 3:00AM arbitrary time point
    /// </summary>
    public enum TimeSlot
    {
        #region 3AM-based Time Periods
        /// <summary>
        /// Each value is the slot index from 3 a.m.: value = 2 × (hours after 3 a.m.) + 1 for a
        /// half hour, so _12Noon is 18 and _2_30AM is 47. PersonTourDaySlots casts these directly
        /// to array indexes and parses names in ConvertSlotToSlotName, so the order and the leading
        /// underscore must be kept.
        /// </summary>
        _3AM = 0,
        _3_30AM = 1,
        _4AM,
        _4_30AM,
        _5AM,
        _5_30AM,
        _6AM,
        _6_30AM,
        _7AM,
        _7_30AM,
        _8AM,
        _8_30AM,
        _9AM,
        _9_30AM,
        _10AM,
        _10_30AM,
        _11AM,
        _11_30AM,

        _12Noon,
        _12_30PM,
        _1PM,
        _1_30PM,
        _2PM,
        _2_30PM,
        _3PM,
        _3_30PM,
        _4PM,
        _4_30PM,
        _5PM,
        _5_30PM,
        _6PM,
        _6_30PM,
        _7PM,
        _7_30PM,
        _8PM,
        _8_30PM,
        _9PM,
        _9_30PM,
        _10PM,
        _10_30PM,
        _11PM,
        _11_30PM,

        /// <summary>
        /// The slots after midnight still belong to the same 3 a.m.-based day.
        /// </summary>
        _Midnight,
        _12_30AM,
        _1AM,
        _1_30AM,
        _2AM,
        _2_30AM
        #endregion

    }

    /// <summary>
    /// Enumerates the different travel periods used in the IXXI network that might cause travel to be slower.
    /// </summary>
    public enum TravelPeriod
    {
        /// <summary>
        /// The 7am-10am period of time
        /// </summary>
        AMPeak = 0,

        /// <summary>
        /// The 10am-3pm period of time
        /// </summary>
        Midday = 1,

        /// <summary>
        /// The 3pm-7pm period of time
        /// </summary>
        PMPeak = 2,

        /// <summary>
        /// The 7pm-7am period of time
        /// </summary>
        Overnight = 3
    }

    /// <summary>
    /// Interface for an alternative
    /// </summary>
    public interface IAlternative
    {
        #region Public Properties

        /// <summary>
        /// Gets IntrinsicValue.
        /// </summary>
        object IntrinsicValue { get; }

        /// <summary>
        /// Gets ASC.
        /// </summary>
        double ASC { get; }

        /// <summary>
        /// Gets CoefficientsForDurableData.
        /// </summary>
        double[] CoefficientsForDurableData { get; }

        /// <summary>
        /// Gets DurableValues.
        /// </summary>
        double[] DurableValues { get; }

        /// <summary>
        /// Gets AltSpecificValues.
        /// </summary>
        double[] AltSpecificValues { get; set; }

        /// <summary>
        /// Gets CoefficientsForMutableData.
        /// </summary>
        double[] CoefficientsForMutableData { get; }

        /// <summary>
        /// Gets MutableValues.
        /// </summary>
        double[] MutableValues { get; }

        /// <summary>
        /// Gets or sets IsEligible.
        /// </summary>
        bool IsEligible { get; set; }

        /// <summary>
        /// Gets ExponentiatedUtility.
        /// </summary>
        double ExponentiatedUtility { get; }
        #endregion

        #region Public Methods

        /// <summary>
        /// This method updates the target data based on an input sample number - multiple utility equations where
        /// this alternative is an intercept can be updated simultaneously.
        /// </summary>
        /// <returns>
        /// The exponentiated utility
        /// </returns>
        double CalculateExponentiatedUtility();
        #endregion
    }

    /// <summary>
    /// The i data reference.
    /// </summary>
    public interface IDataReference : IEnumerable
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the name of the table on which the reference exists
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Specifies whether the reference is for reading or writing output
        /// </summary>
        bool IsOutput { get; set; }

        /// <summary>
        /// Preferred number of rows to load or process at one time
        /// </summary>
        int SuggestedChunkSize { get; set; }

        /// <summary>
        /// The list of field names for the data table
        /// </summary>
        IList<string> DataNames { get; set; }
        
        /// <summary>
        /// The entire data set. For array reference types, compatibility checks are applied at the set operation.
        /// </summary>
        IList AllData { get; set; }
        #endregion
    }

    /// <summary>
    /// Interface which allows an object to be used to compute logsums
    /// This is required for models which depend on upstream computations, 
    /// since it is impractical for a model to iterate through each (start, end) pair
    /// </summary>
    public interface ILogsum
    {
        #region Public Methods

        /// <summary>
        /// Compute and return the logsums for each leaf in a logit model
        /// </summary>
        /// <param name="startLocation">
        /// The start Location.
        /// </param>
        /// <param name="endLocation">
        /// The end Location.
        /// </param>
        /// <returns>
        /// The array of exponentiated utilities.
        /// </returns>
        double[] ComputeLogsums(int startLocation, int endLocation);
        #endregion
    }

    /// <summary>
    /// Interface for the memory implementation of IDataReference
    /// </summary>
    public interface IMemoryDataReference
    {
        #region Public Methods

        /// <summary>
        /// Allocate memory for the number of rows
        /// </summary>
        /// <param name="nRows">
        /// The n Rows.
        /// </param>
        void AllocateDataRows(int nRows);
        #endregion
    }

    /// <summary>
    /// Defines the methods which are required for a Monte Carlo pseudo RNG
    /// </summary>
    public interface IMonteCarlo
    {
        #region Public Methods

        /// <summary>
        /// Use MC random generator to choose among a set of unordered alternatives that vary in probability
        /// </summary>
        /// <param name="exponentiatedUtilities">
        /// The exponentiated Utilities.
        /// </param>
        /// <param name="sumOfExponentiatedUtilities">
        /// The sum Of Exponentiated Utilities.
        /// </param>
        /// <param name="randomIndex">
        /// The random Index.
        /// </param>
        /// <returns>
        /// </returns>
        int ChooseAmongWeightedAlternatives(double[] exponentiatedUtilities, double sumOfExponentiatedUtilities, int randomIndex);

        /// <summary>
        /// Use MC random generator to choose among a set of unordered alternatives that are equally weighted
        /// </summary>
        /// <param name="nAlternatives">
        /// The n Alternatives.
        /// </param>
        /// <param name="randomIndex">
        /// The random Index.
        /// </param>
        /// <returns>
        /// </returns>
        int ChooseAmongEquallyWeightedAlternatives(int nAlternatives, int randomIndex);

        /// <summary>
        /// Use MC random generator to choose among a set of ordered alternatives
        /// </summary>
        /// <param name="cumulativeProbabilities">
        /// The cumulative Probabilities.
        /// </param>
        /// <param name="randomIndex">
        /// The random Index.
        /// </param>
        /// <returns>
        /// </returns>
        int ChooseAmongOrderedAlternatives(double[] cumulativeProbabilities, int randomIndex);

        /// <summary>
        /// The get double in non negative interval.
        /// </summary>
        /// <param name="maxValue">
        /// The max Value.
        /// </param>
        /// <param name="randomIndex">
        /// </param>
        /// <returns>
        /// </returns>
        double GetDoubleInNonNegativeInterval(double maxValue, int randomIndex);

        /// <summary>
        /// The shuffle list.
        /// </summary>
        /// <param name="list">
        /// The list.
        /// </param>
        /// <param name="randomIndex">
        /// The random Index.
        /// </param>
        void ShuffleList(IList list, int randomIndex);
        #endregion
    }

    /// <summary>
    /// The i nested logit.
    /// </summary>
    public interface INestedLogit
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets NestedLogit.
        /// </summary>
        NestedLogit NestedLogit { get; set; }

        /// <summary>
        /// Gets or sets NestAlternatives.
        /// </summary>
        NestAlternative[] NestAlternatives { get; set; }
        #endregion
    }

    /// <summary>
    /// The i ordered logit.
    /// </summary>
    public interface IOrderedLogit
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets OrderedLogit.
        /// </summary>
        OrderedLogit OrderedLogit { get; set; }
        #endregion
    }

    /// <summary>
    /// Interface for the output destination of IDataReference. 
    /// The implementing type must implement BindTo if it is to support memory-based transfers.
    /// </summary>
    public interface IOutputDataReference
    {
        #region Public Methods

        /// <summary>
        /// Perform final data store operations, like disconnect from an adapter
        /// <returns>
        /// Count of rows saved
        /// </returns>
        /// </summary>
        int SaveData();
        
        /// <summary>
        /// The add data.
        /// </summary>
        /// <param name="o">
        /// The o.
        /// </param>
        void AddData(object o);
        #endregion
    }

    /// <summary>
    /// The i python manager.
    /// </summary>
    public interface IPythonManager
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets Executable.
        /// </summary>
        string Executable { get; set; }
        #endregion

        #region Public Methods

        /// <summary>
        /// The start.
        /// </summary>
        /// <param name="filespec">
        /// The filespec.
        /// </param>
        /// <param name="pathtoScripts">
        /// The pathto Scripts.
        /// </param>
        void Start(string filespec, string pathtoScripts);

        /// <summary>
        /// The add exited handler.
        /// </summary>
        /// <param name="handler">
        /// The handler.
        /// </param>
        void AddExitedHandler(EventHandler handler);

        /// <summary>
        /// The clear exited handlers.
        /// </summary>
        void ClearExitedHandlers();
        #endregion
    }

    /// <summary>
    /// Defines the methods which are required for an RNG
    /// </summary>
    public interface IRandom
    {
        #region Public Methods

        /// <summary>
        /// The get double in non negative interval.
        /// </summary>
        /// <param name="maxValue">
        /// The max Value.
        /// </param>
        /// <returns>
        /// </returns>
        double GetDoubleInNonNegativeInterval(double maxValue);

        /// <summary>
        /// The set seed value.
        /// </summary>
        /// <param name="seed">
        /// The seed.
        /// </param>
        void SetSeedValue(int seed);

        /// <summary>
        /// The get int in non negative interval.
        /// </summary>
        /// <param name="maxValue">
        /// The max Value.
        /// </param>
        /// <returns>
        /// </returns>
        int GetIntInNonNegativeInterval(int maxValue);
        #endregion
    }

    /// <summary>
    /// The i segmented.
    /// </summary>
    public interface ISegmented
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets SegmentDefinitions.
        /// </summary>
        SegmentDefinition[] SegmentDefinitions { get; set; }
        #endregion
    }

    /// <summary>
    /// The i serializer.
    /// </summary>
    public interface ISerializer
    {
        #region Public Methods

        /// <summary>
        /// The deserialize.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <typeparam name="T">
        /// </typeparam>
        /// <returns>
        /// </returns>
        T Deserialize<T>(string source);

        /// <summary>
        /// The deserialize file.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <typeparam name="T">
        /// </typeparam>
        /// <returns>
        /// </returns>
        T DeserializeFile<T>(string source);

        /// <summary>
        /// The serialize.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <returns>
        /// </returns>
        string Serialize(object source);
        #endregion
    }

    /// <summary>
    /// The i size function consumer.
    /// </summary>
    public interface ISizeFunctionConsumer
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets SizeFunction.
        /// </summary>
        SizeFunction SizeFunction { get; set; }
        #endregion
    }

    /// <summary>
    /// The validate interface.
    /// </summary>
    public interface IValidate
    {
        #region Public Methods

        /// <summary>
        /// The validate.
        /// </summary>
        /// <returns>
        /// Array of error messages or empty list
        /// </returns>
        IList<string> Validate();
        #endregion
    }

    /// <summary>
    /// Indicates what type of tour is created
    /// </summary>
    public enum TourCategory
    {
        // first value must = 0
        Mandatory = 0,
        /// <summary>
        /// Takes the value 1 from its place after Mandatory.
        /// </summary>
        StandAlone,

        /// <summary>
        /// Negative, so it is set apart from the values counted from 0.
        /// </summary>
        NoEscort = -1
    }
}
