/*
 * Defines an alternative that links an outbound person and tour category with an inbound one. Its
 * utility is the constant plus three dot products of value and coefficient vectors, and that sum
 * is exponentiated. The value arrays are stored by reference, so whatever fills the shared arrays
 * before a calculation decides what that calculation sees. The stored exponentiated utility starts
 * at -1, which marks it as not yet calculated, and reading it before CalculateExponentiatedUtility
 * runs throws.
 */
using System;

namespace ModelFramework
{
    public class EscortAlternative : Alternative
    {
        public int OutPerson { get; protected set; }
        public TourCategory OutCategory { get; protected set; }
        public int InPerson { get; protected set; }
        public TourCategory InCategory { get; protected set; }

        public double[] OutboundValues { get; protected set; }
        protected double[] OutboundCoeffs { get; set; }

        public double[] InboundValues { get; protected set; }
        protected double[] InboundCoeffs { get; set; }

        public double[] OutInValues { get; protected set; }
        protected double[] OutInCoeffs { get; set; }

        /// <summary>
        /// Any negative value means not calculated; Math.Exp never returns a negative, so -1 cannot
        /// be mistaken for a real result.
        /// </summary>
        private double exponentiatedUtility = -1.0;
        public override double ExponentiatedUtility
        {
            get
            {
                if (this.exponentiatedUtility < 0)
                {
                    throw new ModelFrameworkException(ModelFrameworkException.Subtype.NotYetCalculated);
                }
                return this.exponentiatedUtility;
            }
            protected set { this.exponentiatedUtility = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EscortAlternative"/> class.
        /// </summary>
        public EscortAlternative(string name, object intrinsicValue, double asc, int outPerson, TourCategory outCategory, int inPerson, TourCategory inCategory,
            double[] sharedOutboundValueVector, double[] outboundCoeffVector, double[] sharedInboundValueVector, double[] inboundCoeffVector, double[] sharedCrossValueVector, double[] crossCoeffVector)
            : base(intrinsicValue, asc)
        {
            this.OutPerson = outPerson;
            this.OutCategory = outCategory;
            this.InPerson = inPerson;
            this.InCategory = inCategory;

            this.OutboundValues = sharedOutboundValueVector;
            this.OutboundCoeffs = outboundCoeffVector;

            this.InboundValues = sharedInboundValueVector;
            this.InboundCoeffs = inboundCoeffVector;

            this.OutInValues = sharedCrossValueVector;
            this.OutInCoeffs = crossCoeffVector;

            // Setting the marker here makes the getter throw until a calculation has run.
            this.ExponentiatedUtility = -1.0;
        }

        /// <summary>
        /// Calculates the Exponentiated Utility of the <see cref="IAlternative"/>.
        /// </summary>
        public override double CalculateExponentiatedUtility()
        {
            // An ineligible alternative returns 0 without storing it, so its stored value keeps
            // its previous state, which is still -1 if it was never calculated.
            if (!this.IsEligible)
            {
                return 0.0;
            }

            double utility =
                Math.Exp(this.ASC + this.DotProduct(this.OutboundValues, this.OutboundCoeffs)
                + this.DotProduct(this.InboundValues, this.InboundCoeffs)
                + this.DotProduct(this.OutInValues, this.OutInCoeffs));

            this.ExponentiatedUtility = utility;
            return utility;
        }

        private double DotProduct(double[] values, double[] coeffs)
        {
            // When both arrays are null, that utility term is absent and adds 0.
            if (values == null && coeffs == null)
            {
                return 0.0;
            }

            double result = 0.0;
            // The loop runs over values, so coeffs needs at least as many entries; for example
            // values {1, 2} with coeffs {0.5, -1} give 0.5 - 2 = -1.5.
            for (int i = 0; i < values.Length; i++)
            {
                result += values[i] * coeffs[i];
            }

            return result;
        }
    }
}
