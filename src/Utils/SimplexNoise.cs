using System;

namespace Minecolony.Utils
{
    /// <summary>
    /// Seeded 1D and 2D simplex noise (after Stefan Gustavson's reference implementation).
    /// The same Seed always gives the same values. Safe to read from several threads; setting
    /// Seed swaps in a whole new permutation table at once.
    /// </summary>
    public static class SimplexNoise
    {
        // Skew and unskew factors for 2D: F2 = (sqrt(3) - 1) / 2, G2 = (3 - sqrt(3)) / 6.
        private const float F2 = 0.366025403784f;
        private const float G2 = 0.211324865405f;

        // The largest raw sums the kernels can reach (1D: 2.53125 at x = 0.5; 2D: about 0.01008
        // with the unit gradients below), so these factors keep the results inside [-1, 1].
        private const float Scale1D = 0.395f;
        private const float Scale2D = 99.2f;

        // Eight unit gradients, 45 degrees apart.
        private const float Diagonal = 0.707106781f;
        private static readonly float[] GradX = { 1f, Diagonal, 0f, -Diagonal, -1f, -Diagonal, 0f, Diagonal };
        private static readonly float[] GradY = { 0f, Diagonal, 1f, Diagonal, 0f, -Diagonal, -1f, -Diagonal };

        private static readonly object seedLock = new object();
        private static int seed;

        // 512 entries: a shuffle of 0..255 repeated twice, so perm[i + perm[j]] needs no wrap.
        private static volatile byte[] perm = BuildPermutation(0);

        /// <summary>
        /// Setting it rebuilds the permutation table from the seed; 0 is the default.
        /// </summary>
        public static int Seed
        {
            get
            {
                return seed;
            }
            set
            {
                lock (seedLock)
                {
                    if (value == seed)
                    {
                        return;
                    }

                    perm = BuildPermutation(value);
                    seed = value;
                }
            }
        }

        /// <summary>
        /// Noise values for x = 0..width-1 sampled at x * scale, each in 0..255.
        /// </summary>
        public static float[] Calc1D(int width, float scale)
        {
            var values = new float[width];
            for (int i = 0; i < width; i++)
            {
                values[i] = Generate(i * scale) * 127.5f + 127.5f;
            }

            return values;
        }

        /// <summary>
        /// Noise values indexed [x, y] for a width by height grid sampled at (x * scale, y * scale),
        /// each in 0..255.
        /// </summary>
        public static float[,] Calc2D(int width, int height, float scale)
        {
            var values = new float[width, height];
            for (int i = 0; i < width; i++)
            {
                for (int j = 0; j < height; j++)
                {
                    values[i, j] = Generate(i * scale, j * scale) * 127.5f + 127.5f;
                }
            }

            return values;
        }

        /// <summary>
        /// 1D simplex noise in [-1, 1]; 0 at whole numbers.
        /// </summary>
        public static float Generate(float x)
        {
            var p = perm;

            int i0 = FastFloor(x);
            int i1 = i0 + 1;
            float x0 = x - i0;
            float x1 = x0 - 1.0f;

            float t0 = 1.0f - x0 * x0;
            t0 *= t0;
            float n0 = t0 * t0 * Grad(p[i0 & 0xff], x0);

            float t1 = 1.0f - x1 * x1;
            t1 *= t1;
            float n1 = t1 * t1 * Grad(p[i1 & 0xff], x1);

            return Clamp(Scale1D * (n0 + n1));
        }

        /// <summary>
        /// 2D simplex noise in [-1, 1].
        /// </summary>
        public static float Generate(float x, float y)
        {
            var p = perm;

            // Skew the input space to find which simplex cell the point is in.
            float s = (x + y) * F2;
            int i = FastFloor(x + s);
            int j = FastFloor(y + s);

            // Unskew the cell origin back to (x, y) space and take the distances from it.
            float t = (i + j) * G2;
            float x0 = x - (i - t);
            float y0 = y - (j - t);

            // The lower triangle is (0,0), (1,0), (1,1); the upper one is (0,0), (0,1), (1,1).
            int i1;
            int j1;
            if (x0 > y0)
            {
                i1 = 1;
                j1 = 0;
            }
            else
            {
                i1 = 0;
                j1 = 1;
            }

            float x1 = x0 - i1 + G2;
            float y1 = y0 - j1 + G2;
            float x2 = x0 - 1.0f + 2.0f * G2;
            float y2 = y0 - 1.0f + 2.0f * G2;

            int ii = i & 0xff;
            int jj = j & 0xff;

            float n0 = Corner(p[ii + p[jj]], x0, y0);
            float n1 = Corner(p[ii + i1 + p[jj + j1]], x1, y1);
            float n2 = Corner(p[ii + 1 + p[jj + 1]], x2, y2);

            return Clamp(Scale2D * (n0 + n1 + n2));
        }

        private static float Corner(int hash, float x, float y)
        {
            float t = 0.5f - x * x - y * y;
            if (t < 0.0f)
            {
                return 0.0f;
            }

            t *= t;
            int h = hash & 7;
            return t * t * (GradX[h] * x + GradY[h] * y);
        }

        private static float Grad(int hash, float x)
        {
            // Gradients -8..-1 and 1..8.
            int h = hash & 15;
            float grad = 1.0f + (h & 7);
            if ((h & 8) != 0)
            {
                grad = -grad;
            }

            return grad * x;
        }

        private static int FastFloor(float x)
        {
            int xi = (int)x;
            return x < xi ? xi - 1 : xi;
        }

        private static float Clamp(float value)
        {
            if (value > 1.0f)
            {
                return 1.0f;
            }

            if (value < -1.0f)
            {
                return -1.0f;
            }

            return value;
        }

        /// <summary>
        /// Shuffles 0..255 with a small generator of its own (SplitMix64), so a seed gives the
        /// same table on every runtime.
        /// </summary>
        private static byte[] BuildPermutation(int seedValue)
        {
            var source = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                source[i] = (byte)i;
            }

            ulong state = (ulong)(uint)seedValue;
            for (int i = 255; i > 0; i--)
            {
                state += 0x9E3779B97F4A7C15UL;
                ulong z = state;
                z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
                z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
                z ^= z >> 31;

                int k = (int)(z % (ulong)(i + 1));
                byte tmp = source[i];
                source[i] = source[k];
                source[k] = tmp;
            }

            var table = new byte[512];
            for (int i = 0; i < 512; i++)
            {
                table[i] = source[i & 0xff];
            }

            return table;
        }
    }
}
