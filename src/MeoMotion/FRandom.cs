using System;

namespace MeoMotion
{
    /// <summary>
    /// Extremely simple but fast random number generator.
    /// </summary>
    class FRandom
    {
        /// <summary>
        /// This is 1 / 2^31, so a value masked to 31 bits scales into [0, 1).
        /// </summary>
        const double RU_INT = 1.0 / (Int32.MaxValue + 1.0);
        /// <summary>
        /// This is 1 / 2^32, which scales a full 32-bit value into [0, 1).
        /// </summary>
        const double RU_UINT = 1.0 / (UInt32.MaxValue + 1.0);
        const UInt32 Y = 842502087;
        const UInt32 Z = 3579807591;
        const UInt32 W = 273326509;

        UInt32 x, y, z, w;
        /// <summary>
        /// Creates a new XOR shift generator.
        /// </summary>
        /// <param name="seed">The number to start with.</param>
        public FRandom(Int32 seed)
        {
            Reset(seed);
        }

        /// <summary>
        /// Sets the generator back to its seed.
        /// </summary>
        /// <param name="seed">The seed number.</param>
        public void Reset(Int32 seed)
        {
            // Only x takes the seed, and y, z and w restart from fixed constants, so one seed
            // always replays the same sequence.
            x = (UInt32)seed;
            y = Y;
            z = Z;
            w = W;
        }

        /// <summary>
        /// Generates a random number in the range [lowest-highest)
        /// </summary>
        /// <param name="lowest">The lowest number in the range (inclusive).</param>
        /// <param name="highest">The highest number in the range (exclusive).</param>
        /// <returns>Returns a random number in the range [lowest-highest)</returns>
        public Int32 Next(Int32 lowest, Int32 highest)
        {
            // lowest == highest is accepted and returns lowest, while Next(range) rejects a range
            // of 0.
            if (lowest > highest)
            {
                throw new ArgumentOutOfRangeException("highest must be > lowest");
            }
            // Every method advances the shared state once, so all kinds of call draw from one
            // sequence.
            UInt32 t = x ^ (x << 11);
            x = y; y = z; z = w;
            Int32 range = highest - lowest;
            // The subtraction overflowed. For example, -2,000,000,000 to 2,000,000,000 spans
            // 4,000,000,000, so the span is taken in Int64 and scaled by all 32 bits, and lowest is
            // added in Int64 too, before the result, which lies in the range, is cast back.
            if (range < 0)
            {
                return (Int32)(lowest + (Int64)(RU_UINT * (w = (w ^ (w >> 19) ^ (t ^ (t >> 8)))) * ((Int64)highest - (Int64)lowest)));
            }
            return lowest + (Int32)(RU_INT * (Int32.MaxValue & (w = (w ^ (w >> 19) ^ (t ^ (t >> 8))))) * range);
        }

        /// <summary>
        /// Generates a random number in the range [0-range)
        /// </summary>
        /// <param name="range">The number that must not be exceeded, the top of the range (exclusive).</param>
        /// <returns>Returns a random number in the range [0-range)</returns>
        public Int32 Next(Int32 range)
        {
            if (range <= 0)
            {
                throw new ArgumentOutOfRangeException("range must be > 0");
            }
            UInt32 t = x ^ (x << 11);
            x = y; y = z; z = w;
            return (Int32)(RU_INT * (Int32.MaxValue & (w = (w ^ (w >> 19) ^ (t ^ (t >> 8))))) * range);
        }

        /// <summary>
        /// Generates a random Double number in the range [0-1)
        /// </summary>
        /// <returns>Returns a random Double number in the range [0-1)</returns>
        public Double NextDouble()
        {
            UInt32 t = x ^ (x << 11);
            x = y; y = z; z = w;
            return RU_INT * (Int32.MaxValue & (w = (w ^ (w >> 19) ^ (t ^ (t >> 8)))));
        }

        /// <summary>
        /// Generates a random Single number in the range [0-1)
        /// </summary>
        /// <returns>Returns a random Single number in the range [0-1)</returns>
        public Single NextFloat()
        {
            UInt32 t = x ^ (x << 11);
            x = y; y = z; z = w;
            return (Single)(RU_INT * (Int32.MaxValue & (w = (w ^ (w >> 19) ^ (t ^ (t >> 8))))));
        }
    }
}
