// Stand-in for the Unity engine's maths types (no engine on this machine): only what the game and
// the player call.
using System;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
        public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);

        // Approximate, as in Unity.
        public static bool operator ==(Vector3 a, Vector3 b) => Dot(a - b, a - b) < 1e-10f;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        internal static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static float Distance(Vector3 a, Vector3 b) => MathF.Sqrt(Dot(a - b, a - b));

        public static Vector3 MoveTowards(Vector3 from, Vector3 to, float maxDistance)
        {
            float distance = Distance(from, to);
            return distance <= maxDistance || distance == 0 ? to : from + (to - from) * (maxDistance / distance);
        }
    }

    public struct Quaternion
    {
        /// <summary>
        /// This struct has no fields, so it holds no rotation at all, whereas Unity's identity is
        /// the quaternion (0, 0, 0, 1).
        /// </summary>
        public static Quaternion identity => new Quaternion();
    }

    // Holds a scale and a move only: the GUI's matrix is all that uses it.
    public struct Matrix4x4
    {
        Vector3 scale, move;

        public static Matrix4x4 identity => new Matrix4x4 { scale = Vector3.one };

        /// <summary>
        /// The rotation argument is ignored here, whereas Unity's SetTRS also builds the rotation
        /// into the matrix.
        /// </summary>
        public void SetTRS(Vector3 position, Quaternion rotation, Vector3 scaling)
        {
            scale = scaling;
            move = position;
        }

        public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b) => new Matrix4x4 { scale = a.Scaled(b.scale), move = a.MultiplyPoint(b.move) };

        Vector3 Scaled(Vector3 p) => new Vector3(scale.x * p.x, scale.y * p.y, scale.z * p.z);
        internal Vector3 MultiplyPoint(Vector3 p) => Scaled(p) + move;
        internal Vector3 InversePoint(Vector3 p) => new Vector3((p.x - move.x) / scale.x, (p.y - move.y) / scale.y, p.z);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color yellow => new Color(1, 0.92f, 0.016f, 1);
        public static Color red => new Color(1, 0, 0, 1);
        public static Color green => new Color(0, 1, 0, 1);
        public static Color blue => new Color(0, 0, 1, 1);
        public static Color white => new Color(1, 1, 1, 1);

        public static Color operator /(Color c, float d) => new Color(c.r / d, c.g / d, c.b / d, c.a / d);

        // The player prints a named colour by its name.
        public override string ToString()
        {
            foreach ((string name, Color c) in new[] { ("yellow", yellow), ("red", red), ("green", green), ("blue", blue), ("white", white) })
            {
                if (c.r == r && c.g == g && c.b == b && c.a == a)
                {
                    return name;
                }
            }
            // Unity formats every colour, named or not, as RGBA with three fixed decimals, so
            // (0.5, 0, 0, 1) gives Unity's RGBA(0.500, 0.000, 0.000, 1.000) but RGBA(0.5, 0, 0, 1)
            // here.
            return FormattableString.Invariant($"RGBA({r:0.###}, {g:0.###}, {b:0.###}, {a:0.###})");
        }
    }

    public static class Mathf
    {
        public const float PI = MathF.PI;
        public static float Sin(float f) => MathF.Sin(f);
        public static float Cos(float f) => MathF.Cos(f);
        public static float Abs(float f) => MathF.Abs(f);
        public static float Max(float a, float b) => MathF.Max(a, b);
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        /// <summary>
        /// NextDouble stays below 1, so max itself is never returned, unlike Unity, whose float
        /// Range can return max.
        /// </summary>
        public static float Range(float min, float max) => min + (max - min) * (float)random.NextDouble();
        public static int Range(int min, int max) => random.Next(min, max);
    }
}
