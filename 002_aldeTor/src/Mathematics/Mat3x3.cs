/*
 * Stores a 3x3 float matrix in a nine-element array in column-major order, so the entry at row r,
 * column c sits at index (c-1)*3 + (r-1). The class also builds identity, scale and single-axis
 * rotation matrices. Set, RotX, RotY, RotZ, Id and Scale overwrite all nine entries of the
 * existing array in place. Mult and the * operator return a new matrix and leave both operands
 * unchanged. Rot composes the three axis rotations through Mult, then copies the product back into
 * this instance.
 */
using System;

namespace aldeTor.Mathematics
{
	public class Mat3x3
	{
		public float[] matrix;

		public Mat3x3()
		{
			// A new float array is all zeros, so writing only indices 0, 4 and 8 yields the
			// identity.
			matrix = new float[9];
			matrix[0] = 1;
			matrix[4] = 1;
			matrix[8] = 1;
		}

		/// <summary>
		/// Arguments are given row by row but stored by column, so rm12 (row 1, column 2) goes to
		/// index 3 and rm21 goes to index 1.
		/// </summary>
		public Mat3x3(float rm11, float rm12, float rm13,
			float rm21, float rm22, float rm23,
			float rm31, float rm32, float rm33)
		{
			matrix = new float[9];
			matrix[0] = rm11;
			matrix[3] = rm12;
			matrix[6] = rm13;

			matrix[1] = rm21;
			matrix[4] = rm22;
			matrix[7] = rm23;

			matrix[2] = rm31;
			matrix[5] = rm32;
			matrix[8] = rm33;
		}

		/// <summary>
		/// Copies the values one by one instead of sharing src's array, so later changes to src
		/// leave this matrix unchanged.
		/// </summary>
		public void Set(Mat3x3 src)
		{
			matrix[0] = src.matrix[0];
			matrix[3] = src.matrix[3];
			matrix[6] = src.matrix[6];

			matrix[1] = src.matrix[1];
			matrix[4] = src.matrix[4];
			matrix[7] = src.matrix[7];

			matrix[2] = src.matrix[2];
			matrix[5] = src.matrix[5];
			matrix[8] = src.matrix[8];
		}
		public void Set(float rm11, float rm12, float rm13,
			float rm21, float rm22, float rm23,
			float rm31, float rm32, float rm33)
		{
			matrix[0] = rm11;
			matrix[3] = rm12;
			matrix[6] = rm13;

			matrix[1] = rm21;
			matrix[4] = rm22;
			matrix[7] = rm23;

			matrix[2] = rm31;
			matrix[5] = rm32;
			matrix[8] = rm33;
		}

		/// <summary>
		/// Computes this * b with this on the left: each result entry is a row of this dotted with
		/// a column of b. For example, index 0 is this's indices 0, 3, 6 dotted with b's indices 0,
		/// 1, 2.
		/// </summary>
		public Mat3x3 Mult(Mat3x3 b)
		{
			Mat3x3 destM = new Mat3x3();
			destM.matrix[0] = matrix[0] * b.matrix[0] + matrix[3] * b.matrix[1] + matrix[6] * b.matrix[2];
			destM.matrix[3] = matrix[0] * b.matrix[3] + matrix[3] * b.matrix[4] + matrix[6] * b.matrix[5];
			destM.matrix[6] = matrix[0] * b.matrix[6] + matrix[3] * b.matrix[7] + matrix[6] * b.matrix[8];

			destM.matrix[1] = matrix[1] * b.matrix[0] + matrix[4] * b.matrix[1] + matrix[7] * b.matrix[2];
			destM.matrix[4] = matrix[1] * b.matrix[3] + matrix[4] * b.matrix[4] + matrix[7] * b.matrix[5];
			destM.matrix[7] = matrix[1] * b.matrix[6] + matrix[4] * b.matrix[7] + matrix[7] * b.matrix[8];

			destM.matrix[2] = matrix[2] * b.matrix[0] + matrix[5] * b.matrix[1] + matrix[8] * b.matrix[2];
			destM.matrix[5] = matrix[2] * b.matrix[3] + matrix[5] * b.matrix[4] + matrix[8] * b.matrix[5];
			destM.matrix[8] = matrix[2] * b.matrix[6] + matrix[5] * b.matrix[7] + matrix[8] * b.matrix[8];

			return destM;
		}

