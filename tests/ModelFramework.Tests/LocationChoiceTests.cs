/*
 * Checks how segment values pick coefficients and how zone data becomes location sizes and
 * location choices. Segment definitions and coefficient maps are parsed from JSON, bound to data
 * references and applied to alternatives; size functions read employment and household columns for
 * zones 3 to 5, and the factory picks the plain, segmented or cacheable class from its inputs.
 * Location sets then draw among locations with weights taken from their sizes, using a seeded
 * random source so that draws can be replayed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModelFramework.Extensions;
using Utils;
using Xunit;
using static ModelFramework.Tests.TestSupport;

namespace ModelFramework.Tests
{
    public class LocationChoiceTests
    {
        /// <summary>
        /// Carries only the segment definitions, which UpdateSegmentations reads.
        /// </summary>
        private class Segmented : ISegmented
        {
            public SegmentDefinition[] SegmentDefinitions { get; set; }
        }

        /// <summary>
        /// Each element of the JSON array becomes one name-to-value dictionary.
        /// </summary>
        private static List<Dictionary<string, object>> Parse(string json)
        {
            return Serializer.Deserialize<List<Dictionary<string, object>>>(json);
        }

        /// <summary>
        /// 'age' reads column 1 of the person data with values 1 to 3; 'inc' reads column 0 of the
        /// household data with values 0 and 1 and tolerates values outside them. Each map row is
        /// one alternative and each column one segment value, written at the given offset of the
        /// durable or transient coefficient vector.
        /// </summary>
        private const string PersonAndHouseholdSegments =
            "[{'Name':'age','DataRef':'person','Offset':1,'DataRange':[1,2,3]}, {'Name':'inc','DataRef':'hh','Offset':0,'DataRange':[0,1],'AllowOutOfRangeValues':true}]";
        private const string AgeMap = "{'Vector':'durable','Segment':0,'Offset':1,'Coefficients':[[0.1,0.2,0.3],[1.1,1.2,1.3]]}";
        private const string IncomeMap = "{'Vector':'Transient','Segment':1,'Offset':0,'Coefficients':[[5,6],[7,8]]}";

        private static Segmented Segments(IDataReference person, IDataReference household)
        {
            var definitions = new SegmentDefinitionFactory(Serializer).CreateSegmentDefinitions(
                Parse(PersonAndHouseholdSegments), Parse("[" + AgeMap + "," + IncomeMap + "]"));
            definitions[0].DataReference = person;
            definitions[1].DataReference = household;
            return new Segmented { SegmentDefinitions = definitions };
        }

        private static List<IAlternative> TwoAlternatives()
        {
            var flag = new RecalculationFlag();
            return new List<IAlternative>
            {
                new Alternative("a", 0, new double[2], new double[1], new double[2], new double[1], flag),
                new Alternative("b", 0, new double[2], new double[1], new double[2], new double[1], flag),
            };
        }

        [Fact]
        public void SegmentValuesSetTheAlternativesCoefficients()
        {
            // Age 2 is the second of 1, 2, 3, so column 1 of the age map (0.2 and 1.2) lands at
            // durable offset 1 and offset 0 stays 0; income 1 selects 6 and 8 from the transient
            // map, which fills the mutable coefficients.
            var segmented = Segments(CreateDataReference("{'name':'person','type':'array','data':[[30,2]]}"),
                                     CreateDataReference("{'name':'hh','type':'array','data':[[1]]}"));
            var alternatives = TwoAlternatives();

            Assert.True(segmented.UpdateSegmentations(alternatives));
            Assert.Equal(new[] { 0.0, 0.2 }, alternatives[0].CoefficientsForDurableData);
            Assert.Equal(new[] { 0.0, 1.2 }, alternatives[1].CoefficientsForDurableData);
            Assert.Equal(new[] { 6.0 }, alternatives[0].CoefficientsForMutableData);
            Assert.Equal(new[] { 8.0 }, alternatives[1].CoefficientsForMutableData);
        }

        [Fact]
        public void SegmentValuesOutOfRangeAndBadConfigurations()
        {
            var person = CreateDataReference("{'name':'person','type':'array','data':[[30,2]]}");
            var household = CreateDataReference("{'name':'hh','type':'array','data':[[1]]}");
            var segmented = Segments(person, household);
            var alternatives = TwoAlternatives();
            segmented.UpdateSegmentations(alternatives);

            ((double[])household.AllData[0])[0] = 5;
            segmented.UpdateSegmentations(alternatives);
            Assert.Equal(new[] { 0.0 }, alternatives[0].CoefficientsForMutableData);
            Assert.Equal(new[] { 0.0 }, alternatives[1].CoefficientsForMutableData);

            ((double[])person.AllData[0])[1] = 9;
            Assert.Throws<ArgumentOutOfRangeException>(() => segmented.UpdateSegmentations(alternatives));

            // With two person rows the update throws a ModelFrameworkException, although both ages
            // are in range.
            segmented.SegmentDefinitions[0].DataReference = CreateDataReference("{'name':'person','type':'array','data':[[30,2],[40,1]]}");
            Assert.Throws<ModelFrameworkException>(() => segmented.UpdateSegmentations(alternatives));

            // A map naming segment 5 when only two segments exist fails at creation with a
            // configuration error.
            var error = Assert.Throws<ModelFrameworkException>(() => new SegmentDefinitionFactory(Serializer).CreateSegmentDefinitions(
                Parse(PersonAndHouseholdSegments),
                Parse("[" + AgeMap + "," + IncomeMap + ",{'Vector':'durable','Segment':5,'Offset':0,'Coefficients':[[1,2,3],[1,2,3]]}]")));
            Assert.StartsWith("ConfigurationError", error.Message);
        }

        /// <summary>
        /// Zones 1 to 6 with employment and households; locations 3 to 5 read zones 3 to 5.
        /// </summary>
        private static IDataReference Zones()
        {
            return CreateDataReference("{'name':'zones','type':'array','columns':['zone','emp','hh'],'data':[[1,0,0],[2,0,0],[3,10,1],[4,0,0],[5,0,3],[6,9,9]]}");
        }

        /// <summary>
        /// Copies the emp and hh columns into the two durable value columns of each location, as
        /// the LocationValues check below shows.
        /// </summary>
        private static readonly List<ArrayToArrayMap> EmploymentAndHouseholds = new List<ArrayToArrayMap> { new ArrayToArrayMap(1, 0, 2) };
        private static readonly SizeFunctionFactory SizeFactory = new SizeFunctionFactory(Serializer, new SegmentDefinitionFactory(Serializer));
        private const string IncomeSegment = "[{'Name':'inc','DataRef':'hh','Offset':0,'DataRange':[1,2]}]";

        /// <summary>
        /// Builds locations 3 to 5 with durable coefficients 1 and 2 on emp and hh, then loads the
        /// zone values; when segment and map JSON are given, the factory returns a segmented
        /// subclass.
        /// </summary>
        private static SizeFunction CreateSizeFunction(string transientCoeffs, double lsm = 0.5, string segments = null, string maps = null)
        {
            var definition = Serializer.Deserialize<Dictionary<string, object>>(
                "{'lsm':" + lsm + ",'useExpCoeffs':false,'locationStart':3,'locationEnd':5,'durableCoeffs':[1,2],'transientCoeffs':" + transientCoeffs + "}");
            var size = SizeFactory.CreateSizeFunction(definition, segments == null ? null : Parse(segments), maps == null ? null : Parse(maps));
            size.InitializeDurableLocationValues(Zones(), EmploymentAndHouseholds);
            return size;
        }

        /// <summary>
        /// Rounds to 9 places so that values reached by different orders of operations compare
        /// equal.
        /// </summary>
        private static IEnumerable<double> Rounded(IEnumerable<double> values)
        {
            return values.Select(v => Math.Round(v, 9));
        }

        [Fact]
        public void SizeFunctionFromZonesFollowsLogOrExpMode()
        {
            var size = CreateSizeFunction("[0.5]");

            Assert.Equal(typeof(SizeFunction), size.GetType());
            Assert.Equal(new double[,] { { 10, 1 }, { 0, 0 }, { 0, 3 } }, size.LocationValues);
            size.TransientValues = new double[,] { { 1 }, { 2 }, { 2 } };
            // Sizes are 10 + 2 + 0.5, 0 + 0 + 1 and 0 + 6 + 1.
            Assert.Equal(Rounded(new[] { 0.5 * Math.Log(12.5), 0.0, 0.5 * Math.Log(7) }), Rounded(size.FunctionValues));
            size.UseExpValues = true;
            // Exp mode gives size raised to lsm, here square roots; the indexer takes a location
            // number, so [4] is the second location.
            Assert.Equal(Rounded(new[] { Math.Sqrt(12.5), 1.0, Math.Sqrt(7) }), Rounded(size.FunctionValues));
            Assert.Equal(1.0, size[4], 9);
        }

        [Fact]
        public void SegmentedSizeFunctionsSwitchCoefficients()
        {
            const string employmentMap = "[{'Vector':'durable','Segment':0,'Offset':0,'Coefficients':[[1,3]]}]";
            // The map sets the emp coefficient to 1 for income 1 and to 3 for income 2.
            var segmented = (SizeFunctionWithSegmentation)CreateSizeFunction("[0.5]", 0.5, IncomeSegment, employmentMap);
            Assert.Equal(typeof(SizeFunctionWithSegmentation), segmented.GetType());
            segmented.TransientValues = new double[,] { { 1 }, { 2 }, { 2 } };
            segmented.UseExpValues = true;

            Assert.False(segmented.SetCurrentSegmentationValue("hh", new object[] { 2 }, true));
            // Income 2 makes location 3 weigh 30 + 2 + 0.5 = 32.5; the others have no employment
            // and keep their sizes. The call reports false here even though the values change, and
            // it reports false for 'person' as well.
            Assert.Equal(Rounded(new[] { Math.Sqrt(32.5), 1.0, Math.Sqrt(7) }), Rounded(segmented.FunctionValues));
            segmented.SetCurrentSegmentationValue("hh", new object[] { 1 }, true);
            Assert.Equal(Rounded(new[] { Math.Sqrt(12.5), 1.0, Math.Sqrt(7) }), Rounded(segmented.FunctionValues));
            Assert.False(segmented.SetCurrentSegmentationValue("person", new object[] { 2 }, true));

            // With no transient coefficients the factory returns the cacheable class and sizes are
            // durable only: 30 + 2 = 32, 0 and 0 + 6 = 6 for income 2, and 12 for location 3 under
            // income 1. A zero size gives 0 in exp mode.
            var cacheable = (SizeFunctionWithSegmentationCacheable)CreateSizeFunction("[]", 0.5, IncomeSegment, employmentMap);
            Assert.Equal(typeof(SizeFunctionWithSegmentationCacheable), cacheable.GetType());
            cacheable.UseExpValues = true;
            cacheable.SetCurrentSegmentationValue("hh", new object[] { 2 }, true);
            Assert.Equal(Rounded(new[] { Math.Sqrt(32), 0.0, Math.Sqrt(6) }), Rounded(cacheable.FunctionValues));
            cacheable.SetCurrentSegmentationValue("hh", new object[] { 1 }, true);
            Assert.Equal(Rounded(new[] { Math.Sqrt(12), 0.0, Math.Sqrt(6) }), Rounded(cacheable.FunctionValues));

            // A segment value given before the location values leaves NaN until they come.
            var early = (SizeFunctionWithSegmentationCacheable)SizeFactory.CreateSizeFunction(Serializer.Deserialize<Dictionary<string, object>>(
                "{'lsm':0.5,'useExpCoeffs':false,'locationStart':3,'locationEnd':5,'durableCoeffs':[1,2],'transientCoeffs':[]}"), Parse(IncomeSegment), Parse(employmentMap));
            early.SetCurrentSegmentationValue("hh", new object[] { 2 }, true);
            Assert.All(early.FunctionValues, v => Assert.True(double.IsNaN(v)));
            // Loading the location values afterwards fills in the values for the income already
            // chosen, with no second segment call.
            early.InitializeDurableLocationValues(Zones(), EmploymentAndHouseholds);
            early.UseExpValues = true;
            Assert.Equal(Rounded(new[] { Math.Sqrt(32), 0.0, Math.Sqrt(6) }), Rounded(early.FunctionValues));
        }

        /// <summary>
        /// Size 12.5, 0 and 7 for locations 3, 4 and 5.
        /// </summary>
        private static SizeFunction LocationSizes()
        {
            var size = CreateSizeFunction("[0.5]", 1.0);
            size.TransientValues = new double[,] { { 1 }, { 0 }, { 2 } };
            return size;
        }

        [Fact]
        public void LocationChoiceFollowsCumulativeWeights()
        {
            var random = new ReproducibleRandom(5);
            var locations = new LocationAlternativeSet(3, 5, new[] { 0.0 }, new double[0], LocationSizes(), new MonteCarloRandomGenerator(5));
            // Choosing before any location values are set throws.
            Assert.Throws<InvalidOperationException>(() => locations.Choose(0));
            // With zero location values and no transient data, each weight is the location's size,
            // 12.5, 0 and 7, which sum to the 19.5 checked below.
            locations.LocationValues = new double[3, 1];
            locations.TransientValues = null;

            var seeded = Enumerable.Range(0, 100).Select(i => locations.Choose(i)).ToList();
            // Location 4 has weight 0, so it is never drawn.
            Assert.Equal(new[] { 3, 5 }, seeded.Distinct().OrderBy(x => x));

            // With a replayable source, the draw for each index scaled to 19.5 picks location 3
            // below 12.5 and location 5 from there up, since location 4's interval is empty.
            locations.ReproducibleRandom = random;
            Assert.Equal(19.5, locations.SumExpUtility, 9);
            for (int index = 0; index < 100; index++)
            {
                Assert.Equal(random[index, 19.5] < 12.5 ? 3 : 5, locations.Choose(index));
            }

            // All coefficients are 0, so every size is 0 and nothing can be chosen; Choose throws
            // instead of returning a location.
            var empty = new SizeFunction(3, 5, new[] { 0.0, 0.0 }, new[] { 0.0 }, 1.0, false);
            empty.InitializeDurableLocationValues(Zones(), EmploymentAndHouseholds);
            empty.TransientValues = new double[3, 1];
            var nowhere = new LocationAlternativeSet(3, 5, new[] { 0.0 }, new double[0], empty, null) { ReproducibleRandom = random };
            nowhere.LocationValues = new double[3, 1];
            nowhere.TransientValues = null;
            Assert.Throws<InvalidOperationException>(() => nowhere.Choose(0));
        }

        [Fact]
        public void SegmentValueChangesLocationCoefficientsAndChoice()
        {
            var definitions = new SegmentDefinitionFactory(Serializer).CreateSegmentDefinitions(
                Parse(IncomeSegment), Parse("[{'Vector':'durable','Segment':0,'Offset':0,'Coefficients':[[0,-50]]}]"));
            var locations = new LocationAlternativeSetWithSegmentation(3, 5, new[] { 0.0 }, new double[0], LocationSizes(), null, definitions)
            {
                ReproducibleRandom = new ReproducibleRandom(5)
            };
            // Only location 5 carries the segmented term.
            locations.LocationValues = new double[,] { { 0 }, { 0 }, { 1 } };
            locations.TransientValues = null;

            // Income 1 gives location 5 a coefficient of 0, so it keeps its 7 of the 19.5 weight
            // and turns up among 100 draws; income 2 makes its utility -50, so its weight all but
            // vanishes and every draw lands on location 3.
            locations.SetCurrentSegmentationValue("hh", new object[] { 1 }, true);
            Assert.Contains(5, Enumerable.Range(0, 100).Select(i => locations.Choose(i)));
            locations.SetCurrentSegmentationValue("hh", new object[] { 2 }, true);
            Assert.All(Enumerable.Range(0, 100).Select(i => locations.Choose(i)), location => Assert.Equal(3, location));
        }
    }
}
