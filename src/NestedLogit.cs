/*
 * Picks one alternative from a nested-logit tree held in a NestAlternative array whose index 0 is
 * the root. Choose first decides whether the tree is single-level: the root holds no alternatives
 * and no nest after it has child nests. It then computes each nest's sums and weight, clears the
 * shared flag and fills the parallel altWeights and alternatives lists, either by a flat pass over
 * nests 1 onward or by recursing down from the root. The weights go to the Monte Carlo chooser,
 * and the alternative at the returned index is the result. ConstructNestStructureFromNestNodes
 * builds that array from NestNode data, at the same indices as the nodes.
 */
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace ModelFramework
{
    public class NestedLogit
    {
        /// <summary>
        /// Replaced by new lists on every Choose call. Entry i of altWeights is the weight of entry
        /// i of alternatives, so the two lists always have equal length.
        /// </summary>
        public List<double> altWeights;
        public List<IAlternative> alternatives;
        private IMonteCarlo monteCarlo;

        public NestedLogit(IMonteCarlo monteCarlo)
        {
            this.monteCarlo = monteCarlo;
        }

        public IAlternative Choose(NestAlternative[] nestAlternatives, RecalculationFlag sharedFlag, int randomIndex)
        {
            // Alternatives directly under the root need the full traversal, which reaches them.
            bool singleLevelTree = nestAlternatives[0].Alternatives == null;
            // Starts at 1 because the root was checked on the line above. A single nest below the
            // root that has child nests is enough to force the recursive traversal.
            for (int nestIdx = 1; nestIdx < nestAlternatives.Length; nestIdx++)
            {
                NestAlternative nest = nestAlternatives[nestIdx];
                if (nest.NestAlternatives != null && nest.NestAlternatives.Length > 0)
                {
                    singleLevelTree = false;
                    break;
                }
            }
            // Walks nests from last to first so child nests are computed before the parents listed
            // ahead of them; the root is skipped unless it holds alternatives of its own.
            for (int nestIdx = nestAlternatives.Length - 1; nestIdx >= 0; nestIdx--)
            {
                NestAlternative nest = nestAlternatives[nestIdx];
                if (nest.NestAlternatives != null)
                {
                    double sumExpUtils = 0;
                    foreach (NestAlternative alt in nest.NestAlternatives)
                        sumExpUtils += alt.ExponentiatedDenominatorPart;
                }
                if (nestIdx != 0 || nest.Alternatives != null)
                {
                    nest.Calc_SumExponentiatedUtilities();
                    nest.Calc_NestWeight();
                }
            }
            sharedFlag.Clear();
            altWeights = new List<double>();
            alternatives = new List<IAlternative>();
            if (singleLevelTree)
            {
                TraverseSinglyNestedTree(nestAlternatives, altWeights, alternatives);
            }
            else
            {
                // Setting the root's sum and denominator part to 1 makes its factor
                // ExponentiatedDenominatorPart / SumExponentiatedUtilities equal 1. Its children
                // therefore start from the same weight of 1 passed in here.
                nestAlternatives[0].NestProbability = 1;
                nestAlternatives[0].SumExponentiatedUtilities = 1;
                nestAlternatives[0].ExponentiatedDenominatorPart = 1;
                TraverseNests(nestAlternatives[0], altWeights, alternatives, 1);
            }
            // The weights are not normalised, so their total is passed along with them. Ineligible
            // alternatives contribute 0 to the total.
            double[] altWeightsArray = altWeights.ToArray();
            double totalWeights = altWeightsArray.Sum();
            int chosenIndex = monteCarlo.ChooseAmongWeightedAlternatives(altWeightsArray, totalWeights, randomIndex);
            return alternatives[chosenIndex];
        }

        private void TraverseNests(NestAlternative nest, List<double> altWeights, List<IAlternative> alternativeList,
                double weightOfParentNest)
        {
            if (nest.NestAlternatives != null)
            {
                foreach (NestAlternative child in nest.NestAlternatives)
                {
                    // Each level multiplies in its nest's ExponentiatedDenominatorPart over its own
                    // sum, as a leaf nest does, so a leaf's weight is the product along its path.
                    TraverseNests(child, altWeights, alternativeList, weightOfParentNest * nest.ExponentiatedDenominatorPart / nest.SumExponentiatedUtilities);
                }
            }
            if (nest.Alternatives != null)
            {
                // A nest's own alternatives share its denominator part over its own sum; with 0.4
                // and 2.0, an alternative with exp-utility 1.5 under parent weight 1 gets 0.3.
                double nestFraction = nest.ExponentiatedDenominatorPart / nest.SumExponentiatedUtilities;
                foreach (IAlternative chAlt in nest.Alternatives)
                {
                    Alternative alt = (Alternative)chAlt;
                    double altPr = 0;
                    // An ineligible alternative keeps weight 0 but is still added to both lists,
                    // which keeps the chooser's index lined up with alternatives.
                    if (alt.IsEligible)
                        altPr = weightOfParentNest * alt.ExponentiatedUtility * nestFraction;
                    altWeights.Add(altPr);
                    alternativeList.Add(alt);
                }

            }
        }

        private void TraverseSinglyNestedTree(NestAlternative[] NestAlternatives, List<double> altWeights, List<IAlternative> alternativeList)
        {
            for (int nestIdx = 1; nestIdx < NestAlternatives.Length; nestIdx++)
            {
                NestAlternative nest = NestAlternatives[nestIdx];
                // The root's factor is treated as 1 here. With a denominator part of 0.4 and a sum
                // of 2.0, an eligible alternative with exp-utility 3 gets weight 0.6.
                double nestFraction = nest.ExponentiatedDenominatorPart / nest.SumExponentiatedUtilities;
                foreach (IAlternative chAlt in nest.Alternatives)
                {
                    Alternative alt = (Alternative)chAlt;
                    double altPr = 0;
                    if (alt.IsEligible)
                        altPr = alt.ExponentiatedUtility * nestFraction;
                    altWeights.Add(altPr);
                    alternativeList.Add(alt);
                }
            }
        }

        /// <summary>
        /// The nests array matches nodes index for index. All nests are created and given their
        /// alternatives in a first pass. Only then does a second pass link child nests, so every
        /// entry of the array exists before SetChildNests receives it.
        /// </summary>
        public NestAlternative[] ConstructNestStructureFromNestNodes(NestNode[] nodes, IAlternative[] alternatives)
        {
            NestAlternative[] nests = new NestAlternative[nodes.Length];
            for (int nestIdx = 0; nestIdx < nodes.Length; nestIdx++)
            {
                NestNode node = nodes[nestIdx];
                nests[nestIdx] = new NestAlternative(node.Id, node.NestCoefficient);
                node.SetAlternatives(nests[nestIdx], alternatives);
            }
            for (int nestIdx = 0; nestIdx < nodes.Length; nestIdx++)
            {
                NestNode node = nodes[nestIdx];
                node.SetChildNests(nests[nestIdx], nests);
            }
            return nests;
        }


    }
}
