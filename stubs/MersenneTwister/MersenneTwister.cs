// Stand-in for NPack's MersenneTwister (the seeded random number generator that Die and
// AttackProbability use). It is the MT19937 generator, written from its published algorithm:
// the same seed gives the same sequence on every machine. Next(min, max) includes max, as the
// callers' ranges (Die: faces 0-5 from Next(0, 5)) read it.
namespace NPack
{
	public class MersenneTwister
	{
		const int N = 624;
		const int M = 397;
		const uint MatrixA = 0x9908b0df;
		const uint UpperMask = 0x80000000;
		const uint LowerMask = 0x7fffffff;

		readonly uint[] mt = new uint[N];
		int mti;

		public MersenneTwister(int seed)
		{
			mt[0] = (uint)seed;
			for (mti = 1; mti < N; mti++)
				mt[mti] = 1812433253u * (mt[mti - 1] ^ (mt[mti - 1] >> 30)) + (uint)mti;
		}

		uint NextUInt()
		{
			if (mti >= N)
			{
				int k;
				uint y;
				for (k = 0; k < N - M; k++)
				{
					y = (mt[k] & UpperMask) | (mt[k + 1] & LowerMask);
					mt[k] = mt[k + M] ^ (y >> 1) ^ ((y & 1) != 0 ? MatrixA : 0);
				}
				for (; k < N - 1; k++)
				{
					y = (mt[k] & UpperMask) | (mt[k + 1] & LowerMask);
					mt[k] = mt[k + (M - N)] ^ (y >> 1) ^ ((y & 1) != 0 ? MatrixA : 0);
				}
				y = (mt[N - 1] & UpperMask) | (mt[0] & LowerMask);
				mt[N - 1] = mt[M - 1] ^ (y >> 1) ^ ((y & 1) != 0 ? MatrixA : 0);
				mti = 0;
			}
			uint r = mt[mti++];
			r ^= r >> 11;
			r ^= (r << 7) & 0x9d2c5680;
			r ^= (r << 15) & 0xefc60000;
			r ^= r >> 18;
			return r;
		}

		/// <summary>A value from minValue to maxValue, both included.</summary>
		public int Next(int minValue, int maxValue)
		{
			if (maxValue <= minValue) return minValue;
			ulong span = (ulong)((long)maxValue - minValue + 1);
			return (int)(minValue + (long)(NextUInt() % span));
		}
	}
}
