using System;

namespace aldeTor.Mathematics
{
	/// <summary>
	/// Order of the axis rotations in Rot. XYZ rotates about x first, ZYX about z first.
	/// </summary>
	public enum eRotOrder
	{
		XYZ,
		ZYX
	}

	/// <summary>
	/// Sixteen floats stored column by column, as GL expects: element (row r, column c), counting
	/// from 0, sits at index r + 4*c, so the translation is at 12, 13 and 14. Points are column
	/// vectors, so in a*b the transform b acts first.
	/// </summary>
	public class Mat4x4
	{
		public float[] matrix;

		public float x { get { return matrix[12]; } set { matrix[12] = value; } }
		public float y { get { return matrix[13]; } set { matrix[13] = value; } }
		public float z { get { return matrix[14]; } set { matrix[14] = value; } }

		/// <summary>
		/// A new matrix starts as the identity, not all zeros.
		/// </summary>
		public Mat4x4()
		{
			matrix = new float[16];
			Id();
		}

		public void Id()
		{
			for (int i = 0; i < 16; i++)
			{
				matrix[i] = 0;
			}
			matrix[0] = 1;
			matrix[5] = 1;
			matrix[10] = 1;
			matrix[15] = 1;
		}

		public void Set(Mat4x4 src)
		{
			Array.Copy(src.matrix, matrix, 16);
		}

		public void CopyTo(Mat4x4 dst)
		{
			dst.Set(this);
		}

		/// <summary>
		/// Copies the translation out into dst.
		/// </summary>
		public void CopyTrans(Vec3 dst)
		{
			dst.Set(matrix[12], matrix[13], matrix[14]);
		}

		/// <summary>
		/// Rounds the translation toward negative infinity, like Vec3.Floor; the rest is unchanged.
		/// </summary>
		public void FloorTrans()
		{
			matrix[12] = (float)Math.Floor(matrix[12]);
			matrix[13] = (float)Math.Floor(matrix[13]);
			matrix[14] = (float)Math.Floor(matrix[14]);
		}

		/// <summary>
		/// Trans, Scale and Rot overwrite every element, like the Mat3x3 versions, so earlier
		/// contents are lost. Combine them with Mult or *.
		/// </summary>
		public void Trans(Vec3 trans)
		{
			Trans(trans.x, trans.y, trans.z);
		}
		public void Trans(float x, float y, float z)
		{
			Id();
			matrix[12] = x;
			matrix[13] = y;
			matrix[14] = z;
		}

		public void Scale(Vec3 scale)
		{
			Id();
			matrix[0] = scale.x;
			matrix[5] = scale.y;
			matrix[10] = scale.z;
		}

		/// <summary>
		/// The rotation built by Mat3x3.Rot, with no translation. Angles are in radians.
		/// </summary>
		public void Rot(Vec3 radians, eRotOrder order)
		{
			Mat3x3 rot = new Mat3x3();
			rot.Rot(radians, order);

			Id();
			for (int c = 0; c < 3; c++)
			{
				for (int r = 0; r < 3; r++)
				{
					matrix[r + 4 * c] = rot.matrix[r + 3 * c];
				}
			}
		}

		/// <summary>
		/// result = this × b. result must not be this, since this is read while result is written.
		/// </summary>
		public void Mult(Mat4x4 b, Mat4x4 result)
		{
			for (int c = 0; c < 4; c++)
			{
				for (int r = 0; r < 4; r++)
				{
					result.matrix[r + 4 * c] =
						matrix[r] * b.matrix[4 * c] +
						matrix[r + 4] * b.matrix[1 + 4 * c] +
						matrix[r + 8] * b.matrix[2 + 4 * c] +
						matrix[r + 12] * b.matrix[3 + 4 * c];
				}
			}
		}

