using System;
using System.Text;
using System.Security.Cryptography;

namespace ModelFramework
{
    public class ReproducibleRandom
    {
        public int Seed { get; protected set; }
        private HashAlgorithm hashAlgorithm;

        public ReproducibleRandom(int seed)
        {
            this.Seed = seed;
            this.hashAlgorithm = MD5.Create();
        }

        public double this[int index]
        {
            get
            {
                return this.GetRandom(index);
            }
        }

        /// <summary>
        /// Maps the hash to [0, 1]; the same seed and index always give the same value.
        /// </summary>
        private double GetRandom(int value)
        {
            int hashCode = this.Hash(value);
            const double MaxRandomValue = Int32.MaxValue;
            return (double)hashCode / MaxRandomValue;
        }

        private int Hash(int value)
        {
            // Seed plus index can overflow; in the default unchecked context it wraps around.
            byte[] bytes = BitConverter.GetBytes(this.Seed + value);
            byte[] hash;
            // ComputeHash on the shared MD5 instance is not thread-safe, so every draw locks it.
            lock (this.hashAlgorithm)
            {
                hash = this.hashAlgorithm.ComputeHash(bytes);
            }
            // Math.Abs throws OverflowException when the hash's first four bytes read as
            // Int32.MinValue.
            return Math.Abs(BitConverter.ToInt32(hash, 0));
        }

        public int this[int index, int maxValue]
        {
            get
            {
                int returnVal;
                // Locks the hash object because ComputeHash on a shared MD5 instance is not
                // thread-safe.
                lock (this.hashAlgorithm)
                {
                    returnVal = this.GetRandom(index, maxValue);
                }
                return returnVal;
            }
        }

        private int GetRandom(int value, int maxValue)
        {
            int hashCode = this.Hash(value);
            const double MaxRandomValue = Int32.MaxValue;
            double temp = (double)hashCode / MaxRandomValue;
            // The result is in 0..maxValue-1; a hash of exactly Int32.MaxValue is taken as the
            // last of them.
            return Math.Min((int)Math.Floor(temp * maxValue), maxValue - 1);
            
        }

        public double this[int index, double maxValue]
        {
            get
            {
                return this.GetRandom(index) * maxValue;
            }
        }

        public static int GetRandomIndex(int bigNum, int smallNum)
        {
            // Packs two counters into one index: bigNum shifted left 7 bits and masked to 24 bits,
            // plus smallNum. For bigNum 3 and smallNum 5 the index is 389.
            return (bigNum << 7 & 0xFFFFFF) + smallNum;
        }

    }
}
