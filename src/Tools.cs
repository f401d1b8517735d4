/*
 * Produces gradient noise in one, two and three dimensions from a seeded table of random bytes,
 * plus NoiseMulti overloads that sum samples at several scales. Each Noise call wraps the integer
 * cell to 0..255 and hashes its corners through the table. It then picks a gradient per corner
 * with Grad and blends the corners with Lerp weighted by Fade. NoiseMulti also widens the static
 * min and max to cover every result it returns, across all instances.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace hollow {

    /// <summary>
    /// Offers various helper functions
    /// </summary>
    public class Tools {

        /// <summary>
        /// Both start at 0, so min only records negative results and max only positive ones;
        /// nothing here resets them.
        /// </summary>
        public static float min;

        public static float max;

        /// <summary>
        /// Calculates a random value using Perlin noise
        /// </summary>
        public sealed class PerlinNoise
        {
            /// <summary>
            /// Holds 512 entries: the 256 bytes written twice, so lookups such as values[X + 1] or
            /// values[A + 1] stay in range without wrapping.
            /// </summary>
            private readonly int[] values;

            private int RANDOM_SIZE = 256;

            public PerlinNoise(int seed)
            {
                values = new int[RANDOM_SIZE * 2];
                var r = new System.Random(seed);

                var noise = new byte[RANDOM_SIZE];
                r.NextBytes(noise);
                // Writing each byte at i and i + 256 makes values[256] equal values[0], so cell
                // 255 reads its right neighbour as the first byte.
                for (var i = 0; i < RANDOM_SIZE; i++)
                    values[i + RANDOM_SIZE] = values[i] = noise[i];
            }

            /// <summary>
            /// Calculates the 1D noise value for the specified position
            /// </summary>
            public float Noise(float x)
            {
                // Floor then mask wraps negative input too; for example, x = -0.5 gives cell 255
                // and fraction 0.5.
                var X = (int) Math.Floor(x) & 0xFF;
                x -= (float) Math.Floor(x);

                var u = Fade(x);
                // At an integer x both fraction and fade are 0 and Grad returns 0, so the result
                // is 0 at every lattice point.
                return Lerp(u, Grad(values[X], x), Grad(values[X + 1], x - 1));
            }

            /// <summary>
            /// Calculates the 2D Perlin noise value for the specified position
            /// </summary>
            public float Noise(float x, float y)
            {
                var X = (int) Math.Floor(x) & 0xFF;
                var Y = (int) Math.Floor(y) & 0xFF;

                x -= (float) Math.Floor(x);
                y -= (float) Math.Floor(y);

                var u = Fade(x);
                var v = Fade(y);

                // A and B reach at most 255 + 255 = 510, so A + 1 and B + 1 still fit the table.
                var A = values[X] + Y;
                var B = values[X + 1] + Y;

                return Lerp(v, Lerp(u, Grad(values[A], x, y), Grad(values[B], x - 1, y)),
                        Lerp(u, Grad(values[A + 1], x, y - 1), Grad(values[B + 1], x - 1, y - 1)));
            }

            /// <summary>
            /// Calculates the 3D Perlin noise value for the specified position
            /// </summary>
            public float Noise(float x, float y, float z)
            {
                var X = (int) Math.Floor(x) & 0xFF;
                var Y = (int) Math.Floor(y) & 0xFF;
                var Z = (int) Math.Floor(z) & 0xFF;

                x -= (float) Math.Floor(x);
                y -= (float) Math.Floor(y);
                z -= (float) Math.Floor(z);

                var u = Fade(x);
                var v = Fade(y);
                var w = Fade(z);

                // The same double hashing adds Z, and AA + 1 reaches at most 511, the last index.
                var A = values[X] + Y;
                var AA = values[A] + Z;
                var AB = values[A + 1] + Z;
                var B = values[X + 1] + Y;
                var BA = values[B] + Z;
                var BB = values[B + 1] + Z;

                return Lerp(w, Lerp(v, Lerp(u, Grad(values[AA], x, y, z), Grad(values[BA], x - 1, y, z)),
                                        Lerp(u, Grad(values[AB], x, y - 1, z), Grad(values[BB], x - 1, y - 1, z))),
                               Lerp(v, Lerp(u, Grad(values[AA + 1], x, y, z - 1), Grad(values[BA + 1], x - 1, y, z - 1)),
                                        Lerp(u, Grad(values[AB + 1], x, y - 1, z - 1),
                                                Grad(values[BB + 1], x - 1, y - 1, z - 1))));
            }

            /// <summary>
            /// Calculates random noise based on multiple Perlin noises
            /// </summary>
            public float NoiseMulti(float x, float y, float multiplier, int itterations)
            {
                // Counts below two are raised to two, because the first two terms are always
                // summed.
                if (itterations < 2)
                    itterations = 2;

                // Start with two iterations
                var result = (Noise(x/ (multiplier/2), y/ (multiplier/2))) +
                             (Noise(x / multiplier, y / multiplier));

                // Increasingly add more iterations
                for (var i = 2; i < itterations; i++)
                {
                    // Later divisors are multiplier * 2i. For example, multiplier 10 with 4
                    // iterations samples at scales 5, 10, 40 and 60, each added unweighted.
                    result += Noise(x / (multiplier * (i * 2)), y / (multiplier * (i * 2)));
                }


                if (result < min)
                    min = result;

                if (result > max)
                    max = result;

                return result;
            }

            /// <summary>
            /// Calculates random noise based on multiple Perlin noises
            /// </summary>
            public float NoiseMulti(float x, float multiplier, int itterations)
            {
                if (itterations < 2)
                    itterations = 2;

                // Start with two iterations
                var result = (Noise(x / (multiplier / 2)))+
                             (Noise(x / multiplier)) / multiplier;

                // Increasingly add more iterations
                for (var i = 2; i < itterations; i++)
                {
                    result += Noise(x / (multiplier * (i * 2))) / (multiplier * (i * 2));
                }


                if (result < min)
                    min = result;

                if (result > max)
                    max = result;

                return result;
            }

            private static float Fade(float t)
            {
                // Computes 6t^5 - 15t^4 + 10t^3, which maps 0 to 0 and 1 to 1 with flat ends; for
                // example, Fade(0.5) = 0.5.
                return t * t * t * (t * (t * 6 - 15) + 10);
            }

            private static float Lerp(float t, float a, float b)
            {
                return a + t * (b - a);
            }

            private static float Grad(int hash, float x)
            {
                // The low bit picks slope +1 or -1 for the distance to the corner.
                return (hash & 1) == 0 ? x : -x;
            }

            private static float Grad(int hash, float x, float y)
            {
                // The two low bits pick the signs of x and y, giving one of four diagonal
                // gradients.
                var h = hash & 3;
                var u = (h & 2) == 0 ? x : -x;
                var v = (h & 1) == 0 ? y : -y;
                return u + v;
            }

            private static float Grad(int hash, float x, float y, float z)
            {
                // The low four bits pick two of x, y and z with signs; values 12 to 15 repeat
                // pairs already chosen below 12.
                var h = hash & 15;
                var u = h < 8 ? x : y;
                var v = h < 4 ? y : (h == 12 || h == 14) ? x : z;
                return ((h & 1) == 0 ? u : -u) + ((h & 2) == 0 ? v : -v);
            }
        }
    }
}