		/// <summary>
		/// Transforms the point p (w = 1) into result, without a w divide. p and result may be the
		/// same vector.
		/// </summary>
		public void Mult(Vec3 p, ref Vec3 result)
		{
			float px = p.x, py = p.y, pz = p.z;
			result.x = matrix[0] * px + matrix[4] * py + matrix[8] * pz + matrix[12];
			result.y = matrix[1] * px + matrix[5] * py + matrix[9] * pz + matrix[13];
			result.z = matrix[2] * px + matrix[6] * py + matrix[10] * pz + matrix[14];
		}

		/// <summary>
		/// Transforms the point p (w = 1) and divides by the resulting w. Returns a new vector.
		/// </summary>
		public Vec3 Project(Vec3 p)
		{
			float w = matrix[3] * p.x + matrix[7] * p.y + matrix[11] * p.z + matrix[15];
			return new Vec3(
				(matrix[0] * p.x + matrix[4] * p.y + matrix[8] * p.z + matrix[12]) / w,
				(matrix[1] * p.x + matrix[5] * p.y + matrix[9] * p.z + matrix[13]) / w,
				(matrix[2] * p.x + matrix[6] * p.y + matrix[10] * p.z + matrix[14]) / w);
		}

		/// <summary>
		/// Writes the inverse into dst, treating this as affine (bottom row 0 0 0 1), which holds
		/// for object, view and ortho matrices. The 3x3 part is inverted into scratch, then the
		/// translation becomes -inverse(3x3) × translation. A singular 3x3 part gives infinities.
		/// </summary>
		public void Inverse(Mat4x4 dst, Mat3x3 scratch)
		{
			float a00 = matrix[0], a01 = matrix[4], a02 = matrix[8];
			float a10 = matrix[1], a11 = matrix[5], a12 = matrix[9];
			float a20 = matrix[2], a21 = matrix[6], a22 = matrix[10];
			float tx = matrix[12], ty = matrix[13], tz = matrix[14];

			float c00 = a11 * a22 - a12 * a21;
			float c01 = a12 * a20 - a10 * a22;
			float c02 = a10 * a21 - a11 * a20;
			float inv_det = 1.0f / (a00 * c00 + a01 * c01 + a02 * c02);

			// scratch gets the inverse in its own column-major layout, row by row
			scratch.Set(
				c00 * inv_det, (a02 * a21 - a01 * a22) * inv_det, (a01 * a12 - a02 * a11) * inv_det,
				c01 * inv_det, (a00 * a22 - a02 * a20) * inv_det, (a02 * a10 - a00 * a12) * inv_det,
				c02 * inv_det, (a01 * a20 - a00 * a21) * inv_det, (a00 * a11 - a01 * a10) * inv_det);

			float[] s = scratch.matrix;
			dst.Id();
			for (int c = 0; c < 3; c++)
			{
				for (int r = 0; r < 3; r++)
				{
					dst.matrix[r + 4 * c] = s[r + 3 * c];
				}
			}
			dst.matrix[12] = -(s[0] * tx + s[3] * ty + s[6] * tz);
			dst.matrix[13] = -(s[1] * tx + s[4] * ty + s[7] * tz);
			dst.matrix[14] = -(s[2] * tx + s[5] * ty + s[8] * tz);
		}

		/// <summary>
		/// Overwrites this with an orthographic projection. left..right and bottom..top map to
		/// -1..1 with y up (not flipped). near and far are z values in camera space, not distances:
		/// z = near maps to depth -1 and z = far to +1, so the defaults near -1, far -1000 show z
		/// from -1 down to -1000, and a larger z is nearer the viewer.
		/// </summary>
		public void Ortho(float left, float right, float top, float bottom, float near, float far)
		{
			Id();
			matrix[0] = 2.0f / (right - left);
			matrix[5] = 2.0f / (top - bottom);
			matrix[10] = 2.0f / (far - near);
			matrix[12] = -(right + left) / (right - left);
			matrix[13] = -(top + bottom) / (top - bottom);
			matrix[14] = -(far + near) / (far - near);
		}

		//overloading operators
		public static Mat4x4 operator *(Mat4x4 a, Mat4x4 b)
		{
			Mat4x4 result = new Mat4x4();
			a.Mult(b, result);
			return result;
		}
	}
}
