/*
 * Walks every index tuple of an array of any rank like an odometer, with dimension 0 changing
 * fastest, starting from all zeros.
 */
using System;

namespace System.ArrayExtensions
{
    internal class ArrayTraverse
    {
        public int[] Position;
        private int[] maxLengths;

        public ArrayTraverse(Array array)
        {
            maxLengths = new int[array.Rank];
            for (int i = 0; i < array.Rank; ++i)
            {
                maxLengths[i] = array.GetLength(i) - 1;
            }
            Position = new int[array.Rank];
        }

        /// <summary>
        /// For a 2x3 array, [0,0] becomes [1,0], then [0,1]. It returns false once every index is
        /// at its maximum.
        /// </summary>
        public bool Step()
        {
            for (int i = 0; i < Position.Length; ++i)
            {
                if (Position[i] < maxLengths[i])
                {
                    Position[i]++;
                    for (int j = 0; j < i; ++j)
                    {
                        Position[j] = 0;
                    }
                    return true;
                }
            }
            return false;
        }
    }
}
