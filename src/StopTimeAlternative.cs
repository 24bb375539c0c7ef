using System;
using System.Linq;
using System.Diagnostics.CodeAnalysis;

namespace ModelFramework
{
   /// <summary>
   /// Alternative whose utility is computed from the shared mutable values and coefficients plus an ASC.
   /// </summary>
    public class StopTimeAlternative : Alternative
    {
        public double ASC { get { return base.ASC; } set { base.ASC = value; } }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Name of the modes. I.e. walk.</param>
        /// <param name="intrinsicValue">One row of the shared data</param>
        /// <param name="sharedTransientValueVector">A vector between the shared data and the mutable data</param>
        /// <param name="sharedTransientCoeffVector">A matrix between the shared coefficients and the mutable coefficients</param>
        public StopTimeAlternative( string name, object intrinsicValue, double[] sharedTransientValueVector, double[] sharedTransientCoeffVector )
            : base( intrinsicValue, 0.0 ) {
            MutableValues = sharedTransientValueVector;
            CoefficientsForMutableData = sharedTransientCoeffVector;
        }

        public override double CalculateExponentiatedUtility() {
            if (!IsEligible) return 0.0;
            // Ineligible alternatives return 0 without updating ExponentiatedUtility, so that
            // property keeps its value from the last eligible call.
            double utility = Math.Exp( CalculateMutableUtilityPart() + ASC );
            ExponentiatedUtility = utility;
            return utility;
        }

        public override double ExponentiatedUtility { get; protected set; }

    }
}
