using System.Text;

namespace ModelFramework
{
    public class MultinomialLogit
    {
        private IMonteCarlo monteCarlo;

        private string columnWidthFormatString = "{0,15}";

        public MultinomialLogit(IMonteCarlo monteCarlo)
        {
            this.monteCarlo = monteCarlo;
        }

        /// <summary>
        /// randomIndex selects the reproducible random draw, so the same index gives the same
        /// choice.
        /// </summary>
        public IAlternative Choose(IAlternative[] alternatives, int randomIndex)
        {
            double sum;
            return this.Choose(alternatives, out sum, randomIndex);
        }

        public IAlternative Choose(IAlternative[] alternatives, out double sum, int randomIndex)
        {
            double[] weights = new double[alternatives.Length];
            sum = 0.0;
            // Ineligible alternatives are expected to give weight zero so they can never be drawn.
            for (int i = 0; i < alternatives.Length; i++)
            {
                // ExponentiatedUtility includes ASC
                weights[i] = alternatives[i].CalculateExponentiatedUtility();
                sum += weights[i];
            }

            // The draw is scaled by sum, so the weights need not be normalized.
            int index = this.monteCarlo.ChooseAmongWeightedAlternatives(weights, sum, randomIndex);

            return alternatives[index];
        }

        /// <summary>
        /// Returns a string representation of the various values (utility and coefficients) for a choice that includes an alternative.
        /// </summary>
        public string DumpValuesAfterChoose(IAlternative[] alternatives)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Alternative value arrays:");

            // Every alternative is assumed to have as many durable coefficients as the first;
            // throws on an empty array.
            int numDurCoeffs = alternatives[0].CoefficientsForDurableData.Length;

            // first dump the intrinsic values of the alternatives. This is so it can be determined which alternatives are which based on the dump
            foreach (IAlternative alt in alternatives)
            {
                sb.AppendFormat(this.columnWidthFormatString, alt.IntrinsicValue.ToString());
            }
            sb.AppendLine();

            //  and if they were eligible or ineligible
            foreach(IAlternative alt in alternatives)
            {
                sb.AppendFormat(this.columnWidthFormatString, alt.IsEligible ? "Eligible" : "Ineligible");
            }
            sb.AppendLine();

            // then print out the durable values
            sb.AppendLine("Durable values:");
            for (int i = 0; i < numDurCoeffs; i++)
            {
                foreach (IAlternative alt in alternatives)
                {
                    sb.AppendFormat(this.columnWidthFormatString, alt.DurableValues[i].ToString("F7"));
                }
                sb.AppendLine();
            }

            // then print out the mutable values
            sb.AppendLine("Transient values:");
            int cnt = alternatives[0].CoefficientsForMutableData.Length;
            for (int i = 0; i < cnt; i++)
            {
                foreach (IAlternative alt in alternatives)
                {
                    sb.AppendFormat(this.columnWidthFormatString, alt.MutableValues[i].ToString("F7"));
                }
                sb.AppendLine();
            }

            foreach (IAlternative alt in alternatives)
            {
                // Reads the cached ExponentiatedUtility, so this must run after Choose; some
                // alternatives throw if it has not been calculated yet.
                sb.AppendFormat(this.columnWidthFormatString, alt.IsEligible ? alt.ExponentiatedUtility.ToString("F7") : "ineligible");
            }
            sb.AppendLine();

            return sb.ToString();
        }

        /// <summary>
        /// Returns a string representation of the values used to calculate the utility for a choice that includes an alternative, broken into its constituent parts.
        /// Useful for troubleshooting. Includes the exponented utilities like <see cref="IAlternative.ExponentiatedUtility"/>, but since the same calculation as ExponentiatedUtility
        /// is not done, these exponentiated utilities can differ. 
        /// </summary>
        /// <param name="alternatives">The collection of <see cref="IAlternative"/> utilities that are to be exponentiated and be involved in a choice.</param>
        /// <returns>A multi-line string representation of the utility values that can be written to a logging device.</returns>
        public string DumpUtilityValuesAfterChoose(IAlternative[] alternatives)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Alternative utilities:");

            int numDurCoeffs = alternatives[0].CoefficientsForDurableData.Length;
            int numAlts = alternatives.Length;
            // Running sum per alternative, in the same column order as the printout.
            double[] altSums = new double[numAlts];

