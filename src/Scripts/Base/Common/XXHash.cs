// The game's seeded hash random numbers: xxHash32 of an index with the seed, so a seed and an index always give the same value.
namespace MIMELIO
{
	public class XXHash
	{
		private const uint Prime2 = 2246822519U;
		private const uint Prime3 = 3266489917U;
		private const uint Prime4 = 668265263U;
		private const uint Prime5 = 374761393U;

		private readonly uint _seed;

		public XXHash(int seed)
		{
			_seed = unchecked((uint)seed);
		}

		// xxHash32 of the four bytes of index.
		public uint GetHash(int index)
		{
			unchecked
			{
				uint h = _seed + Prime5 + 4U;
				h += (uint)index * Prime3;
				h = ((h << 17) | (h >> 15)) * Prime4;
				h ^= h >> 15;
				h *= Prime2;
				h ^= h >> 13;
				h *= Prime3;
				h ^= h >> 16;
				return h;
			}
		}

		// A value in [min, max): the hash scaled onto the range (min when the range is empty).
		public int Range(int min, int max, int index)
		{
			if (max <= min)
			{
				return min;
			}
			ulong span = (ulong)((long)max - min);
			return (int)(min + (long)((GetHash(index) * span) >> 32));
		}
	}
}
