// Stand-in for the Unity engine: vectors, quaternions, Mathf, Color and Random with Unity's conventions.
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float _x, float _y)
		{
			x = _x;
			y = _y;
		}

		public float this[int _index]
		{
			get { return _index == 0 ? x : _index == 1 ? y : throw new IndexOutOfRangeException("Invalid Vector2 index!"); }
			set { if (_index == 0) x = value; else if (_index == 1) y = value; else throw new IndexOutOfRangeException("Invalid Vector2 index!"); }
		}

		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }

		public static implicit operator Vector3(Vector2 _vector) { return new Vector3(_vector.x, _vector.y, 0f); }
		public static implicit operator Vector2(Vector3 _vector) { return new Vector2(_vector.x, _vector.y); }
		public static Vector2 operator +(Vector2 _a, Vector2 _b) { return new Vector2(_a.x + _b.x, _a.y + _b.y); }
		public static Vector2 operator -(Vector2 _a, Vector2 _b) { return new Vector2(_a.x - _b.x, _a.y - _b.y); }
		public static Vector2 operator *(Vector2 _a, float _d) { return new Vector2(_a.x * _d, _a.y * _d); }
		public static Vector2 operator /(Vector2 _a, float _d) { return new Vector2(_a.x / _d, _a.y / _d); }

		public override string ToString()
		{
			return string.Format("({0:F1}, {1:F1})", x, y);
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float _x, float _y, float _z)
		{
			x = _x;
			y = _y;
			z = _z;
		}

		public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
		public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
		public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
		public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
		public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }

		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

		public Vector3 normalized
		{
			get
			{
				float length = magnitude;
				return length > 1e-5f ? this / length : zero;
			}
		}

		public static Vector3 operator +(Vector3 _a, Vector3 _b) { return new Vector3(_a.x + _b.x, _a.y + _b.y, _a.z + _b.z); }
		public static Vector3 operator -(Vector3 _a, Vector3 _b) { return new Vector3(_a.x - _b.x, _a.y - _b.y, _a.z - _b.z); }
		public static Vector3 operator -(Vector3 _a) { return new Vector3(-_a.x, -_a.y, -_a.z); }
		public static Vector3 operator *(Vector3 _a, float _d) { return new Vector3(_a.x * _d, _a.y * _d, _a.z * _d); }
		public static Vector3 operator *(float _d, Vector3 _a) { return new Vector3(_a.x * _d, _a.y * _d, _a.z * _d); }
		public static Vector3 operator /(Vector3 _a, float _d) { return new Vector3(_a.x / _d, _a.y / _d, _a.z / _d); }
		public static bool operator ==(Vector3 _a, Vector3 _b) { return SqrMagnitude(_a - _b) < 1e-10f; }
		public static bool operator !=(Vector3 _a, Vector3 _b) { return !(_a == _b); }

		public static float Dot(Vector3 _a, Vector3 _b) { return _a.x * _b.x + _a.y * _b.y + _a.z * _b.z; }
		public static Vector3 Cross(Vector3 _a, Vector3 _b) { return new Vector3(_a.y * _b.z - _a.z * _b.y, _a.z * _b.x - _a.x * _b.z, _a.x * _b.y - _a.y * _b.x); }
		public static float Distance(Vector3 _a, Vector3 _b) { return (_a - _b).magnitude; }
		public static float SqrMagnitude(Vector3 _a) { return Dot(_a, _a); }
		public static Vector3 Scale(Vector3 _a, Vector3 _b) { return new Vector3(_a.x * _b.x, _a.y * _b.y, _a.z * _b.z); }

		public static Vector3 Lerp(Vector3 _a, Vector3 _b, float _t)
		{
			_t = Mathf.Clamp01(_t);
			return _a + (_b - _a) * _t;
		}

		/// <summary>
		/// Turns the direction spherically and blends the length linearly, as Unity does.
		/// </summary>
		public static Vector3 Slerp(Vector3 _a, Vector3 _b, float _t)
		{
			_t = Mathf.Clamp01(_t);
			float lengthA = _a.magnitude;
			float lengthB = _b.magnitude;
			if (lengthA < 1e-5f || lengthB < 1e-5f)
			{
				return Lerp(_a, _b, _t);
			}
			Vector3 directionA = _a / lengthA;
			Vector3 directionB = _b / lengthB;
			float angle = (float)Math.Acos(Mathf.Clamp(Dot(directionA, directionB), -1f, 1f));
			Vector3 direction;
			if (angle < 1e-4f)
			{
				direction = Lerp(directionA, directionB, _t).normalized;
			}
			else
			{
				Vector3 axis = Cross(directionA, directionB);
				if (axis.magnitude < 1e-5f)
				{
					axis = Math.Abs(directionA.x) < 0.9f ? Cross(directionA, right) : Cross(directionA, up);
				}
				direction = Quaternion.AngleAxis(angle * _t * Mathf.Rad2Deg, axis) * directionA;
			}
			return direction * (lengthA + (lengthB - lengthA) * _t);
		}

		public override string ToString()
		{
			return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}
	}

	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float _x, float _y, float _z, float _w)
		{
			x = _x;
			y = _y;
			z = _z;
			w = _w;
		}

		public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

		public static Quaternion AngleAxis(float _angle, Vector3 _axis)
		{
			Vector3 axis = _axis.normalized;
			double half = _angle * Mathf.Deg2Rad * 0.5;
			float sine = (float)Math.Sin(half);
			return new Quaternion(axis.x * sine, axis.y * sine, axis.z * sine, (float)Math.Cos(half));
		}

		/// <summary>
		/// Unity's order: z degrees about z, then x about x, then y about y.
		/// </summary>
		public static Quaternion Euler(float _x, float _y, float _z)
		{
			return AngleAxis(_y, Vector3.up) * AngleAxis(_x, Vector3.right) * AngleAxis(_z, Vector3.forward);
		}

		public static Quaternion Euler(Vector3 _euler)
		{
			return Euler(_euler.x, _euler.y, _euler.z);
		}

		public static Quaternion Inverse(Quaternion _q)
		{
			float norm = _q.x * _q.x + _q.y * _q.y + _q.z * _q.z + _q.w * _q.w;
			return new Quaternion(-_q.x / norm, -_q.y / norm, -_q.z / norm, _q.w / norm);
		}

		/// <summary>
		/// A zero forward gives the non-unit quaternion (0, 0, 0.5, 0) in this stub, while Unity
		/// logs that the viewing vector is zero and returns the identity.
		/// </summary>
		public static Quaternion LookRotation(Vector3 _forward)
		{
			Vector3 forward = _forward.normalized;
			Vector3 right = Vector3.Cross(Vector3.up, forward);
			if (right.magnitude < 1e-5f)
			{
				right = Vector3.Cross(Vector3.forward * -Math.Sign(forward.y), forward);
			}
			right = right.normalized;
			Vector3 up = Vector3.Cross(forward, right);
			float trace = right.x + up.y + forward.z;
			if (trace > 0f)
			{
				float s = (float)Math.Sqrt(trace + 1f) * 2f;
				return new Quaternion((up.z - forward.y) / s, (forward.x - right.z) / s, (right.y - up.x) / s, 0.25f * s);
			}
			if (right.x > up.y && right.x > forward.z)
			{
				float s = (float)Math.Sqrt(1f + right.x - up.y - forward.z) * 2f;
				return new Quaternion(0.25f * s, (up.x + right.y) / s, (forward.x + right.z) / s, (up.z - forward.y) / s);
			}
			if (up.y > forward.z)
			{
				float s = (float)Math.Sqrt(1f + up.y - right.x - forward.z) * 2f;
				return new Quaternion((up.x + right.y) / s, 0.25f * s, (forward.y + up.z) / s, (forward.x - right.z) / s);
			}
			float t = (float)Math.Sqrt(1f + forward.z - right.x - up.y) * 2f;
			return new Quaternion((forward.x + right.z) / t, (forward.y + up.z) / t, 0.25f * t, (right.y - up.x) / t);
		}

		public static Quaternion Slerp(Quaternion _a, Quaternion _b, float _t)
		{
			_t = Mathf.Clamp01(_t);
			float cosine = _a.x * _b.x + _a.y * _b.y + _a.z * _b.z + _a.w * _b.w;
			if (cosine < 0f)
			{
				cosine = -cosine;
				_b = new Quaternion(-_b.x, -_b.y, -_b.z, -_b.w);
			}
			float weightA = 1f - _t;
			float weightB = _t;
			if (cosine < 0.9995f)
			{
				double angle = Math.Acos(cosine);
				double sine = Math.Sin(angle);
				weightA = (float)(Math.Sin((1 - _t) * angle) / sine);
				weightB = (float)(Math.Sin(_t * angle) / sine);
			}
			Quaternion q = new Quaternion(_a.x * weightA + _b.x * weightB, _a.y * weightA + _b.y * weightB, _a.z * weightA + _b.z * weightB, _a.w * weightA + _b.w * weightB);
			float length = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
		}

		public Vector3 eulerAngles
		{
			get
			{
				float m12 = 2f * (y * z - w * x);
				float m02 = 2f * (x * z + w * y);
				float m22 = 1f - 2f * (x * x + y * y);
				float m10 = 2f * (x * y + w * z);
				float m11 = 1f - 2f * (x * x + z * z);
				float angleX = (float)Math.Asin(Mathf.Clamp(-m12, -1f, 1f));
				float angleY = (float)Math.Atan2(m02, m22);
				float angleZ = (float)Math.Atan2(m10, m11);
				return new Vector3(Degrees(angleX), Degrees(angleY), Degrees(angleZ));
			}
		}

		static float Degrees(float _radians)
		{
			float degrees = _radians * Mathf.Rad2Deg;
			return degrees < 0f ? degrees + 360f : degrees;
		}

		public static Quaternion operator *(Quaternion _a, Quaternion _b)
		{
			return new Quaternion(
				_a.w * _b.x + _a.x * _b.w + _a.y * _b.z - _a.z * _b.y,
				_a.w * _b.y + _a.y * _b.w + _a.z * _b.x - _a.x * _b.z,
				_a.w * _b.z + _a.z * _b.w + _a.x * _b.y - _a.y * _b.x,
				_a.w * _b.w - _a.x * _b.x - _a.y * _b.y - _a.z * _b.z);
		}

		public static Vector3 operator *(Quaternion _q, Vector3 _v)
		{
			Vector3 u = new Vector3(_q.x, _q.y, _q.z);
			Vector3 t = 2f * Vector3.Cross(u, _v);
			return _v + _q.w * t + Vector3.Cross(u, t);
		}
	}

	public static class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static float Abs(float _f) { return Math.Abs(_f); }
		public static float Min(float _a, float _b) { return Math.Min(_a, _b); }
		public static float Clamp(float _value, float _min, float _max) { return _value < _min ? _min : _value > _max ? _max : _value; }
		public static float Clamp01(float _value) { return Clamp(_value, 0f, 1f); }
		public static float Lerp(float _a, float _b, float _t) { return _a + (_b - _a) * Clamp01(_t); }
		public static float Cos(float _f) { return (float)Math.Cos(_f); }
		public static float Sin(float _f) { return (float)Math.Sin(_f); }
		public static int RoundToInt(float _f) { return (int)Math.Round(_f); }

		public static float SmoothStep(float _from, float _to, float _t)
		{
			_t = Clamp01(_t);
			_t = -2f * _t * _t * _t + 3f * _t * _t;
			return _to * _t + _from * (1f - _t);
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float _r, float _g, float _b, float _a = 1f)
		{
			r = _r;
			g = _g;
			b = _b;
			a = _a;
		}

		public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }

		public static Color operator *(Color _c, float _f) { return new Color(_c.r * _f, _c.g * _f, _c.b * _f, _c.a * _f); }
		public static Color operator +(Color _a, Color _b) { return new Color(_a.r + _b.r, _a.g + _b.g, _a.b + _b.b, _a.a + _b.a); }
	}

	public static class Random
	{
		static System.Random random_ = new System.Random();

		/// <summary>
		/// The same seed yields System.Random's sequence here, not the numbers Unity's own
		/// generator gives for that seed.
		/// </summary>
		public static void InitState(int _seed)
		{
			random_ = new System.Random(_seed);
		}

		/// <summary>
		/// The upper bound is excluded.
		/// </summary>
		public static int Range(int _min, int _max)
		{
			return _max <= _min ? _min : random_.Next(_min, _max);
		}

		/// <summary>
		/// The maximum is never returned here, since NextDouble stays below 1; Unity's float Range
		/// includes the maximum.
		/// </summary>
		public static float Range(float _min, float _max)
		{
			return _min + (float)random_.NextDouble() * (_max - _min);
		}
	}
}
