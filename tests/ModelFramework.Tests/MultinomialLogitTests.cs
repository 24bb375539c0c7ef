/*
 * Checks that MultinomialLogit.Choose, drawing through MonteCarlo from a seeded
 * ReproducibleRandom, skips an ineligible alternative and picks by cumulative exponentiated
 * utility at each of 200 draw indexes.
 */
using System;
using ModelFramework;
using Xunit;

namespace ModelFramework.Tests
{
    public class MultinomialLogitTests
    {
        [Fact]
        public void ChoiceFollowsCumulativeWeightsAndSkipsIneligible()
        {
            var flag = new RecalculationFlag();
            var none = new double[0];
            // Exponentiated utilities 1, 2 and 3 from the ASCs alone; the middle one is ineligible.
            var alternatives = new IAlternative[]
            {
                new Alternative("a", 0.0, none, none, none, none, flag),
                new Alternative("b", Math.Log(2), none, none, none, none, flag) { IsEligible = false },
                new Alternative("c", Math.Log(3), none, none, none, none, flag),
            };
            // The logit and the expected result below share this random, so the test relies on
            // random[index, 4.0] repeating the draw Choose makes for that index.
            var random = new ReproducibleRandom(17);
            var logit = new MultinomialLogit(new MonteCarlo(random));

            for (int index = 0; index < 200; index++)
            {
                double sum;
                var chosen = logit.Choose(alternatives, out sum, index);
                // Only "a" and "c" count, so 1 + 3 = 4; nine decimal places absorb rounding from
                // Math.Log.
                Assert.Equal(4.0, sum, 9);
                // Cumulative weights are 1, 1, 4: a draw below 1 picks "a", any other "c".
                Assert.Equal(random[index, 4.0] < 1.0 ? "a" : "c", chosen.IntrinsicValue);
            }
        }
    }
}
