/*
 * Exercises the choice machinery through its seeded random sources, so every expected choice can
 * be recomputed. MonteCarlo and ReproducibleRandom draws must depend only on seed and draw index,
 * even across threads. The logit tests build alternatives whose exponentiated utilities are known
 * numbers. They check the chosen values, the text dumps and the weights NestedLogit leaves in
 * altWeights. OrderedLogit is checked against cumulative probabilities worked out by hand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static ModelFramework.Tests.TestSupport;

namespace ModelFramework.Tests
{
    public class ChoiceModelTests
    {
        /// <summary>
        /// Shared empty array for the Alternative and OrderedLogitAlternative arguments a test
        /// leaves unused.
        /// </summary>
        private static readonly double[] None = new double[0];

        [Fact]
        public async Task MonteCarloDrawsRepeatFromSeedOrIndex()
        {
            // Weights 1, 0 and 3 over a total of 4.0 leave alternative 1 no share, so it must
            // never be drawn.
            var weights = new[] { 1.0, 0.0, 3.0 };
            // Runs a fixed sequence of calls, a shuffle at index 0 and then 50 draws of each kind,
            // so generators from equal seeds can be compared as whole lists.
            Func<MonteCarlo, List<int>> draws = monteCarlo =>
            {
                var list = Enumerable.Range(0, 10).ToList();
                monteCarlo.ShuffleList(list, 0);
                return Enumerable.Range(0, 50).Select(i => monteCarlo.ChooseAmongWeightedAlternatives(weights, 4.0, i))
                    .Concat(Enumerable.Range(0, 50).Select(i => monteCarlo.ChooseAmongOrderedAlternatives(new[] { 0.5, 1.0 }, i)))
                    .Concat(Enumerable.Range(0, 50).Select(i => monteCarlo.ChooseAmongEquallyWeightedAlternatives(3, i)))
                    .Concat(list).ToList();
            };
            var seeded = draws(new MonteCarlo(new MonteCarloRandomGenerator(42)));
            Assert.Equal(seeded, draws(new MonteCarlo(new MonteCarloRandomGenerator(42))));
            Assert.Equal(new[] { 0, 2 }, seeded.Take(50).Distinct().OrderBy(x => x));
            // The cumulative bounds 0.5 and 1.0 allow only the results 0 and 1.
            Assert.Equal(new[] { 0, 1 }, seeded.Skip(50).Take(50).Distinct().OrderBy(x => x));
            Assert.Equal(new[] { 0, 1, 2 }, seeded.Skip(100).Take(50).Distinct().OrderBy(x => x));
            // The shuffle must be a permutation, so sorting its result gives back 0 to 9.
            Assert.Equal(Enumerable.Range(0, 10), seeded.Skip(150).OrderBy(x => x));

            var random = new ReproducibleRandom(7);
            // Draws from many threads at once on one generator match the same draws made one by one.
            var parallel = new double[200000];
            // Four long-running tasks fill every fourth slot each (t, t + 4, ...), so every index
            // is drawn exactly once, concurrently, on one generator.
            await Task.WhenAll(Enumerable.Range(0, 4).Select(t => Task.Factory.StartNew(() =>
            {
                for (int i = t; i < parallel.Length; i += 4)
                    parallel[i] = random[i, 2.0];
            }, TaskCreationOptions.LongRunning)));
            var single = new ReproducibleRandom(7);
            // The two-argument indexer must equal the plain draw times its second argument,
            // whatever order the threads ran in.
            Assert.Equal(Enumerable.Range(0, parallel.Length).Select(i => single[i] * 2.0), parallel);
            var indexed = new MonteCarlo(random);
            var cumulative = new[] { 0.2, 0.5, 1.0 };
            for (int index = 0; index < 100; index++)
            {
                // The scaled draw falls in alternative 0's share below 1.0 and in alternative 2's
                // otherwise; for example, a draw of 0.2 scales to 0.8 and picks 0.
                Assert.Equal(random[index, 4.0] < 1.0 ? 0 : 2, indexed.ChooseAmongWeightedAlternatives(weights, 4.0, index));
                // The ordered choice is the first cumulative bound at or above the draw; for
                // example, a draw of 0.3 picks index 1.
                Assert.Equal(Array.FindIndex(cumulative, p => p >= random[index]), indexed.ChooseAmongOrderedAlternatives(cumulative, index));
                Assert.Equal(indexed.ChooseAmongEquallyWeightedAlternatives(5, index), indexed.ChooseAmongEquallyWeightedAlternatives(5, index));
                Assert.InRange(indexed.ChooseAmongEquallyWeightedAlternatives(5, index), 0, 4);
            }

            var list = Enumerable.Range(0, 10).ToList();
            var again = Enumerable.Range(0, 10).ToList();
            indexed.ShuffleList(list, 100);
            indexed.ShuffleList(again, 100);
            Assert.Equal(again, list);
            Assert.NotEqual(Enumerable.Range(0, 10), list);
            Assert.Equal(Enumerable.Range(0, 10), list.OrderBy(x => x));
        }

        [Fact]
        public void MonteCarloRefusesImpossibleDraws()
        {
            var random = new ReproducibleRandom(7);
            var monteCarlo = new MonteCarlo(random);
            // With all-zero weights and a zero total nothing can be drawn, and any exception type
            // is accepted.
            Assert.ThrowsAny<Exception>(() => monteCarlo.ChooseAmongWeightedAlternatives(new[] { 0.0, 0.0 }, 0.0, 3));

            // Finds a draw above 0.5; bounds ending at 0.5 then leave no alternative to pick, so
            // ApplicationException is expected.
            int index = Enumerable.Range(0, 100).First(i => random[i] > 0.5);
            Assert.Throws<ApplicationException>(() => monteCarlo.ChooseAmongOrderedAlternatives(new[] { 0.25, 0.5 }, index));
        }

        [Fact]
        public void DumpsShowEachAlternativesValuesAfterChoice()
        {
            var flag = new RecalculationFlag();
            var trip = new[] { 4.0, 2.5 };
            var alternatives = new IAlternative[]
            {
                new Alternative("walk", 1.0, trip, None, new[] { -0.8, 0.0 }, None, flag),
                new Alternative("bus", 0.0, trip, None, new[] { -0.2, -0.3 }, None, flag) { IsEligible = false },
            };
            var logit = new MultinomialLogit(new MonteCarlo(new ReproducibleRandom(1)));
            // Bus is ineligible, so walk is the only possible choice whatever the seed draws.
            Assert.Equal("walk", logit.Choose(alternatives, 3).IntrinsicValue);
            flag.Clear();

            string values = logit.DumpValuesAfterChoose(alternatives);
            Assert.Contains("walk", values);
            Assert.Contains("Ineligible", values);
            Assert.Contains("4.0000000", values);
            // Walk's exponentiated utility is exp(1.0 - 0.8 * 4.0 + 0.0 * 2.5) = exp(-2.2).
            Assert.Contains(Math.Exp(1.0 - 3.2).ToString("F7"), values);

            // Walk's utility is -2.2, with -3.2 coming from its data terms; -0.75 can only be
            // bus's -0.3 * 2.5, so the ineligible alternative's terms are dumped too.
            string utilities = logit.DumpUtilityValuesAfterChoose(alternatives);
            Assert.Contains("-3.2000000", utilities);
            Assert.Contains("-2.2000000", utilities);
            Assert.Contains("-0.7500000", utilities);

            string coefficients = logit.DumpCoefficientArrays(alternatives);
            Assert.Contains("-0.8000000", coefficients);
            Assert.Contains("-0.3000000", coefficients);
        }

        /// <summary>
        /// Gives alternative i the constant utility ln u and no data, so its exponentiated utility
        /// is u itself and its intrinsic value is i.
        /// </summary>
        private static IAlternative[] Alternatives(RecalculationFlag flag, params double[] exponentiatedUtilities)
        {
            return exponentiatedUtilities.Select((u, i) => (IAlternative)new Alternative(i, Math.Log(u), None, None, None, None, flag)).ToArray();
        }

        private static List<object> Choices(NestedLogit logit, NestAlternative[] nests, RecalculationFlag flag)
        {
            // Makes 300 choices at draw indexes 0 to 299, enough for rarely chosen alternatives to
            // appear, and the same on every run.
            return Enumerable.Range(0, 300).Select(i => logit.Choose(nests, flag, i).IntrinsicValue).ToList();
        }

        [Fact]
        public void NestedLogitOverOneLevelTree()
        {
            // Each node reads as tag, id, coefficient, the alternatives directly under it, then
            // its child nests; node 0 is the root over nests 1 and 2.
            var nodes = Serializer.Deserialize<NestNode[]>(
                "[['nest',0,1.0,[],[1,2]], ['nest',1,0.5,[0,1],[]], ['nest',2,0.5,[2],[]]]");
            var flag = new RecalculationFlag();
            var alternatives = Alternatives(flag, 1, 2, 3);
            // The ineligible alternative gets weight 0 and drops out of nest 1's sum, leaving
            // alternative 0 alone there.
            alternatives[1].IsEligible = false;
            var logit = new NestedLogit(new MonteCarlo(new ReproducibleRandom(3)));
            var nests = logit.ConstructNestStructureFromNestNodes(nodes, alternatives);

            var choices = Choices(logit, nests, flag);
            // Each weight is the exponentiated utility times nest weight over nest sum: 1 * 1 / 1
            // for alternative 0, and 3 * sqrt(3) / 3 for alternative 2.
            Assert.Equal(new[] { 1.0, 0.0, Math.Round(Math.Sqrt(3), 9) }, logit.altWeights.Select(w => Math.Round(w, 9)));
            Assert.DoesNotContain(1, choices);
            Assert.Contains(0, choices);
            Assert.Contains(2, choices);

            // Alternatives directly under the root, beside a nest, as in ((1, 2), 3): 1 * sqrt(3) / 3,
            // 2 * sqrt(3) / 3 and 3.
            nodes = Serializer.Deserialize<NestNode[]>("[['nest',0,1.0,[2],[1]], ['nest',1,0.5,[0,1],[]]]");
            flag = new RecalculationFlag();
            alternatives = Alternatives(flag, 1, 2, 3);
            nests = logit.ConstructNestStructureFromNestNodes(nodes, alternatives);
            Assert.Contains(2, Choices(logit, nests, flag));
            Assert.Equal(new[] { 1 / Math.Sqrt(3), 2 / Math.Sqrt(3), 3 }.Select(w => Math.Round(w, 9)), logit.altWeights.Select(w => Math.Round(w, 9)));
        }

        [Fact]
        public void NestedLogitOverTwoLevelTree()
        {
            var nodes = Serializer.Deserialize<NestNode[]>(
                "[['nest',0,1.0,[],[1,2]], ['nest',1,0.7,[5],[3,4]], ['nest',2,0.9,[0],[]], ['nest',3,0.5,[1,2],[]], ['nest',4,0.8,[3,4],[]]]");
            var flag = new RecalculationFlag();
            double[] e = new[] { 0.2, 0.9, -0.5, 0.4, 1.3, -0.1 }.Select(Math.Exp).ToArray();
            var alternatives = Alternatives(flag, e);
            alternatives[4].IsEligible = false;
            // Zeroing e[4] mirrors that ineligibility, so the hand-computed sums below leave
            // alternative 4 out.
            e[4] = 0;
            var logit = new NestedLogit(new MonteCarlo(new ReproducibleRandom(3)));

            var choices = Choices(logit, logit.ConstructNestStructureFromNestNodes(nodes, alternatives), flag);
            Assert.DoesNotContain(4, choices);
            // Every eligible alternative must turn up somewhere in the 300 draws.
            Assert.Equal(new[] { 0, 1, 2, 3, 5 }, choices.Distinct().Cast<int>().OrderBy(x => x));

            // Probability = P(nest | parent) down the path times P(alternative | its nest); nest 1
            // holds alternative 5 beside nests 3 and 4.
            double s3 = e[1] + e[2], s4 = e[3] + e[4], s2 = e[0];
            // A nest's sum raised to its coefficient is what the nest contributes to its parent's
            // sum; for example, nest 3 adds (e[1] + e[2])^0.5 to s1.
            double d3 = Math.Pow(s3, 0.5), d4 = Math.Pow(s4, 0.8), s1 = e[5] + d3 + d4;
            double d1 = Math.Pow(s1, 0.7), d2 = Math.Pow(s2, 0.9), pNest1 = d1 / (d1 + d2);
            var expected = new double[6];
            expected[0] = d2 / (d1 + d2) * e[0] / s2;
            expected[5] = pNest1 * e[5] / s1;
            expected[1] = pNest1 * d3 / s1 * e[1] / s3;
            expected[2] = pNest1 * d3 / s1 * e[2] / s3;
            expected[3] = pNest1 * d4 / s1 * e[3] / s4;
            // The weights need not sum to 1, so each one is divided by their total before it is
            // compared.
            double total = logit.altWeights.Sum();
            // Each weight is matched to its expected value through the alternative's
            // IntrinsicValue, not through its position in the input.
            var shares = logit.alternatives.Select((a, i) => new { Id = (int)a.IntrinsicValue, Share = logit.altWeights[i] / total });
            foreach (var share in shares)
                Assert.Equal(expected[share.Id], share.Share, 9);
        }

        [Fact]
        public void NestNodeThatIsNotAnArrayIsRefused()
        {
            // A node written as a JSON object instead of an array must fail, with the reader's
            // "Expected StartArray" message.
            var error = Assert.ThrowsAny<Exception>(() => Serializer.Deserialize<NestNode[]>("[{'id':1}]"));
            Assert.Contains("Expected StartArray", error.Message);
        }

        /// <summary>
        /// Builds an ordered logit over four categories, none, one, two and many, from one shared
        /// alternative and the given thetas.
        /// </summary>
        private static OrderedLogit OrderedLogit(ReproducibleRandom random, params double[] thetas)
        {
            var flag = new RecalculationFlag();
            return new OrderedLogit(new MonteCarlo(random))
            {
                // The exponentiated utility is exp(ln 2 * 1) = 2.
                SharedOrderedLogitAlternative = new OrderedLogitAlternative(new[] { 1.0 }, None, new[] { Math.Log(2) }, None, flag),
                Thetas = thetas,
                AltIntrinsicValues = new object[] { "none", "one", "two", "many" },
            };
        }

        [Fact]
        public void OrderedLogitChoosesByCumulativeProbabilities()
        {
            var random = new ReproducibleRandom(11);
            // exp(theta) of 1, 2 and 6 against utility 2 give cumulative probabilities 1/3, 1/2, 3/4.
            var logit = OrderedLogit(random, 0.0, Math.Log(2), Math.Log(6));
            for (int index = 0; index < 100; index++)
            {
                double draw = random[index];
                // The bounds are inclusive, so a draw equal to a cumulative probability takes the
                // lower category; above 0.75 gives "many", the category with no theta.
                string expected = draw <= 1.0 / 3 ? "none" : draw <= 0.5 ? "one" : draw <= 0.75 ? "two" : "many";
                Assert.Equal(expected, logit.Choose(index).IntrinsicValue);
            }

            // Thetas ln 2 then 0 give cumulative probabilities 1/2 then 1/3, which fall instead of
            // rising, so Choose throws and its message lists both.
            var falling = OrderedLogit(random, Math.Log(2), 0.0);
            var error = Assert.Throws<OrderedLogitException>(() => falling.Choose(0));
            Assert.Contains("0.5, " + (1.0 / 3), error.Message);
        }
    }
}
