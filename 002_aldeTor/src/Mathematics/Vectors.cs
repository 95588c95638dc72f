/*
 * Provides mutable 3- and 4-component float vectors, each backed by a public array. Its slots can
 * also be reached through x/y/z(/w) and r/g/b(/a) properties that share the same storage. Add,
 * Sub, Mult, Cross, Normalize and the operators allocate and return a new vector. Set, AddTo,
 * SubFrom, MultBy, SetMult, AddMult and Floor change the receiver in place. Filling a Vec4 from a
 * Vec3 sets w to 1.
 */
using System;

namespace aldeTor.Mathematics
{
	public class Vec3
	{
		public float[] vals;

		public float x { get { return vals[0]; } set { vals[0] = value; } }
		public float y { get { return vals[1]; } set { vals[1] = value; } }
		public float z { get { return vals[2]; } set { vals[2] = value; } }

		/// <summary>
		/// These properties alias slots 0-2, so setting r also changes x.
		/// </summary>
		public float r { get { return vals[0]; } set { vals[0] = value; } }
		public float g { get { return vals[1]; } set { vals[1] = value; } }
		public float b { get { return vals[2]; } set { vals[2] = value; } }

		public Vec3()
		{
			vals = new float[3];
		}
		public Vec3(float x, float y, float z)
		{
			vals = new float[3];
			vals[0] = x;
			vals[1] = y;
			vals[2] = z;
		}
		public Vec3(float val)
		{
			vals = new float[3];
			vals[0] = val;
			vals[1] = val;
			vals[2] = val;
		}

		public Vec3 Add(Vec3 vec)
		{
			return new Vec3(vals[0] + vec.vals[0], vals[1] + vec.vals[1], vals[2] + vec.vals[2]);
		}
		public Vec3 Sub(Vec3 vec)
		{
			return new Vec3(vals[0] - vec.vals[0], vals[1] - vec.vals[1], vals[2] - vec.vals[2]);
		}
		public Vec3 Mult(float val)
		{
			return new Vec3(vals[0] * val, vals[1] * val, vals[2] * val);
		}

		public float Dot(Vec3 vec)
		{
			return (vals[0] * vec.vals[0]) + (vals[1] * vec.vals[1]) + (vals[2] * vec.vals[2]);
		}

		/// <summary>
		/// Uses the right-handed component formula; for example, (1,0,0) cross (0,1,0) gives
		/// (0,0,1).
		/// </summary>
		public Vec3 Cross(Vec3 vec)
		{
			return new Vec3(
				vals[1] * vec.vals[2] - vals[2] * vec.vals[1],
				vals[2] * vec.vals[0] - vals[0] * vec.vals[2],
				vals[0] * vec.vals[1] - vals[1] * vec.vals[0]);
		}

		public float Length()
		{
			return (float)Math.Sqrt(vals[0] * vals[0] + vals[1] * vals[1] + vals[2] * vals[2]);
		}

		/// <summary>
		/// Takes the length of b - this, so the result is the same whichever vector is the
		/// receiver.
		/// </summary>
		public float Distance(Vec3 b)
		{
			Vec3 temp = b.Sub(this);
			return temp.Length();
		}

		/// <summary>
		/// Returns a new vector and leaves this one unchanged; (3,4,0) has length 5 and becomes
		/// (0.6,0.8,0).
		/// </summary>
		public Vec3 Normalize()
		{
			float len = this.Length();
			// Dividing a zero vector by its length would give NaN components, so the vector is
			// returned as a plain copy instead.
			if (len != 0) return new Vec3(vals[0] / len, vals[1] / len, vals[2] / len);
			else return new Vec3(vals[0], vals[1], vals[2]);
		}

		/// <summary>
		/// Copies values, not the array, so src and this stay independent.
		/// </summary>
		public void Set(Vec3 src)
		{
			vals[0] = src.vals[0];
			vals[1] = src.vals[1];
			vals[2] = src.vals[2];
		}
		public void Set(float x, float y, float z)
		{
			vals[0] = x;
			vals[1] = y;
			vals[2] = z;
		}
		public void AddTo(Vec3 vec)
		{
			vals[0] += vec.vals[0];
			vals[1] += vec.vals[1];
			vals[2] += vec.vals[2];
		}
		public void SubFrom(Vec3 vec)
		{
			vals[0] -= vec.vals[0];
			vals[1] -= vec.vals[1];
			vals[2] -= vec.vals[2];
		}
		public void MultBy(float val)
		{
			vals[0] *= val;
			vals[1] *= val;
			vals[2] *= val;
		}
		public void SetMult(Vec3 src, float val)
		{
			vals[0] = src.vals[0] * val;
			vals[1] = src.vals[1] * val;
			vals[2] = src.vals[2] * val;
		}
		/// <summary>
		/// Adds src scaled by val into this without creating a temporary vector. For example,
		/// (1,1,1) with src (2,0,0) and val 0.5 gives (2,1,1).
		/// </summary>
		public void AddMult(Vec3 src, float val)
		{
			vals[0] += src.vals[0] * val;
			vals[1] += src.vals[1] * val;
			vals[2] += src.vals[2] * val;
		}
		public void Floor()
		{
			// Math.Floor rounds toward negative infinity, so -1.5 becomes -2, not -1.
			vals[0] = (float)Math.Floor(vals[0]);
			vals[1] = (float)Math.Floor(vals[1]);
			vals[2] = (float)Math.Floor(vals[2]);
		}

