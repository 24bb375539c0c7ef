/*
 * Lists every way to spread zero to MaxStops stops over the stop purposes, makes one
 * StopAlternative per combination, and manages which of them are eligible. Alternatives are made
 * in a fixed recursive order, and the n-th one takes the n-th intrinsic value and constant, so the
 * configuration arrays must follow that order and match the count. All alternatives share the same
 * value vectors and recalculation flag. Changes to MaxAvailableStops, UnavailableAlts or
 * AllowNoStops take effect only after UpdateAvailability runs.
 */
namespace ModelFramework
{
    using System;
    using System.Collections.Generic;

    public class StopGenAlternativeManager
    {
        private object[] intrinsicValues;
        private double[] altSpecificConsts;
        private double[] sharedDurableValueVector;
        private double[] sharedMutableValueVector;

        private double[][] durableCoeffs;
        private double[][] mutableCoeffs;

        private RecalculationFlag sharedDurablePartRecalculationFlag;

        public int MaxStops { get; protected set; }

        public List<int> StopPurposeIds { get; protected set; }

        public List<StopAlternative> Alternatives { get; protected set; }

        public List<int> UnavailableAlts { get; set; }
        public int MaxAvailableStops { get; set; }
        public bool AllowNoStops { get; set; }

        public StopGenAlternativeManager(int maxStops, List<int> stopPurposeIds,
            object[] intrinsicValues, List<int> unavailableAlts,
            double[] altSpecificConsts,
            double[] sharedDurableValueVector, double[] sharedMutableValueVector,
            double[][] durableCoeffs, double[][] mutableCoeffs,
            RecalculationFlag sharedDurablePartRecalculationFlag)
        {
            this.MaxStops = maxStops;
            this.StopPurposeIds = stopPurposeIds;
            this.intrinsicValues = intrinsicValues;
            this.altSpecificConsts = altSpecificConsts;
            this.sharedDurableValueVector = sharedDurableValueVector;
            this.sharedMutableValueVector = sharedMutableValueVector;
            this.durableCoeffs = durableCoeffs;
            this.mutableCoeffs = mutableCoeffs;
            this.sharedDurablePartRecalculationFlag = sharedDurablePartRecalculationFlag;

            this.Alternatives = new List<StopAlternative>();
            // Index 0 is always the no-stop alternative, which uses entry 0 of the intrinsic
            // values and constants.
            this.Alternatives.Add(this.GenerateAlternative());

            for (int i = 1; i <= this.MaxStops; i++)
            {
                // Each stop total gets a fresh copy of the purposes, because the recursion slices
                // this list.
                var stops = new List<int>(stopPurposeIds);
                this.GenerateAlternatives(i, stops, new List<int>(), new List<int>());
            }

            // With purposes A and B and MaxStops 2, the order is: none, A1, B1, A2, A1+B1, B2.
            // That is six alternatives, so six intrinsic values are needed.
            if (this.Alternatives.Count != intrinsicValues.Length)
            {
                throw new ModelFrameworkException(ModelFrameworkException.Subtype.ConfigurationError,
                    "Alternative count != length of intrinsic values");
            }

            this.UnavailableAlts = unavailableAlts;
            this.MaxAvailableStops = maxStops;
            this.AllowNoStops = true;
            
            foreach (int alt in unavailableAlts)
            {
                // Unavailable alternatives are given as indices into Alternatives.
                this.Alternatives[alt].IsEligible = false;
            }
        }

        private StopAlternative GenerateAlternative()
        {
            return this.CreateStopAlternative(Convert.ToInt32(this.intrinsicValues[0]), this.altSpecificConsts[0]);
        }

        private StopAlternative CreateStopAlternative(int intrinsicValue, double asc)
        {
            // A single durable row is shared by all alternatives; otherwise the row is picked by
            // intrinsic value. The mutable coefficients are always picked by intrinsic value, so
            // they need an entry for every intrinsic value used.
            var durableCoeff = this.durableCoeffs.Length == 1 ? this.durableCoeffs[0] : this.durableCoeffs[intrinsicValue];
            var alt = new StopAlternative(intrinsicValue,
                asc,
                this.sharedDurableValueVector,
                this.sharedMutableValueVector,
                durableCoeff,
                this.mutableCoeffs[intrinsicValue],
                this.sharedDurablePartRecalculationFlag)
                {
                    StopCounts = new List<int>(0),
                    StopPurposeIds = new List<int>(0)
                };

            return alt;
        }

        private void GenerateAlternatives(int totalStops, List<int> remainingPurposeIds, List<int> accumulatedPurposes, List<int> accumulatedCounts)
        {
            // Running out of purposes ends that branch without adding anything.
            if (remainingPurposeIds.Count < 1)
            {
                return;
            }

            if (totalStops == 1)
            {
                foreach (var purposeId in remainingPurposeIds)
                {
                    this.Alternatives.Add(this.GenerateAlternative(this.Alternatives.Count, purposeId, 1, accumulatedPurposes, accumulatedCounts));
                }
            }
            else
            {
                // hold the first one off to the side and calculate x all
                var purposeId1 = remainingPurposeIds[0];
                // The first purpose first takes all the stops, then x of them while the remaining
                // stops go to later purposes through recursion.
                var purposeIds = remainingPurposeIds.GetRange(1, remainingPurposeIds.Count - 1);
                this.Alternatives.Add(this.GenerateAlternative(this.Alternatives.Count, purposeId1, totalStops, accumulatedPurposes, accumulatedCounts));
                for (int x = totalStops - 1; x > 0; x--)
                {
                    var purposes = new List<int>(accumulatedPurposes);
                    var counts = new List<int>(accumulatedCounts);
                    purposes.Add(purposeId1);
                    counts.Add(x);
                    this.GenerateAlternatives(totalStops - x, purposeIds, purposes, counts);
                }

                // Last come the combinations that leave out the first purpose entirely.
                this.GenerateAlternatives(totalStops, purposeIds, accumulatedPurposes, accumulatedCounts);
            }
        }

        private StopAlternative GenerateAlternative(int index, int purposeId, int count, List<int> accumulatedPurposes, List<int> accumulatedCounts)
        {
            StopAlternative alt = this.CreateStopAlternative(Convert.ToInt32(this.intrinsicValues[index]), this.altSpecificConsts[index]);
            // The accumulated lists are copied so that no alternative shares a list with the
            // recursion or with another alternative.
            alt.StopPurposeIds = new List<int>(accumulatedPurposes);
            alt.StopCounts = new List<int>(accumulatedCounts);

            alt.StopPurposeIds.Add(purposeId);
            alt.StopCounts.Add(count);

            return alt;
        }

        public void UpdateAvailability()
        {
            foreach (var alt in this.Alternatives)
            {
                // Eligibility is rebuilt from scratch, so an alternative that was excluded earlier
                // becomes eligible again if it is within the limit. The unavailable list is
                // applied next and then AllowNoStops, which decides the no-stop alternative even
                // if it is listed as unavailable.
                alt.IsEligible = alt.TotalStops <= this.MaxAvailableStops;
            }

            foreach (var alt in this.UnavailableAlts)
            {
                this.Alternatives[alt].IsEligible = false;
            }

            this.Alternatives[0].IsEligible = this.AllowNoStops;
        }
    }
}
