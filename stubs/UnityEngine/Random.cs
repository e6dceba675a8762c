// Stand-in for the engine (UnityEngine): random numbers, for running the game's scripts off the engine.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static System.Random rng = new System.Random();

        // Host hook too: makes the sequence repeatable.
        public static void InitState(int seed) { rng = new System.Random(seed); }

        // Min inclusive, max exclusive; min when the range is empty.
        public static int Range(int min, int max)
        {
            if (min == max)
            {
                return min;
            }
            return min < max ? rng.Next(min, max) : rng.Next(max + 1, min + 1);
        }
    }
}
