// Plain stand-in of the UnityEngine pieces, the Il2Cpp collections and the interop base type that
// the game's assemblies expose to the plug-in. Not the engine: just enough to run its code.
using System;
using System.Threading;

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
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public static Vector3 zero => default;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public enum ForceMode { Force, Impulse, VelocityChange, Acceleration }

    public class Transform
    {
        public Vector3 position;
    }

    public static class Mathf
    {
        /// <summary>Rounds half to even, as the engine does.</summary>
        public static int RoundToInt(float f) => (int)Math.Round(f, MidpointRounding.ToEven);
    }

    public static class Random
    {
        private static System.Random generator = new System.Random();

        public static void InitState(int seed) => generator = new System.Random(seed);

        /// <summary>A whole number from min up to, not including, max.</summary>
        public static int Range(int min, int max) => max <= min ? min : generator.Next(min, max);

        /// <summary>From 0 to 1.</summary>
        public static float value => (float)generator.NextDouble();
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T>
    {
        public List() { }
        public List(System.Collections.Generic.IEnumerable<T> items) : base(items) { }
    }

    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue> { }
}

namespace Il2CppInterop.Runtime.InteropTypes
{
    /// <summary>Base of the interop wrappers; each object has a native pointer of its own.</summary>
    public class Il2CppObjectBase
    {
        private static long next;

        public IntPtr Pointer { get; } = new IntPtr(Interlocked.Increment(ref next));
    }
}
