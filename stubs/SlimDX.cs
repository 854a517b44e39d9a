// Stand-in for the SlimDX math types the game uses (Vector2, Color4): a small working
// replacement with real math, written from the game's calls. SlimDX itself is not served here.
using System;

namespace SlimDX
{
    /// <summary>
    /// Only a few of SlimDX's Vector2 members are here; the library's struct also has others, such
    /// as Dot, Lerp and Distance, that this stub lacks.
    /// </summary>
    public struct Vector2 : IEquatable<Vector2>
    {
        public float X;
        public float Y;

        public Vector2(float value) { X = value; Y = value; }
        public Vector2(float x, float y) { X = x; Y = y; }

        public static Vector2 Zero { get { return new Vector2(0, 0); } }
        public static Vector2 UnitX { get { return new Vector2(1, 0); } }
        public static Vector2 UnitY { get { return new Vector2(0, 1); } }

        public float Length() { return (float)Math.Sqrt(X * X + Y * Y); }

        /// <summary>
        /// A zero vector stays zero, since it has no direction to keep.
        /// </summary>
        public static Vector2 Normalize(Vector2 vector)
        {
            float length = vector.Length();
            return length == 0 ? vector : vector / length;
        }

        public static Vector2 Clamp(Vector2 value, Vector2 min, Vector2 max)
        {
            return new Vector2(Math.Max(min.X, Math.Min(max.X, value.X)), Math.Max(min.Y, Math.Min(max.Y, value.Y)));
        }

        /// <summary>
        /// Multiplies the two vectors component by component.
        /// </summary>
        public static Vector2 Modulate(Vector2 left, Vector2 right) { return new Vector2(left.X * right.X, left.Y * right.Y); }

        public static Vector2 Minimize(Vector2 left, Vector2 right) { return new Vector2(Math.Min(left.X, right.X), Math.Min(left.Y, right.Y)); }

        public static Vector2 operator +(Vector2 left, Vector2 right) { return new Vector2(left.X + right.X, left.Y + right.Y); }
        public static Vector2 operator -(Vector2 left, Vector2 right) { return new Vector2(left.X - right.X, left.Y - right.Y); }
        public static Vector2 operator -(Vector2 value) { return new Vector2(-value.X, -value.Y); }
        public static Vector2 operator *(Vector2 value, float scale) { return new Vector2(value.X * scale, value.Y * scale); }
        public static Vector2 operator /(Vector2 value, float scale) { return new Vector2(value.X / scale, value.Y / scale); }
        public static bool operator ==(Vector2 left, Vector2 right) { return left.Equals(right); }
        public static bool operator !=(Vector2 left, Vector2 right) { return !left.Equals(right); }

        public bool Equals(Vector2 other) { return X == other.X && Y == other.Y; }
        public override bool Equals(object obj) { return obj is Vector2 && Equals((Vector2)obj); }
        // Adding 0 turns -0 into 0, so the two equal zeros hash alike.
        public override int GetHashCode() { return (X + 0f).GetHashCode() * 397 ^ (Y + 0f).GetHashCode(); }
    }

    public struct Color4
    {
        public float Red;
        public float Green;
        public float Blue;
        public float Alpha;

        public Color4(float red, float green, float blue)
        {
            Red = red; Green = green; Blue = blue; Alpha = 1;
        }

        public static Color4 operator *(Color4 color, float scale)
        {
            return new Color4(color.Red * scale, color.Green * scale, color.Blue * scale) { Alpha = color.Alpha * scale };
        }

        public static Color4 Lerp(Color4 start, Color4 end, float amount)
        {
            return new Color4(
                start.Red + (end.Red - start.Red) * amount,
                start.Green + (end.Green - start.Green) * amount,
                start.Blue + (end.Blue - start.Blue) * amount) { Alpha = start.Alpha + (end.Alpha - start.Alpha) * amount };
        }
    }
}
