/*
 * Checks the stop-generation alternatives: how up to two stops are split over purposes 1 and 2,
 * how availability rules limit what a multinomial logit can pick, and how a stop-time alternative
 * builds its utility from a shared value array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace ModelFramework.Tests
{
    public class StopGenerationTests
    {
        /// <summary>
        /// Sets up at most two stops over purposes 1 and 2 with all-zero coefficients; intrinsic
        /// values 0 to n-1 are handed out in alternative order, and the listed indexes are made
        /// unavailable.
        /// </summary>
        private static StopGenAlternativeManager Manager(int nIntrinsicValues, List<int> unavailable)
        {
            var none = new double[0];
            return new StopGenAlternativeManager(2, new List<int> { 1, 2 },
                Enumerable.Range(0, nIntrinsicValues).Cast<object>().ToArray(), unavailable,
                Enumerable.Repeat(0.0, 6).ToArray(), none, none,
                new[] { none }, Enumerable.Repeat(none, 6).ToArray(), new RecalculationFlag());
        }

        [Fact]
        public void ManagerGeneratesEverySplitOfStopsOverPurposes()
        {
            var manager = Manager(6, new List<int>());

            var splits = manager.Alternatives.Select(a => string.Join("+", a.StopPurposeIds.Zip(a.StopCounts, (p, c) => p + "x" + c)));
            Assert.Equal(new[] { "", "1x1", "2x1", "1x2", "1x1+2x1", "2x2" }, splits);
            Assert.Equal(new[] { 0, 1, 1, 2, 2, 2 }, manager.Alternatives.Select(a => a.TotalStops));
            Assert.Equal(Enumerable.Range(0, 6).Cast<object>(), manager.Alternatives.Select(a => a.IntrinsicValue));

            // Six splits need exactly six intrinsic values, so seven is a configuration error.
            var error = Assert.Throws<ModelFrameworkException>(() => Manager(7, new List<int>()));
            Assert.StartsWith("ConfigurationError", error.Message);
        }

        [Fact]
        public void AvailabilityRulesDecideWhatTheLogitCanChoose()
        {
            // Index 4, the 1x1+2x1 split, stays unavailable throughout.
            var manager = Manager(6, new List<int> { 4 });
            var logit = new MultinomialLogit(new MonteCarlo(new ReproducibleRandom(9)));
            // 300 seeded draws collect the intrinsic values that the logit can still return.
            Func<List<object>> choices = () => Enumerable.Range(0, 300)
                .Select(i => logit.Choose(manager.Alternatives.Cast<IAlternative>().ToArray(), i).IntrinsicValue).Distinct().OrderBy(v => v).ToList();

            manager.MaxAvailableStops = 1;
            manager.AllowNoStops = false;
            manager.UpdateAvailability();
            // At most one stop with no empty alternative leaves only the two one-stop splits.
            Assert.Equal(new object[] { 1, 2 }, choices());

            manager.MaxAvailableStops = 2;
            manager.AllowNoStops = true;
            manager.UpdateAvailability();
            // With two stops and no stops both allowed, everything but the excluded index 4 can be
            // chosen.
            Assert.Equal(new object[] { 0, 1, 2, 3, 5 }, choices());
        }

        [Fact]
        public void StopTimeUtilityComesFromSharedValuesAndAsc()
        {
            var values = new[] { 1.0, 2.0 };
            var stopTime = new StopTimeAlternative("early", 1, values, new[] { 0.5, 0.25 }) { ASC = 0.3 };

            // The utility is 0.5 × 1 + 0.25 × 2 plus the ASC 0.3.
            Assert.Equal(Math.Exp(0.5 + 0.5 + 0.3), stopTime.CalculateExponentiatedUtility(), 12);
            // The alternative reads the caller's array when it calculates, so the changed value
            // shows at once: 0.5 + 1.5 + 0.3.
            values[1] = 6.0;
            Assert.Equal(Math.Exp(0.5 + 1.5 + 0.3), stopTime.CalculateExponentiatedUtility(), 12);
        }
    }
}
