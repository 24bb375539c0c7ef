/*
 * Lets OrderedLogit reuse one alternative and set its IntrinsicValue after each choice to record
 * the chosen outcome, while the value vectors and coefficients go to the base unchanged.
 */
namespace ModelFramework
{
    public class OrderedLogitAlternative : Alternative
    {
        public OrderedLogitAlternative(double[] sharedDurableValueVector, double[] sharedMutableValueVector,
            double[] durableCoeffVector, double[] mutableCoeffVector, RecalculationFlag recalculationFlag)
            : base(null, 0.0, sharedDurableValueVector, sharedMutableValueVector, durableCoeffVector, mutableCoeffVector, recalculationFlag)
        { }

        public void SetIntrinsicValue(object intrinsicValue)
        {
            this.IntrinsicValue = intrinsicValue;
        }
    }
}
