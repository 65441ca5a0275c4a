// Stand-in for the Unity engine: vectors, quaternions, colours and the maths helpers.
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero { get { return new Vector2(0f, 0f); } }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y);
        }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
        public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }
        public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }

        public float sqrMagnitude { get { return x * x + y * y + z * z; } }
        public float magnitude { get { return (float)Math.Sqrt(sqrMagnitude); } }

        public Vector3 normalized
        {
            get
            {
                float lLength = magnitude;
                return lLength > 1E-05f ? this / lLength : zero;
            }
        }

        public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
        public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
        public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
        public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }
        public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).sqrMagnitude < 9.99999944E-11f; }
        public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

        public override bool Equals(object other)
        {
            return other is Vector3 && x == ((Vector3)other).x && y == ((Vector3)other).y && z == ((Vector3)other).z;
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
        }
    }

    public struct Vector4
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Vector4(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static implicit operator Vector4(Vector3 v)
        {
            return new Vector4(v.x, v.y, v.z, 0f);
        }
    }

    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 lAxis = axis.normalized;
            double lHalf = angle * Mathf.Deg2Rad * 0.5;
            float lSin = (float)Math.Sin(lHalf);
            return new Quaternion(lAxis.x * lSin, lAxis.y * lSin, lAxis.z * lSin, (float)Math.Cos(lHalf));
        }

        // Unity's order: around z, then x, then y.
        public static Quaternion Euler(float x, float y, float z)
        {
            return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return Euler(euler.x, euler.y, euler.z);
        }

        public Vector3 eulerAngles
        {
            get
            {
                float lM12 = 2f * (y * z - w * x);
                float lM02 = 2f * (x * z + w * y);
                float lM22 = 1f - 2f * (x * x + y * y);
                float lM10 = 2f * (x * y + w * z);
                float lM11 = 1f - 2f * (x * x + z * z);
                float lPitch = (float)Math.Asin(Mathf.Clamp(-lM12, -1f, 1f));
                float lYaw;
                float lRoll = 0f;
                if (Math.Abs(lM12) < 0.9999f)
                {
                    lYaw = (float)Math.Atan2(lM02, lM22);
                    lRoll = (float)Math.Atan2(lM10, lM11);
                }
                else
                {
                    lYaw = (float)Math.Atan2(-2f * (x * z - w * y), 1f - 2f * (y * y + z * z));
                }
                return new Vector3(Degrees(lPitch), Degrees(lYaw), Degrees(lRoll));
            }
        }

        private static float Degrees(float lRadians)
        {
            float lDegrees = lRadians * Mathf.Rad2Deg % 360f;
            if (lDegrees < 0f)
            {
                lDegrees += 360f;
            }
            return lDegrees == 0f ? 0f : lDegrees;
        }

        public static Quaternion Inverse(Quaternion rotation)
        {
            float lNorm = rotation.x * rotation.x + rotation.y * rotation.y + rotation.z * rotation.z + rotation.w * rotation.w;
            if (lNorm == 0f)
            {
                return identity;
            }
            return new Quaternion(-rotation.x / lNorm, -rotation.y / lNorm, -rotation.z / lNorm, rotation.w / lNorm);
        }

        /// <summary>
        /// This stub offers only a forward overload with up fixed to Vector3.up, and it is
        /// internal, unlike Unity's public LookRotation. A zero forward gives identity silently
        /// here, while Unity also logs that the viewing vector is zero.
        /// </summary>
        internal static Quaternion LookRotation(Vector3 forward)
        {
            Vector3 lZ = forward.normalized;
            if (lZ == Vector3.zero)
            {
                return identity;
            }
            Vector3 lX = Vector3.Cross(Vector3.up, lZ).normalized;
            if (lX == Vector3.zero)
            {
                lX = Vector3.right;
            }
            Vector3 lY = Vector3.Cross(lZ, lX);
            float lTrace = lX.x + lY.y + lZ.z;
            if (lTrace > 0f)
            {
                float s = (float)Math.Sqrt(lTrace + 1f) * 2f;
                return new Quaternion((lY.z - lZ.y) / s, (lZ.x - lX.z) / s, (lX.y - lY.x) / s, 0.25f * s);
            }
            if (lX.x > lY.y && lX.x > lZ.z)
            {
                float s = (float)Math.Sqrt(1f + lX.x - lY.y - lZ.z) * 2f;
                return new Quaternion(0.25f * s, (lY.x + lX.y) / s, (lZ.x + lX.z) / s, (lY.z - lZ.y) / s);
            }
            if (lY.y > lZ.z)
            {
                float s = (float)Math.Sqrt(1f + lY.y - lX.x - lZ.z) * 2f;
                return new Quaternion((lY.x + lX.y) / s, 0.25f * s, (lZ.y + lY.z) / s, (lZ.x - lX.z) / s);
            }
            float s2 = (float)Math.Sqrt(1f + lZ.z - lX.x - lY.y) * 2f;
            return new Quaternion((lZ.x + lX.z) / s2, (lZ.y + lY.z) / s2, 0.25f * s2, (lX.y - lY.x) / s2);
        }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
                a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            Vector3 lAxis = new Vector3(rotation.x, rotation.y, rotation.z);
            Vector3 t = 2f * Vector3.Cross(lAxis, point);
            return point + rotation.w * t + Vector3.Cross(lAxis, t);
        }
    }

    public static class Mathf
    {
        public const float PI = 3.14159274f;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Abs(float f) { return Math.Abs(f); }
        public static float Min(float a, float b) { return a < b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }
        public static int Clamp(int value, int min, int max) { return value < min ? min : (value > max ? max : value); }
        public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }
        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }
        public static int RoundToInt(float f) { return (int)Math.Round(f); }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(float r, float g, float b) : this(r, g, b, 1f)
        {
        }

        public static Color black { get { return new Color(0f, 0f, 0f, 1f); } }
        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }

        /// <summary>
        /// Channels are compared exactly here, unlike Unity, which compares colours as Vector4
        /// within a small tolerance, so colours that differ only by rounding are unequal in this
        /// stub.
        /// </summary>
        public static bool operator ==(Color lhs, Color rhs) { return lhs.r == rhs.r && lhs.g == rhs.g && lhs.b == rhs.b && lhs.a == rhs.a; }
        public static bool operator !=(Color lhs, Color rhs) { return !(lhs == rhs); }

        public override bool Equals(object other)
        {
            return other is Color && this == (Color)other;
        }

        public override int GetHashCode()
        {
            return r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1);
        }

        public static implicit operator Color32(Color c)
        {
            return new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
        }

        public static implicit operator Color(Color32 c)
        {
            return new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
        }

        private static byte ToByte(float f)
        {
            return (byte)Math.Round(Mathf.Clamp01(f) * 255f);
        }

        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a);
        }
    }

    public struct Color32
    {
        public byte r;
        public byte g;
        public byte b;
        public byte a;

        public Color32(byte r, byte g, byte b, byte a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public override string ToString()
        {
            return string.Format("RGBA({0}, {1}, {2}, {3})", r, g, b, a);
        }
    }

    public struct Plane
    {
        private Vector3 m_Normal;
        private float m_Distance;

        public Plane(Vector3 inNormal, Vector3 inPoint)
        {
            m_Normal = inNormal.normalized;
            m_Distance = -Vector3.Dot(m_Normal, inPoint);
        }

        public bool GetSide(Vector3 point)
        {
            return Vector3.Dot(m_Normal, point) + m_Distance > 0f;
        }
    }

    /// <summary>
    /// The struct is empty here, unlike Unity's Rect, which holds a position and a size.
    /// </summary>
    public struct Rect
    {
    }

    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    // Evaluated linearly between its keys (no tangents).
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve() : this(new Keyframe[0])
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = (Keyframe[])keys.Clone();
            Array.Sort(this.keys, (k1, k2) => k1.time.CompareTo(k2.time));
        }

        public float Evaluate(float time)
        {
            if (keys.Length == 0)
            {
                return 0f;
            }
            if (time <= keys[0].time)
            {
                return keys[0].value;
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    Keyframe lFrom = keys[i - 1];
                    float lSpan = keys[i].time - lFrom.time;
                    return lSpan <= 0f ? keys[i].value : lFrom.value + (keys[i].value - lFrom.value) * (time - lFrom.time) / lSpan;
                }
            }
            return keys[keys.Length - 1].value;
        }
    }

    public static class Random
    {
        /// <summary>
        /// Numbers come from System.Random, so the same seed gives different sequences from Unity's
        /// own generator.
        /// </summary>
        private static int s_Seed = Environment.TickCount;
        private static System.Random s_Random = new System.Random(s_Seed);

        public static int seed
        {
            get { return s_Seed; }
            set
            {
                s_Seed = value;
                s_Random = new System.Random(value);
            }
        }

        public static float Range(float min, float max)
        {
            return min + s_Random.Next(0, int.MaxValue) / (float)(int.MaxValue - 1) * (max - min);
        }

        public static int Range(int min, int max)
        {
            return min < max ? s_Random.Next(min, max) : min;
        }
    }
}
