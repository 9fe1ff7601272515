// Stand-in for Managed DirectX 1.1 math (Vector2, Vector3, Matrix): real math with Direct3D's
// conventions (row vectors multiplied on the left, left-handed), so facing, movement, picking,
// line of sight and aiming compute as they would under DirectX.
using System;

namespace Microsoft.DirectX
{
	/// <summary>
	/// A point whose w comes out 0 is returned without dividing here, whereas Direct3DX's
	/// TransformCoordinate always divides by w to project the result back to w = 1.
	/// </summary>
	public struct Vector2
	{
		public float X, Y;

		public Vector2(float x, float y) { X = x; Y = y; }

		public static Vector2 Empty { get { return new Vector2(); } }

		public static float Dot(Vector2 a, Vector2 b) { return a.X * b.X + a.Y * b.Y; }

		public static Vector2 Lerp(Vector2 a, Vector2 b, float s) { return new Vector2(a.X + (b.X - a.X) * s, a.Y + (b.Y - a.Y) * s); }

		public override string ToString() { return X + "," + Y; }
	}

	public struct Vector3
	{
		public float X, Y, Z;

		public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

		public static Vector3 Empty { get { return new Vector3(); } }

		public float Length() { return (float)Math.Sqrt(LengthSq()); }

		public float LengthSq() { return X * X + Y * Y + Z * Z; }

		public void Normalize() { this = Normalize(this); }

		public void Add(Vector3 v) { X += v.X; Y += v.Y; Z += v.Z; }

		public void Subtract(Vector3 v) { X -= v.X; Y -= v.Y; Z -= v.Z; }

		public void TransformCoordinate(Matrix m) { this = TransformCoordinate(this, m); }

		public static Vector3 Normalize(Vector3 v)
		{
			float l = v.Length();
			return l > 0 ? new Vector3(v.X / l, v.Y / l, v.Z / l) : v;
		}

		public static float Dot(Vector3 a, Vector3 b) { return a.X * b.X + a.Y * b.Y + a.Z * b.Z; }

		public static Vector3 Cross(Vector3 a, Vector3 b)
		{
			return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float s) { return a + (b - a) * s; }

		public static Vector3 TransformCoordinate(Vector3 v, Matrix m)
		{
			float w = v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + m.M44;
			Vector3 r = TransformNormal(v, m);
			r.X += m.M41; r.Y += m.M42; r.Z += m.M43;
			return w != 0 && w != 1 ? r * (1 / w) : r;
		}

		public static Vector3 TransformNormal(Vector3 v, Matrix m)
		{
			return new Vector3(v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31,
				v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32,
				v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.X, -a.Y, -a.Z); }
		public static Vector3 operator *(Vector3 a, float s) { return new Vector3(a.X * s, a.Y * s, a.Z * s); }
		public static Vector3 operator *(float s, Vector3 a) { return a * s; }
		public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
		public override bool Equals(object o) { return o is Vector3 && (Vector3)o == this; }
		public override int GetHashCode() { return X.GetHashCode() ^ Y.GetHashCode() * 31 ^ Z.GetHashCode() * 17; }
		public override string ToString() { return X + "," + Y + "," + Z; }
	}

	public struct Matrix
	{
		public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

		public static Matrix Identity
		{
			get { Matrix m = new Matrix(); m.M11 = m.M22 = m.M33 = m.M44 = 1; return m; }
		}

		float this[int r, int c]
		{
			get
			{
				switch (r * 4 + c)
				{
					case 0: return M11; case 1: return M12; case 2: return M13; case 3: return M14;
					case 4: return M21; case 5: return M22; case 6: return M23; case 7: return M24;
					case 8: return M31; case 9: return M32; case 10: return M33; case 11: return M34;
					case 12: return M41; case 13: return M42; case 14: return M43; default: return M44;
				}
			}
			set
			{
				switch (r * 4 + c)
				{
					case 0: M11 = value; break; case 1: M12 = value; break; case 2: M13 = value; break; case 3: M14 = value; break;
					case 4: M21 = value; break; case 5: M22 = value; break; case 6: M23 = value; break; case 7: M24 = value; break;
					case 8: M31 = value; break; case 9: M32 = value; break; case 10: M33 = value; break; case 11: M34 = value; break;
					case 12: M41 = value; break; case 13: M42 = value; break; case 14: M43 = value; break; default: M44 = value; break;
				}
			}
		}

		public static Matrix operator *(Matrix a, Matrix b)
		{
			Matrix m = new Matrix();
			for (int r = 0; r < 4; r++)
				for (int c = 0; c < 4; c++)
					m[r, c] = a[r, 0] * b[0, c] + a[r, 1] * b[1, c] + a[r, 2] * b[2, c] + a[r, 3] * b[3, c];
			return m;
		}

