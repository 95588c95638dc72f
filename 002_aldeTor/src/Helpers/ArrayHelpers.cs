/*
 * Array utilities: filling arrays with fresh or shared values, and shuffling them in place with
 * the engine's RandomNumberGenerator or with System.Random.
 */
using System;
using aldeTor.Mathematics;

namespace aldeTor.Helpers
{
    public class ArrayHelpers
    {
        public static T[] InitializeArray<T>(int length) where T : new()
        {
            T[] array = new T[length];
            for (int i = 0; i < length; ++i)
            {
                array[i] = new T();
            }
            return array;
        }

        /// <summary>
        /// Every slot gets the same value; for a reference type, that is one shared object.
        /// </summary>
        public static void PopulateArray<T>(T[] arr, T value)
        {
            for (int i = 0; i < arr.Length; i++)
            {
                arr[i] = value;
            }
        }

        /// <summary>
        /// A new generator is made on each call.
        /// </summary>
        public static void ShuffleArray<T>(T[] array)
        {
            RandomNumberGenerator rand = new RandomNumberGenerator();
            ShuffleArray(array, rand);
        }

        public static void ShuffleArray<T>(T[] array, RandomNumberGenerator rand)
        {
            ArrayHelpers.ShuffleSubArray(array, rand, 0, array.GetLength(0));
        }

        public static void ShuffleSubArray<T>(T[] array, RandomNumberGenerator rand, int start, int count)
        {
            // Ranges of zero or one element are left as they are.
            if (count <= 1)
            {
                return;
            }
            int end = start + count;
            int rnd;
            T tmp;
            for (int i = start; i < end; i++)
            {
                // Each position is swapped with one drawn by RandSmall between i and end.
                rnd = rand.RandSmall(i, end);                
                tmp = array[i];
                array[i] = array[rnd];
                array[rnd] = tmp;
            }
        }

        public static void ShuffleArray<T>(T[] array, System.Random rand)
        {
            int len = array.GetLength(0);
            int rnd;
            T tmp;
            for (int i = 0; i < len; i++)
            {
                // Random.Next excludes len, so position i swaps with a position from i to len - 1.
                // This is a Fisher–Yates shuffle, in which every ordering is equally likely.
                rnd = rand.Next(i, len);
                tmp = array[i];
                array[i] = array[rnd];
                array[rnd] = tmp;
            }
        } 
    }
}
