// Stand-in for the Unity engine: the value types and maths that the scripts call.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public override string ToString() { return string.Format("({0:0.00}, {1:0.00})", x, y); }
    }

    public struct Vector2Int
    {
        public int x;
        public int y;

        public Vector2Int(int x, int y) { this.x = x; this.y = y; }

        public override string ToString() { return string.Format("({0}, {1})", x, y); }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public Vector3(float x, float y) : this(x, y, 0f) { }

        public static Vector3 zero { get { return new Vector3(0f, 0f, 0f); } }
        public static Vector3 one { get { return new Vector3(1f, 1f, 1f); } }
        public static Vector3 up { get { return new Vector3(0f, 1f, 0f); } }
        public static Vector3 forward { get { return new Vector3(0f, 0f, 1f); } }
        public static Vector3 right { get { return new Vector3(1f, 0f, 0f); } }

        public float this[int Index]
        {
            get { return Index == 0 ? x : (Index == 1 ? y : z); }
            set { if (Index == 0) { x = value; } else if (Index == 1) { y = value; } else { z = value; } }
        }

        public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

        public Vector3 normalized
        {
            get
            {
                float Length = magnitude;
                return Length > 1e-5f ? this / Length : zero;
            }
        }

        public void Normalize() { this = normalized; }

        public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
        {
            t = Mathf.Clamp01(t);
            return a + (b - a) * t;
        }

        public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

        public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }

        public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
        public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
        public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
        public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
        public static Vector3 operator *(float d, Vector3 a) { return a * d; }
        public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

        public override string ToString() { return string.Format("({0:0.00}, {1:0.00}, {2:0.00})", x, y, z); }
    }

    /// <summary>
    /// Euler angles are in degrees and applied as in the engine: z, then x, then y.
    /// </summary>
    public struct Quaternion
    {
        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        public static Quaternion operator *(Quaternion a, Quaternion b)
        {
            return new Quaternion(
                a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
                a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
                a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
                a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
        }

        public static Vector3 operator *(Quaternion q, Vector3 v)
        {
            Vector3 Axis = new Vector3(q.x, q.y, q.z);
            Vector3 T = 2f * Vector3.Cross(Axis, v);
            return v + q.w * T + Vector3.Cross(Axis, T);
        }

        public static Quaternion Inverse(Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

        private static Quaternion AxisAngle(Vector3 Axis, float Degrees)
        {
            float Half = Degrees * Mathf.Deg2Rad * 0.5f;
            float Sin = (float)Math.Sin(Half);
            return new Quaternion(Axis.x * Sin, Axis.y * Sin, Axis.z * Sin, (float)Math.Cos(Half));
        }

        public static Quaternion Euler(float x, float y, float z)
        {
            return AxisAngle(Vector3.up, y) * AxisAngle(Vector3.right, x) * AxisAngle(Vector3.forward, z);
        }

        public static Quaternion Euler(Vector3 Angles) { return Euler(Angles.x, Angles.y, Angles.z); }

        public Vector3 eulerAngles
        {
            get
            {
                float M02 = 2f * (x * z + w * y);
                float M12 = 2f * (y * z - w * x);
                float M22 = 1f - 2f * (x * x + y * y);
                float M10 = 2f * (x * y + w * z);
                float M11 = 1f - 2f * (x * x + z * z);
                float AngleX = (float)Math.Asin(Mathf.Clamp(-M12, -1f, 1f));
                float AngleY = (float)Math.Atan2(M02, M22);
                float AngleZ = (float)Math.Atan2(M10, M11);
                return new Vector3(Mathf.Repeat(AngleX * Mathf.Rad2Deg, 360f), Mathf.Repeat(AngleY * Mathf.Rad2Deg, 360f), Mathf.Repeat(AngleZ * Mathf.Rad2Deg, 360f));
            }
        }

        /// <summary>
        /// The rotation whose forward (z) axis points along Forward, with Vector3.up as up.
        /// </summary>
        public static Quaternion LookRotation(Vector3 Forward)
        {
            Vector3 F = Forward.normalized;
            Vector3 R = Vector3.Cross(Vector3.up, F).normalized;
            if (F.magnitude == 0f || R.magnitude == 0f)
            {
                return identity;
            }
            Vector3 U = Vector3.Cross(F, R);

            float Trace = R.x + U.y + F.z;
            if (Trace > 0f)
            {
                float S = (float)Math.Sqrt(Trace + 1f) * 2f;
                return new Quaternion((U.z - F.y) / S, (F.x - R.z) / S, (R.y - U.x) / S, 0.25f * S);
            }
            if (R.x > U.y && R.x > F.z)
            {
                float S = (float)Math.Sqrt(1f + R.x - U.y - F.z) * 2f;
                return new Quaternion(0.25f * S, (U.x + R.y) / S, (F.x + R.z) / S, (U.z - F.y) / S);
            }
            if (U.y > F.z)
            {
                float S = (float)Math.Sqrt(1f + U.y - R.x - F.z) * 2f;
                return new Quaternion((U.x + R.y) / S, 0.25f * S, (F.y + U.z) / S, (F.x - R.z) / S);
            }
            float S2 = (float)Math.Sqrt(1f + F.z - R.x - U.y) * 2f;
            return new Quaternion((F.x + R.z) / S2, (F.y + U.z) / S2, 0.25f * S2, (R.y - U.x) / S2);
        }

        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float Dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
            if (Dot < 0f)
            {
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
                Dot = -Dot;
            }

            float Wa = 1f - t;
            float Wb = t;
            if (Dot < 0.9995f)
            {
                double Theta = Math.Acos(Dot);
                double Sin = Math.Sin(Theta);
                Wa = (float)(Math.Sin((1f - t) * Theta) / Sin);
                Wb = (float)(Math.Sin(t * Theta) / Sin);
            }

            Quaternion Q = new Quaternion(Wa * a.x + Wb * b.x, Wa * a.y + Wb * b.y, Wa * a.z + Wb * b.z, Wa * a.w + Wb * b.w);
            float Length = (float)Math.Sqrt(Q.x * Q.x + Q.y * Q.y + Q.z * Q.z + Q.w * Q.w);
            return new Quaternion(Q.x / Length, Q.y / Length, Q.z / Length, Q.w / Length);
        }
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }

        public static Color white { get { return new Color(1f, 1f, 1f, 1f); } }
        public static Color red { get { return new Color(1f, 0f, 0f, 1f); } }
        public static Color green { get { return new Color(0f, 1f, 0f, 1f); } }
        public static Color yellow { get { return new Color(1f, 0.92f, 0.016f, 1f); } }

        public static Color Lerp(Color a, Color b, float t)
        {
            t = Mathf.Clamp01(t);
            return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
        }

        public override string ToString() { return string.Format("RGBA({0:0.000}, {1:0.000}, {2:0.000}, {3:0.000})", r, g, b, a); }
    }

    public struct Rect
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

        public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) { return new Rect(xmin, ymin, xmax - xmin, ymax - ymin); }

        public Vector2 min { get { return new Vector2(x, y); } }
        public Vector2 max { get { return new Vector2(x + width, y + height); } }
    }

    public static class Mathf
    {
        public const float PI = (float)Math.PI;
        public const float Deg2Rad = PI / 180f;
        public const float Rad2Deg = 180f / PI;

        public static float Min(float a, float b) { return a < b ? a : b; }
        public static int Min(int a, int b) { return a < b ? a : b; }
        public static float Max(float a, float b) { return a > b ? a : b; }
        public static int Max(int a, int b) { return a > b ? a : b; }
        public static float Abs(float f) { return Math.Abs(f); }
        public static float Sin(float f) { return (float)Math.Sin(f); }
        public static float Cos(float f) { return (float)Math.Cos(f); }
        public static float Floor(float f) { return (float)Math.Floor(f); }
        public static int FloorToInt(float f) { return (int)Math.Floor(f); }

        public static float Clamp(float Value, float Min, float Max) { return Value < Min ? Min : (Value > Max ? Max : Value); }
        public static int Clamp(int Value, int Min, int Max) { return Value < Min ? Min : (Value > Max ? Max : Value); }
        public static float Clamp01(float Value) { return Clamp(Value, 0f, 1f); }

        public static float Lerp(float a, float b, float t) { return a + (b - a) * Clamp01(t); }

        public static float InverseLerp(float a, float b, float Value) { return a != b ? Clamp01((Value - a) / (b - a)) : 0f; }

        public static float Repeat(float t, float Length) { return Clamp(t - Floor(t / Length) * Length, 0f, Length); }

        public static float DeltaAngle(float Current, float Target)
        {
            float Delta = Repeat(Target - Current, 360f);
            return Delta > 180f ? Delta - 360f : Delta;
        }

        public static float MoveTowardsAngle(float Current, float Target, float MaxDelta)
        {
            float Delta = DeltaAngle(Current, Target);
            if (Abs(Delta) <= MaxDelta)
            {
                return Current + Delta;
            }
            return Current + Math.Sign(Delta) * MaxDelta;
        }
    }

    /// <summary>
    /// One seeded generator for the whole run, so a run repeats after InitState.
    /// </summary>
    public static class Random
    {
        private static System.Random s_Generator = new System.Random();

        public static void InitState(int Seed) { s_Generator = new System.Random(Seed); }

        /// <summary>
        /// A value in [0, 1], both ends included.
        /// </summary>
        public static float value { get { return s_Generator.Next(0, (1 << 24) + 1) / (float)(1 << 24); } }

        /// <summary>
        /// Both ends included.
        /// </summary>
        public static float Range(float Minimum, float Maximum) { return Minimum + (Maximum - Minimum) * value; }

        /// <summary>
        /// The maximum is excluded; an empty range returns the minimum.
        /// </summary>
        public static int Range(int Minimum, int Maximum) { return Maximum <= Minimum ? Minimum : s_Generator.Next(Minimum, Maximum); }
    }
}
