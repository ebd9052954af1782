// Stand-in for the Unity engine: Random (plain value type / math).
using System;

namespace UnityEngine
{
    /// <summary>Global pseudo-random generator (xorshift128), seeded from the clock at start-up.</summary>
    public static class Random
    {
        static uint s0, s1, s2, s3;
        static readonly object s_Lock = new object();

        static Random()
        {
            InitState(unchecked((int)DateTime.Now.Ticks ^ Environment.TickCount));
        }

        /// <summary>Resets the generator so the same seed gives the same sequence.</summary>
        public static void InitState(int seed)
        {
            lock (s_Lock)
            {
                // Spread the seed over the four state words (linear congruential steps).
                uint x = unchecked((uint)seed);
                s0 = x;
                s1 = x = unchecked(1812433253u * (x ^ (x >> 30)) + 1u);
                s2 = x = unchecked(1812433253u * (x ^ (x >> 30)) + 2u);
                s3 = unchecked(1812433253u * (x ^ (x >> 30)) + 3u);
                if ((s0 | s1 | s2 | s3) == 0) s3 = 1;
            }
        }

        [Obsolete("Deprecated. Use InitState() function or Random.state property instead.")]
        public static int seed
        {
            get { lock (s_Lock) { return unchecked((int)s0); } }
            set { InitState(value); }
        }

        static uint NextUInt()
        {
            lock (s_Lock)
            {
                uint t = s0 ^ (s0 << 11);
                s0 = s1; s1 = s2; s2 = s3;
                s3 = s3 ^ (s3 >> 19) ^ t ^ (t >> 8);
                return s3;
            }
        }

        /// <summary>Random float in [0, 1], both ends inclusive.</summary>
        public static float value
        {
            get { return (NextUInt() & 0x7FFFFFu) / 8388607f; }
        }

        /// <summary>Random float in [min, max] (inclusive).</summary>
        public static float Range(float min, float max)
        {
            float t = value;
            return min + (max - min) * t;
        }

        /// <summary>Random int in [min, max) (max exclusive); returns min when min == max.
        /// If min &gt; max the result lies in (max, min].</summary>
        public static int Range(int min, int max)
        {
            if (min < max)
            {
                uint span = unchecked((uint)(max - min));
                return unchecked(min + (int)(NextUInt() % span));
            }
            if (min > max)
            {
                uint span = unchecked((uint)(min - max));
                return unchecked(min - (int)(NextUInt() % span));
            }
            return min;
        }

        /// <summary>Uniform random point inside (or on) the unit sphere.</summary>
        public static Vector3 insideUnitSphere
        {
            get
            {
                Vector3 dir = onUnitSphere;
                float r = (float)Math.Pow(value, 1.0 / 3.0);
                return dir * r;
            }
        }

        /// <summary>Uniform random point on the surface of the unit sphere.</summary>
        public static Vector3 onUnitSphere
        {
            get
            {
                float z = Range(-1f, 1f);
                float a = Range(0f, 2f * Mathf.PI);
                float r = (float)Math.Sqrt(Math.Max(0f, 1f - z * z));
                return new Vector3(r * (float)Math.Cos(a), r * (float)Math.Sin(a), z);
            }
        }

        /// <summary>Uniform random point inside (or on) the unit circle.</summary>
        public static Vector2 insideUnitCircle
        {
            get
            {
                float a = Range(0f, 2f * Mathf.PI);
                float r = (float)Math.Sqrt(value);
                return new Vector2(r * (float)Math.Cos(a), r * (float)Math.Sin(a));
            }
        }

        /// <summary>Uniformly distributed random rotation.</summary>
        public static Quaternion rotation
        {
            get
            {
                // Shoemake's method: uniform over SO(3).
                double u1 = value, u2 = value * 2.0 * Math.PI, u3 = value * 2.0 * Math.PI;
                double a = Math.Sqrt(1.0 - u1), b = Math.Sqrt(u1);
                return new Quaternion((float)(a * Math.Sin(u2)), (float)(a * Math.Cos(u2)),
                                      (float)(b * Math.Sin(u3)), (float)(b * Math.Cos(u3)));
            }
        }

        public static Color ColorHSV() { return ColorHSV(0f, 1f, 0f, 1f, 0f, 1f, 1f, 1f); }
        public static Color ColorHSV(float hueMin, float hueMax) { return ColorHSV(hueMin, hueMax, 0f, 1f, 0f, 1f, 1f, 1f); }
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax)
        {
            return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, 0f, 1f, 1f, 1f);
        }
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax)
        {
            return ColorHSV(hueMin, hueMax, saturationMin, saturationMax, valueMin, valueMax, 1f, 1f);
        }
        /// <summary>Random colour with hue, saturation, value and alpha each drawn from its range.</summary>
        public static Color ColorHSV(float hueMin, float hueMax, float saturationMin, float saturationMax, float valueMin, float valueMax, float alphaMin, float alphaMax)
        {
            float h = Mathf.Lerp(hueMin, hueMax, value);
            float s = Mathf.Lerp(saturationMin, saturationMax, value);
            float v = Mathf.Lerp(valueMin, valueMax, value);
            Color c = Color.HSVToRGB(h, s, v, true);
            c.a = Mathf.Lerp(alphaMin, alphaMax, value);
            return c;
        }
    }
}
