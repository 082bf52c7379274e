/*
 * Gives each thread its own lazily created Random, seeded from the tick count and thread id so
 * threads starting at the same tick still get different sequences.
 */
using System;
using System.Threading;

static class Helper
{
    [System.ThreadStatic]
    private static Random threadRandom;

    public static Random Random
    {
        get
        {
            Random random = threadRandom;
            if (random == null)
            {
                random = (threadRandom = new Random(Environment.TickCount * 31 + Thread.CurrentThread.ManagedThreadId));
            }
            return random;
        }
    }
}
