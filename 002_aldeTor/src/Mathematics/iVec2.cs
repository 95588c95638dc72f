using System;

namespace aldeTor.Mathematics
{
	/// <summary>
	/// Two ints, mostly tile coordinates. A class, so copies share the instance: use Clone to keep
	/// a point that must not change. x/y are names for vals[0]/vals[1].
	/// </summary>
	public class iVec2
	{
		public int[] vals;

		public int x { get { return vals[0]; } set { vals[0] = value; } }
		public int y { get { return vals[1]; } set { vals[1] = value; } }

		public iVec2()
		{
			vals = new int[2];
		}

		public iVec2 Clone()
		{
			iVec2 v = new iVec2();
			v.Set(this);
			return v;
		}
		/// <summary>
		/// A new vector offset from this one, e.g. (3,4).Clone(0,-2) is (3,2).
		/// </summary>
		public iVec2 Clone(int dx, int dy)
		{
			iVec2 v = new iVec2();
			v.Set(vals[0] + dx, vals[1] + dy);
			return v;
		}

		public void Set(int x, int y)
		{
			vals[0] = x;
			vals[1] = y;
		}
		public void Set(iVec2 src)
		{
			vals[0] = src.vals[0];
			vals[1] = src.vals[1];
		}
	}
}
