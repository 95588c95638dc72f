/*
 * Two-component float vector kept in the array vals, with x/y and r/g as aliases for the same two
 * slots. Methods and operators that return a Vec2 allocate a new one, while the void methods
 * change this instance in place. Vec2 is a class, so in-place changes are seen through every
 * reference to it.
 */
using System;

namespace aldeTor.Mathematics {
	public class Vec2 {
		/// <summary>
		/// Every accessor reads slots 0 and 1, so a replacement array must hold at least two
		/// elements.
		/// </summary>
		public float[] vals;
		public float x {
			get {
				return vals [0];
			} set {
				vals [0] = value;
			}
		}

		public float y {
			get {
				return vals [1];
			} set {
				vals [1] = value;
			}
		}

		public float r {
			get {
				return vals[0];
			} set{ 
				vals [0] = value;
			}
		}

		public float g {
			get {
				return vals [1];
			} set {
				vals [1] = value;
			}
		}

		public Vec2() {
			vals = new float[2];
		}

		public Vec2(float x, float y) {
			vals = new float[2];
			vals[0] = x;
			vals[1] = y;
		}

		public Vec2(float val) {
			vals = new float[2];
			vals[0] = val;
			vals[1] = val;
		}

		// heavy duty math stuff

		public Vec2 Add(Vec2 vec) {
			return new Vec2(vals[0] + vec.vals[0], vals[1] + vec.vals[1]);
		}

		public Vec2 Sub(Vec2 vec) {
			return new Vec2(vals[0] - vec.vals[0], vals[1] - vec.vals[1]);
		}

		public Vec2 Mult(float val) {
			return new Vec2(vals[0] * val, vals[1] * val);
		}

		public float Dot(Vec2 vec) {
			return vals[0]*vec.vals[0] + vals[1]*vec.vals[1];
		}

		// The cross product of two vectors in the plane points out of it; this is its length.
		public float Cross(Vec2 vec) {
			// The result is signed: (1,0) with (0,1) gives 1 and the reverse order gives -1, so
			// the sign tells which side vec lies on.
			return vals[0]*vec.vals[1] - vals[1]*vec.vals[0];
		}

		public float Length() {
			return (float)Math.Sqrt(vals[0]*vals[0] + vals[1]*vals[1]);
		}

		public float Distance(Vec2 b) {
			// Distance from (0,0) to (3,4) is the length of (3,4), which is 5.
			Vec2 v = b.Sub(this);
			return v.Length();
		}

		public Vec2 Normalize() {
			float l = Length();
			if (l != 0) {
				return new Vec2(vals[0]/l, vals[1]/l);
			}
			// A zero-length vector cannot be scaled to unit length, so it is returned unchanged as
			// a copy.
			return new Vec2(vals[0], vals[1]);
		}

		public void Set(Vec2 src) {
			vals[0] = src.vals[0];
			vals[1] = src.vals[1];
		}
		
		public void Set(float x, float y) {
			vals[0] = x;
			vals[1] = y;
		}

		public void AddTo(Vec2 vec) {
			vals[0] += vec.vals[0];
			vals[1] += vec.vals[1];
		}

		public void SubFrom(Vec2 vec) {
			vals[0] -= vec.vals[0];
			vals[1] -= vec.vals[1];
		}

		public void MultBy(float val) {
			vals[0] *= val;
			vals[1] *= val;
		}

		public void SetMult(Vec2 src, float val) {
			vals[0] = src.vals[0] * val;
			vals[1] = src.vals[1] * val;
		}

		public void AddMult(Vec2 src, float val) {
			vals[0] += src.vals[0] * val;
			vals[1] += src.vals[1] * val;
		}

		public void Floor() {
			// Math.Floor rounds toward negative infinity, so -1.5 becomes -2.
			vals[0] = (float)Math.Floor(vals[0]);
			vals[1] = (float)Math.Floor(vals[1]);
		}

		// operator overloading

		public static Vec2 operator +(Vec2 a, Vec2 b) {
			return a.Add(b);
		}

		public static Vec2 operator -(Vec2 a, Vec2 b) {
			return a.Sub(b);
		}

		public static Vec2 operator *(Vec2 a, float b) {
			return a.Mult(b);
		}
	}
	
}