		/// <summary>
		/// Cofactor expansion along the first row; the identity gives 1*(1*1-0*0) + 0 + 0 = 1.
		/// </summary>
		public float Determinent()
		{
			return matrix[0] * (matrix[4] * matrix[8] - matrix[7] * matrix[5]) +
			matrix[3] * (matrix[7] * matrix[2] - matrix[1] * matrix[8]) +
			matrix[6] * (matrix[1] * matrix[5] - matrix[4] * matrix[2]);
		}

		/// <summary>
		/// Replaces all earlier contents: row 2 becomes (0, cos, sin) and row 3 becomes (0, -sin,
		/// cos). At 90 degrees the column vector (0,1,0) maps to about (0,0,-1).
		/// </summary>
		public void RotX(float radians)
		{
			this.matrix[0] = 1;
			this.matrix[3] = 0;
			this.matrix[6] = 0;

			this.matrix[1] = 0;
			this.matrix[4] = (float)Math.Cos(radians);
			this.matrix[7] = (float)Math.Sin(radians);

			this.matrix[2] = 0;
			this.matrix[5] = -(float)Math.Sin(radians);
			this.matrix[8] = (float)Math.Cos(radians);
		}
		/// <summary>
		/// Row 1 becomes (cos, 0, -sin) and row 3 becomes (sin, 0, cos); the Y row stays (0,1,0).
		/// </summary>
		public void RotY(float radians)
		{
			this.matrix[0] = (float)Math.Cos(radians);
			this.matrix[3] = 0;
			this.matrix[6] = -(float)Math.Sin(radians);

			this.matrix[1] = 0;
			this.matrix[4] = 1;
			this.matrix[7] = 0;

			this.matrix[2] = (float)Math.Sin(radians);
			this.matrix[5] = 0;
			this.matrix[8] = (float)Math.Cos(radians);
		}
		/// <summary>
		/// Row 1 becomes (cos, sin, 0) and row 2 becomes (-sin, cos, 0); the Z row stays (0,0,1).
		/// </summary>
		public void RotZ(float radians)
		{
			this.matrix[0] = (float)Math.Cos(radians);
			this.matrix[3] = (float)Math.Sin(radians);
			this.matrix[6] = 0;

			this.matrix[1] = -(float)Math.Sin(radians);
			this.matrix[4] = (float)Math.Cos(radians);
			this.matrix[7] = 0;

			this.matrix[2] = 0;
			this.matrix[5] = 0;
			this.matrix[8] = 1;
		}

		public void Rot(Vec3 radians, eRotOrder order)
		{
			Mat3x3 rotx = new Mat3x3();
			Mat3x3 roty = new Mat3x3();
			Mat3x3 rotz = new Mat3x3();

			rotx.RotX(radians.x);
			roty.RotY(radians.y);
			rotz.RotZ(radians.z);

			Mat3x3 totalRot;

			switch(order)
			{
				case eRotOrder.XYZ:
					// For column vectors the rightmost factor applies first, so XYZ rotates about
					// X, then Y, then Z.
					totalRot = rotz * roty * rotx;
					break;
				case eRotOrder.ZYX:
					totalRot = rotx * roty * rotz;
					break;
				// Any order other than XYZ and ZYX falls back to the XYZ product.
				default:
					totalRot = rotz * roty * rotx;
					break;
			}

			// totalRot is a new matrix from Mult, so its values are copied into this instance's
			// array.
			Set(totalRot);
		}

		public void Id()
		{
			this.matrix[0] = 1;
			this.matrix[3] = 0;
			this.matrix[6] = 0;

			this.matrix[1] = 0;
			this.matrix[4] = 1;
			this.matrix[7] = 0;

			this.matrix[2] = 0;
			this.matrix[5] = 0;
			this.matrix[8] = 1;
		}

		/// <summary>
		/// Produces a pure diagonal scale matrix that replaces the current contents instead of
		/// combining with them.
		/// </summary>
		public void Scale(Vec3 scale)
		{
			this.matrix[0] = scale.x;
			this.matrix[3] = 0;
			this.matrix[6] = 0;

			this.matrix[1] = 0;
			this.matrix[4] = scale.y;
			this.matrix[7] = 0;

			this.matrix[2] = 0;
			this.matrix[5] = 0;
			this.matrix[8] = scale.z;
		}

		//overloading operators
		public static Mat3x3 operator *(Mat3x3 a, Mat3x3 b) { return a.Mult(b); }
	}
}
