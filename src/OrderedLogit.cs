/*
 * Picks one of several ordered outcomes from a single shared alternative's exponentiated utility
 * and a set of thresholds. It then sets the chosen outcome's intrinsic value on that shared
 * alternative and returns it.
 */
using System;
using System.Collections.Generic;

namespace ModelFramework
{
    public class OrderedLogit
    {
        private List<double> exponentiatedThetas;
        private IMonteCarlo monteCarlo;

        public IList<object> AltIntrinsicValues { get; set; }
        public IList<string> AltNames { get; set; }

        public IList<double> Thetas
        {
            set
            {
                // Write-only: the setter copies the list and stores the exponential of each theta,
                // so later edits to the caller's list have no effect.
                this.exponentiatedThetas = new List<double>(value);
                for (int i = 0; i < this.exponentiatedThetas.Count; i++)
                {
                    this.exponentiatedThetas[i] = Math.Exp(this.exponentiatedThetas[i]);
                }
            }
        }

        public OrderedLogitAlternative SharedOrderedLogitAlternative { get; set; }

        public OrderedLogit(IMonteCarlo monteCarlo)
        {
            this.monteCarlo = monteCarlo;
        }

        public IAlternative Choose(int randomIndex)
        {
            // exponentiated utility includes ASC
            double utility = this.SharedOrderedLogitAlternative.CalculateExponentiatedUtility();

            double[] probabilities = new double[this.exponentiatedThetas.Count + 1];
            double last = 0.0;

            for (int i = 0; i < this.exponentiatedThetas.Count; i++)
            {
                double theta = this.exponentiatedThetas[i];
                // The cumulative probability is exp(theta) / (exp(theta) + exp(utility)); for
                // example, theta 0 and utility 1 give 1 / (1 + e), about 0.269. Thresholds must
                // not decrease, or this step throws.
                probabilities[i] = theta / (theta + utility);
                if (probabilities[i] < last)
                {
                    throw new OrderedLogitException(utility, probabilities);
                }
                last = probabilities[i];
            }
            // The last outcome takes the rest of the probability, so there is one more outcome
            // than thresholds, and AltIntrinsicValues needs that many entries.
            probabilities[this.exponentiatedThetas.Count] = 1.0;

            int index = this.monteCarlo.ChooseAmongOrderedAlternatives(probabilities, randomIndex);

            // The same object is returned on every call, so an earlier result held by a caller has
            // its intrinsic value overwritten.
            this.SharedOrderedLogitAlternative.SetIntrinsicValue(this.AltIntrinsicValues[index]);

            return this.SharedOrderedLogitAlternative;
        }
    }
}
