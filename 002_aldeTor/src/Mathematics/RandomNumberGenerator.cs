using System;

namespace aldeTor.Mathematics
{
	/// <summary>
	/// Wraps System.Random. Integer upper bounds are exclusive, so Rand(0, n) is a valid index
	/// into an array of length n.
	/// </summary>
	public class RandomNumberGenerator
	{
		Random random;

		public RandomNumberGenerator()
		{
			random = new Random();
		}

		/// <summary>
		/// The same seed gives the same sequence of results afterwards.
		/// </summary>
		public void SetSeed(int seed)
		{
			random = new Random(seed);
		}

		public bool CoinFlip()
		{
			return random.Next(2) == 0;
		}

		/// <summary>
		/// True with probability chance/range, e.g. (1000, 400) is true 40% of the time.
		/// </summary>
		public bool CoinFlipWeighted(int range, int chance)
		{
			return random.Next(range) < chance;
		}

		public int Rand(int min, int max)
		{
			return random.Next(min, max);
		}

		public float Rand(float min, float max)
		{
			return min + (float)random.NextDouble() * (max - min);
		}

		public int RandSmall(int min, int max)
		{
			return random.Next(min, max);
		}
	}
}
