// Stand-in for the Unity engine, which cannot be had here: real vector maths, and a physics scene
// made of ground planes that the host sets. Only the members that the plug-in, the example and the
// tests use.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x;
        public float y;

        public Vector2(float x, float y) { this.x = x; this.y = y; }

        public float magnitude => (float)Math.Sqrt(x * x + y * y);

        /// <summary>Makes the vector unit length, or zero when it is near zero, as Unity does.</summary>
        public void Normalize()
        {
            float m = magnitude;
            this = m > 1E-05f ? new Vector2(x / m, y / m) : new Vector2(0, 0);
        }

        public static Vector2 operator *(Vector2 a, float d) => new Vector2(a.x * d, a.y * d);

        public override string ToString() => $"({x:F3}, {y:F3})";
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

        public static Vector3 up => new Vector3(0, 1, 0);
        public static Vector3 down => new Vector3(0, -1, 0);

        public float magnitude => (float)Math.Sqrt(x * x + y * y + z * z);

        /// <summary>The unit vector, or zero when the vector is near zero, as Unity gives it.</summary>
        public Vector3 normalized
        {
            get
            {
                float m = magnitude;
                return m > 1E-05f ? this / m : new Vector3(0, 0, 0);
            }
        }

        public float this[int index]
        {
            get => index switch { 0 => x, 1 => y, 2 => z, _ => throw new IndexOutOfRangeException() };
            set
            {
                switch (index)
                {
                    case 0: x = value; break;
                    case 1: y = value; break;
                    case 2: z = value; break;
                    default: throw new IndexOutOfRangeException();
                }
            }
        }

        public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
        public static Vector3 operator /(Vector3 a, float d) => new Vector3(a.x / d, a.y / d, a.z / d);
    }

    public static class Mathf
    {
        public const float Rad2Deg = 57.29578f;

        public static float Clamp(float value, float min, float max)
        {
            if (value < min)
                value = min;
            else if (value > max)
                value = max;
            return value;
        }

        public static float Acos(float f) => (float)Math.Acos(f);
    }

    public class Transform
    {
        public Vector3 position;
        public Vector3 forward = new Vector3(0, 0, 1);
        public Vector3 right = new Vector3(1, 0, 0);
    }

    public class Component
    {
        public Transform transform { get; } = new Transform();
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
    }

    public static class Physics
    {
        /// <summary>The ground: each plane is a point on it and its normal, set by the host.</summary>
        public static List<(Vector3 point, Vector3 normal)> Planes { get; } = new();

        /// <summary>Hits the nearest plane within maxDistance along the ray; the layer mask is not used.</summary>
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            float best = float.MaxValue;
            Vector3 dir = direction.normalized;
            foreach (var (point, normal) in Planes)
            {
                float facing = Vector3.Dot(normal, dir);
                if (Math.Abs(facing) < 1E-06f)
                    continue;
                float distance = Vector3.Dot(point - origin, normal) / facing;
                if (distance >= 0 && distance <= maxDistance && distance < best)
                {
                    best = distance;
                    hitInfo.point = origin + dir * distance;
                    hitInfo.normal = normal.normalized;
                }
            }
            return best != float.MaxValue;
        }
    }
}
