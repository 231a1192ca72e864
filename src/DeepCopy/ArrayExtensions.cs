/*
 * Calls an action on every index of an array of any rank, passing the array and the current index
 * tuple. ArrayTraverse advances that tuple like an odometer, with the first dimension turning
 * fastest. The same int[] is reused and changed between calls.
 */
using System;

namespace DeepCopy
{
    public static class ArrayExtensions
    {
        public static void ForEach(this Array array, Action<Array, int[]> action)
        {
            // This also covers any zero-length dimension, since the do-while calls the action once
            // before stepping.
            if (array.LongLength == 0)
                return;
            ArrayTraverse walker = new ArrayTraverse(array);
            do action(array, walker.Position);
            while (walker.Step());
        }
    }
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
        /// For a 2x3 array, the order is [0,0], [1,0], [0,1], [1,1], [0,2], [1,2], then false.
        /// </summary>
        public bool Step()
        {
            for (int i = 0; i < Position.Length; ++i)
            {
                if (Position[i] < maxLengths[i])
                {
                    Position[i]++;
                    for (int j = 0; j < i; j++)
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
