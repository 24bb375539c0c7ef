/*
 * Makes random choices for the models. Draws come from an IRandom, or, when the class is built
 * with a ReproducibleRandom, from values keyed by the caller's randomIndex, so the same index
 * always gives the same draw. In IRandom mode the index is ignored. A weighted choice walks the
 * running sum of weights, and an ordered choice binary-searches cumulative probabilities. Further
 * helpers draw plain integers and doubles or shuffle a list.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ModelFramework
{
    public class MonteCarlo : IMonteCarlo
    {
        private IRandom random;
        public ReproducibleRandom reproRandom { get; protected set; }

        public MonteCarlo(IRandom random)
        {
            this.random = random;
            this.reproRandom = null;
        }

        /// <summary>
        /// The random source stays null here, so every method first checks reproRandom.
        /// </summary>
        public MonteCarlo(ReproducibleRandom reproRandom)
        {
            this.reproRandom = reproRandom;
        }

        public int ChooseAmongWeightedAlternatives(double[] weights, double sumOfWeights, int randomIndex)
        {
            double threshold = (this.reproRandom == null) ? this.random.GetDoubleInNonNegativeInterval(sumOfWeights) : this.reproRandom[randomIndex, sumOfWeights];
            return FindWeightedAlternative(weights, threshold);
        }

        private static int FindWeightedAlternative(double[] weights, double threshold)
        {
            double runningWeight = 0.0;

            for (int i = 0; i < weights.Length; i++)
            {
                runningWeight += weights[i];

                // For weights {1, 3, 2} and threshold 2.5, the running sums are 1 and 4, so index
                // 1 is picked. Because the comparison is strict, a threshold of exactly 1 also
                // picks index 1.
                if (runningWeight > threshold)
                {
                    return i;
                }
            }

            throw new Exception("MonteCarlo.ChooseAmongWeightedAlternatives() failed to make a choice");
        }

        public int ChooseAmongOrderedAlternatives(double[] cumulativeProbabilities, int randomIndex)
        {
            double target = (this.reproRandom == null) ? this.random.GetDoubleInNonNegativeInterval(1.0) : this.reproRandom[randomIndex];
            return FindTargetedOrderedAlternative(cumulativeProbabilities, target);
        }

        private static int FindTargetedOrderedAlternative(double[] cumulativeProbabilities, double target)
        {
            // The array must be sorted ascending. On a miss BinarySearch returns the complement of
            // the first larger element; for {0.2, 0.7, 1.0} and target 0.5 it returns ~1, so index
            // 1 is chosen.
            int index = Array.BinarySearch(cumulativeProbabilities, target);

            if (index < 0)
            {
                index = ~index;

                if (index >= cumulativeProbabilities.Length)
                {
                    throw new ApplicationException("MonteCarlo.ChooseAmongOrderedAlternatives() failed");
                }
            }
            return index;
        }

        public int ChooseAmongEquallyWeightedAlternatives(int nAlternatives, int randomIndex)
        {
            if (this.reproRandom != null)
            {
                return this.reproRandom[randomIndex, nAlternatives];
            }
            else
            {
                return this.random.GetIntInNonNegativeInterval(nAlternatives);
            }
        }

        public double GetDoubleInNonNegativeInterval(double maxValue, int randomIndex)
        {
            if (this.reproRandom != null)
            {
                return this.reproRandom[randomIndex, maxValue];
            }
            else
            {
                return this.random.GetDoubleInNonNegativeInterval(maxValue);
            }
        }

        public void ShuffleList(IList list, int randomIndex)
        {
            int n = list.Count;
            while (n > 1)
            {
                n--;
                // Fisher-Yates shuffle from the end. In reproducible mode, position n draws with
                // index randomIndex + n, so one shuffle uses indices randomIndex + 1 through
                // randomIndex + Count - 1.
                int k = (this.reproRandom == null) ? this.random.GetIntInNonNegativeInterval(n + 1) : this.reproRandom[randomIndex + n, n + 1];
                object value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }
    }
}