            // first dump the intrinsic values of the alternatives. This is so it can be determined which alternatives are which based on the dump
            foreach (IAlternative alt in alternatives)
            {
                sb.AppendFormat(this.columnWidthFormatString, alt.IntrinsicValue.ToString());
            }
            sb.AppendLine();

            //  and if they were eligible or ineligible
            foreach(IAlternative alt in alternatives)
            {
                sb.AppendFormat(this.columnWidthFormatString, alt.IsEligible ? "Eligible" : "Ineligible");
            }
            sb.AppendLine();

            // first print out the ascs
            sb.AppendLine("Alternative_specific_constants:");
            for (int a = 0; a < numAlts; a++)
            {
                IAlternative alt = alternatives[a];
                sb.AppendFormat(this.columnWidthFormatString, alt.ASC.ToString("F7"));
                altSums[a] += alt.ASC;
            }
            sb.AppendLine();

            // print cumulative utility of durable coeffs/values
            sb.AppendLine("Durable utilities:");
            // Each row is one term, coefficient times value; rows added together give the linear
            // utility.
            for (int i = 0; i < numDurCoeffs; i++)
            {
                for (int a = 0; a < numAlts; a++)
                {
                    IAlternative alt = alternatives[a];
                    double durUtil = alt.CoefficientsForDurableData[i] * alt.DurableValues[i];
                    sb.AppendFormat(this.columnWidthFormatString, durUtil.ToString("F7"));
                    altSums[a] += durUtil;
                }
                sb.AppendLine();
            }

            // print cumulative utility of mutable coeffs/values
            sb.AppendLine("Transient utilities:");
            int cnt = alternatives[0].CoefficientsForMutableData.Length;
            for (int i = 0; i < cnt; i++)
            {
                for (int a = 0; a < numAlts; a++)
                {
                    IAlternative alt = alternatives[a];
                    double mutUtil = alt.CoefficientsForMutableData[i] * alt.MutableValues[i];
                    sb.AppendFormat(this.columnWidthFormatString, mutUtil.ToString("F7"));
                    altSums[a] += mutUtil;
                }
                sb.AppendLine();
            }

            sb.AppendLine("Sums of utilities (calculated on the fly by the Dump utility:");
            for (int a = 0; a < numAlts; a++)
            {
                IAlternative alt = alternatives[a];
                // This is the utility before exponentiation, so it can be checked against the log
                // of the row below.
                sb.AppendFormat(this.columnWidthFormatString, alt.IsEligible ? altSums[a].ToString("F7") : "*********");
            }
            sb.AppendLine();

            sb.AppendLine("Exponentiated utilities (directly from alternative, i.e. as used in Choose()):");
            for (int a = 0; a < numAlts; a++)
            {
                IAlternative alt = alternatives[a];
                sb.AppendFormat(this.columnWidthFormatString, alt.IsEligible ? alt.ExponentiatedUtility.ToString("F7") : "*********");
            }
            sb.AppendLine();

            return sb.ToString();
        }

        /// <summary>
        /// Returns a string representation of the coefficients in the alternatives given
        /// </summary>
        /// <param name="alternatives">The collection of <see cref="IAlternative"/> contianing coefficients to be tostringed.</param>
        /// <returns>A multi-line string representation of the utility values that can be written to a logging device.</returns>
        public string DumpCoefficientArrays(IAlternative[] alternatives)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine("Durable coefficients:");

            int numDurCoeffs = alternatives[0].CoefficientsForDurableData.Length;

            // first dump the intrinsic values of the alternatives. This is so it can be determined which alternatives are which based on the dump
            foreach (IAlternative alt in alternatives)
            {
                sb.AppendFormat(this.columnWidthFormatString, alt.IntrinsicValue.ToString());
            }
            sb.AppendLine();

            // then print out the coeffs
            for (int i = 0; i < numDurCoeffs; i++)
            {
                foreach (IAlternative alt in alternatives)
                {
                    sb.AppendFormat(this.columnWidthFormatString, alt.CoefficientsForDurableData[i].ToString("F7"));
                }
                sb.AppendLine();
            }

            sb.AppendLine("Transient coefficients:");

            // then print out the mutable coeffs
            int cnt = alternatives[0].CoefficientsForMutableData.Length;
            for (int i = 0; i < cnt; i++)
            {
                foreach (IAlternative alt in alternatives)
                {
                    sb.AppendFormat(this.columnWidthFormatString, alt.CoefficientsForMutableData[i].ToString("F7"));
                }
                sb.AppendLine();
            }

            return sb.ToString();
        }
    }
}