		//Definitions for operators
		public static Vec3 operator +(Vec3 a, Vec3 b) { return a.Add(b); }
		public static Vec3 operator -(Vec3 a, Vec3 b) { return a.Sub(b); }
		/// <summary>
		/// Only vector * float is declared, so 2 * v does not compile with these operators.
		/// </summary>
		public static Vec3 operator *(Vec3 a, float b) { return a.Mult(b); }
	}

	public class Vec4
	{
		public float[] vals;

		public float x { get { return vals[0]; } set { vals[0] = value; } }
		public float y { get { return vals[1]; } set { vals[1] = value; } }
		public float z { get { return vals[2]; } set { vals[2] = value; } }
		public float w { get { return vals[3]; } set { vals[3] = value; } }

		public float r { get { return vals[0]; } set { vals[0] = value; } }
		public float g { get { return vals[1]; } set { vals[1] = value; } }
		public float b { get { return vals[2]; } set { vals[2] = value; } }
		public float a { get { return vals[3]; } set { vals[3] = value; } }

		public Vec4()
		{
			// All four components start at zero, including w.
			vals = new float[4];
		}
		public Vec4(float x, float y, float z, float w)
		{
			vals = new float[4];
			vals[0] = x;
			vals[1] = y;
			vals[2] = z;
			vals[3] = w;
		}
		/// <summary>
		/// w defaults to 1 here, whereas the single-value constructor copies val into w as well.
		/// </summary>
		public Vec4(float x, float y, float z)
		{
			vals = new float[4];
			vals[0] = x;
			vals[1] = y;
			vals[2] = z;
			vals[3] = 1;
		}
		public Vec4(float val)
		{
			vals = new float[4];
			vals[0] = val;
			vals[1] = val;
			vals[2] = val;
			vals[3] = val;
		}

		public Vec4 Add(Vec4 vec)
		{
			// w is added like the other components, so adding two vectors that both have w = 1
			// gives w = 2.
			return new Vec4(vals[0] + vec.vals[0], vals[1] + vec.vals[1], vals[2] + vec.vals[2], vals[3] + vec.vals[3]);
		}
		public Vec4 Sub(Vec4 vec)
		{
			return new Vec4(vals[0] - vec.vals[0], vals[1] - vec.vals[1], vals[2] - vec.vals[2], vals[3] - vec.vals[3]);
		}
		public Vec4 Mult(float val)
		{
			return new Vec4(vals[0] * val, vals[1] * val, vals[2] * val, vals[3] * val);
		}

		public void Set(Vec4 src)
		{
			vals[0] = src.vals[0];
			vals[1] = src.vals[1];
			vals[2] = src.vals[2];
			vals[3] = src.vals[3];
		}
		public void Set(float x, float y, float z, float w)
		{
			vals[0] = x;
			vals[1] = y;
			vals[2] = z;
			vals[3] = w;
		}
		public void AddTo(Vec4 vec)
		{
			vals[0] += vec.vals[0];
			vals[1] += vec.vals[1];
			vals[2] += vec.vals[2];
			vals[3] += vec.vals[3];
		}
		public void SubFrom(Vec4 vec)
		{
			vals[0] -= vec.vals[0];
			vals[1] -= vec.vals[1];
			vals[2] -= vec.vals[2];
			vals[3] -= vec.vals[3];
		}
		public void MultBy(float val)
		{
			vals[0] *= val;
			vals[1] *= val;
			vals[2] *= val;
			vals[3] *= val;
		}
		public void SetMult(Vec4 src, float val)
		{
			vals[0] = src.vals[0] * val;
			vals[1] = src.vals[1] * val;
			vals[2] = src.vals[2] * val;
			vals[3] = src.vals[3] * val;
		}
		/// <summary>
		/// Copies x, y and z and sets w to 1, the same default as the three-argument constructor.
		/// </summary>
		public void Set(Vec3 src)
		{
			vals[0] = src.vals[0];
			vals[1] = src.vals[1];
			vals[2] = src.vals[2];
			vals[3] = 1;
		}

		//Define operators
		public static Vec4 operator +(Vec4 a, Vec4 b) { return a.Add(b); }
		public static Vec4 operator -(Vec4 a, Vec4 b) { return a.Sub(b); }
		public static Vec4 operator *(Vec4 a, float b) { return a.Mult(b); }
	}
}
