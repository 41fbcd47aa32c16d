/*
 * Gives each thread its own Random, seeded from a shared counter that is raised atomically, so
 * threads started within the same tick still get different seeds.
 */
using System;
using System.Threading;

namespace ZenriVel.DotNetShared
{
	public static class RandomProvider
	{
		private static int seed = Environment.TickCount;

		private static readonly ThreadLocal<Random> randomWrapper = new ThreadLocal<Random>(() =>
			new Random(Interlocked.Increment(ref seed))
		);

		public static Random GetThreadRandom()
		{
			return randomWrapper.Value;
		}
	}
}