		public static Matrix Translation(Vector3 v) { return Translation(v.X, v.Y, v.Z); }

		public static Matrix Translation(float x, float y, float z)
		{
			Matrix m = Identity; m.M41 = x; m.M42 = y; m.M43 = z; return m;
		}

		public static Matrix Scaling(Vector3 v) { return Scaling(v.X, v.Y, v.Z); }

		public static Matrix Scaling(float x, float y, float z)
		{
			Matrix m = Identity; m.M11 = x; m.M22 = y; m.M33 = z; return m;
		}

		public static Matrix RotationX(float a)
		{
			Matrix m = Identity; float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
			m.M22 = c; m.M23 = s; m.M32 = -s; m.M33 = c; return m;
		}

		public static Matrix RotationY(float a)
		{
			Matrix m = Identity; float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
			m.M11 = c; m.M13 = -s; m.M31 = s; m.M33 = c; return m;
		}

		public static Matrix RotationZ(float a)
		{
			Matrix m = Identity; float c = (float)Math.Cos(a), s = (float)Math.Sin(a);
			m.M11 = c; m.M12 = s; m.M21 = -s; m.M22 = c; return m;
		}

		public static Matrix RotationAxis(Vector3 axis, float a)
		{
			Vector3 v = Vector3.Normalize(axis);
			float c = (float)Math.Cos(a), s = (float)Math.Sin(a), t = 1 - c;
			Matrix m = Identity;
			m.M11 = t * v.X * v.X + c; m.M12 = t * v.X * v.Y + s * v.Z; m.M13 = t * v.X * v.Z - s * v.Y;
			m.M21 = t * v.X * v.Y - s * v.Z; m.M22 = t * v.Y * v.Y + c; m.M23 = t * v.Y * v.Z + s * v.X;
			m.M31 = t * v.X * v.Z + s * v.Y; m.M32 = t * v.Y * v.Z - s * v.X; m.M33 = t * v.Z * v.Z + c;
			return m;
		}

		public static Matrix RotationYawPitchRoll(float yaw, float pitch, float roll)
		{
			return RotationZ(roll) * RotationX(pitch) * RotationY(yaw);
		}

		public static Matrix LookAtLH(Vector3 eye, Vector3 at, Vector3 up)
		{
			Vector3 z = Vector3.Normalize(at - eye);
			Vector3 x = Vector3.Normalize(Vector3.Cross(up, z));
			Vector3 y = Vector3.Cross(z, x);
			Matrix m = Identity;
			m.M11 = x.X; m.M12 = y.X; m.M13 = z.X;
			m.M21 = x.Y; m.M22 = y.Y; m.M23 = z.Y;
			m.M31 = x.Z; m.M32 = y.Z; m.M33 = z.Z;
			m.M41 = -Vector3.Dot(x, eye); m.M42 = -Vector3.Dot(y, eye); m.M43 = -Vector3.Dot(z, eye);
			return m;
		}

		public static Matrix PerspectiveFovLH(float fovy, float aspect, float zn, float zf)
		{
			float ys = 1.0f / (float)Math.Tan(fovy / 2), q = zf / (zf - zn);
			Matrix m = new Matrix();
			m.M11 = ys / aspect; m.M22 = ys; m.M33 = q; m.M34 = 1; m.M43 = -zn * q;
			return m;
		}

		public void Invert() { this = Invert(this); }

		/// <summary>Gauss-Jordan inverse; a singular matrix comes back unchanged.</summary>
		public static Matrix Invert(Matrix src)
		{
			Matrix a = src, inv = Identity;
			for (int c = 0; c < 4; c++)
			{
				int p = c;
				for (int r = c + 1; r < 4; r++)
					if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
				if (a[p, c] == 0) return src;
				for (int k = 0; k < 4; k++)
				{
					float t = a[c, k]; a[c, k] = a[p, k]; a[p, k] = t;
					t = inv[c, k]; inv[c, k] = inv[p, k]; inv[p, k] = t;
				}
				float d = a[c, c];
				for (int k = 0; k < 4; k++) { a[c, k] /= d; inv[c, k] /= d; }
				for (int r = 0; r < 4; r++)
				{
					if (r == c) continue;
					float f = a[r, c];
					for (int k = 0; k < 4; k++) { a[r, k] -= f * a[c, k]; inv[r, k] -= f * inv[c, k]; }
				}
			}
			return inv;
		}
	}
}
