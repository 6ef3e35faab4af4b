/*
 * Computes deterministic simplex noise in two, three and four dimensions. Each noise call skews
 * its input onto a lattice of simplices, finds the cell and the simplex inside it, and takes the
 * point's offsets from that simplex's corners. Each corner's wrapped lattice coordinates are
 * hashed through perm (and through permMod12 in 2D and 3D) to pick a gradient from grad3 or grad4.
 * A corner adds its gradient's dot product with the offset, weighted by a fall-off that reaches
 * zero at a fixed radius, and the sum is scaled and shifted. The static constructor fills the
 * doubled tables, and nothing is written after that, so calls share only read-only state.
 */
using System;

namespace Prilerel.World
{
    /// <summary>
    /// Simplex noise (Perlin's improved gradient noise on a simplex grid) in 2, 3 and 4
    /// dimensions. The permutation table is fixed, so the same coordinates always give the same
    /// value; the terrain offsets its coordinates by the world seed. Results lie in 0 to 1 (the
    /// terrain blends and eases them as weights and scales heights by them).
    /// </summary>
    public static class PerlinSimplexNoise
    {
        /// <summary>
        /// Twelve gradients, one toward the midpoint of each edge of a cube, indexed 0..11 through
        /// permMod12; the 2D noise reads only the first two components, so (1, 0, 1) acts as (1, 0)
        /// and (0, 1, 1) as (0, 1).
        /// </summary>
        static readonly int[][] grad3 =
        {
            new[] { 1, 1, 0 }, new[] { -1, 1, 0 }, new[] { 1, -1, 0 }, new[] { -1, -1, 0 },
            new[] { 1, 0, 1 }, new[] { -1, 0, 1 }, new[] { 1, 0, -1 }, new[] { -1, 0, -1 },
            new[] { 0, 1, 1 }, new[] { 0, -1, 1 }, new[] { 0, 1, -1 }, new[] { 0, -1, -1 }
        };

        /// <summary>
        /// Thirty-two 4D gradients, each with one zero and three entries of plus or minus one,
        /// picked by a perm value taken modulo 32.
        /// </summary>
        static readonly int[][] grad4 =
        {
            new[] { 0, 1, 1, 1 }, new[] { 0, 1, 1, -1 }, new[] { 0, 1, -1, 1 }, new[] { 0, 1, -1, -1 },
            new[] { 0, -1, 1, 1 }, new[] { 0, -1, 1, -1 }, new[] { 0, -1, -1, 1 }, new[] { 0, -1, -1, -1 },
            new[] { 1, 0, 1, 1 }, new[] { 1, 0, 1, -1 }, new[] { 1, 0, -1, 1 }, new[] { 1, 0, -1, -1 },
            new[] { -1, 0, 1, 1 }, new[] { -1, 0, 1, -1 }, new[] { -1, 0, -1, 1 }, new[] { -1, 0, -1, -1 },
            new[] { 1, 1, 0, 1 }, new[] { 1, 1, 0, -1 }, new[] { 1, -1, 0, 1 }, new[] { 1, -1, 0, -1 },
            new[] { -1, 1, 0, 1 }, new[] { -1, 1, 0, -1 }, new[] { -1, -1, 0, 1 }, new[] { -1, -1, 0, -1 },
            new[] { 1, 1, 1, 0 }, new[] { 1, 1, -1, 0 }, new[] { 1, -1, 1, 0 }, new[] { 1, -1, -1, 0 },
            new[] { -1, 1, 1, 0 }, new[] { -1, 1, -1, 0 }, new[] { -1, -1, 1, 0 }, new[] { -1, -1, -1, 0 }
        };

        // Ken Perlin's reference permutation of 0..255.
        static readonly int[] p =
        {
            151, 160, 137, 91, 90, 15, 131, 13, 201, 95, 96, 53, 194, 233, 7, 225, 140, 36, 103, 30, 69, 142,
            8, 99, 37, 240, 21, 10, 23, 190, 6, 148, 247, 120, 234, 75, 0, 26, 197, 62, 94, 252, 219, 203, 117,
            35, 11, 32, 57, 177, 33, 88, 237, 149, 56, 87, 174, 20, 125, 136, 171, 168, 68, 175, 74, 165, 71,
            134, 139, 48, 27, 166, 77, 146, 158, 231, 83, 111, 229, 122, 60, 211, 133, 230, 220, 105, 92, 41,
            55, 46, 245, 40, 244, 102, 143, 54, 65, 25, 63, 161, 1, 216, 80, 73, 209, 76, 132, 187, 208, 89,
            18, 169, 200, 196, 135, 130, 116, 188, 159, 86, 164, 100, 109, 198, 173, 186, 3, 64, 52, 217, 226,
            250, 124, 123, 5, 202, 38, 147, 118, 126, 255, 82, 85, 212, 207, 206, 59, 227, 47, 16, 58, 17, 182,
            189, 28, 42, 223, 183, 170, 213, 119, 248, 152, 2, 44, 154, 163, 70, 221, 153, 101, 155, 167, 43,
            172, 9, 129, 22, 39, 253, 19, 98, 108, 110, 79, 113, 224, 232, 178, 185, 112, 104, 218, 246, 97,
            228, 251, 34, 242, 193, 238, 210, 144, 12, 191, 179, 162, 241, 81, 51, 145, 235, 249, 14, 239,
            107, 49, 192, 214, 31, 181, 199, 106, 157, 184, 84, 204, 176, 115, 121, 50, 45, 127, 4, 150, 254,
            138, 236, 205, 93, 222, 114, 67, 29, 24, 72, 243, 141, 128, 195, 78, 66, 215, 61, 156, 180
        };

        // The permutation doubled, so indices summed from two lookups need no wrapping.
        static readonly int[] perm = new int[512];
        /// <summary>
        /// Caches perm[i] % 12 per entry, so the 2D and 3D paths pick a grad3 row without a modulo
        /// at each corner.
        /// </summary>
        static readonly int[] permMod12 = new int[512];

        /// <summary>
        /// As a static constructor it runs before the first noise call, so the lookups always see
        /// filled tables.
        /// </summary>
        static PerlinSimplexNoise()
        {
            // 512 entries cover every index the lookups form: in 3D, ii + i1 + perm[...] is at
            // most 255 + 1 + 255 = 511, and the innermost perm[kk + 1] is at most 256.
            for (int i = 0; i < 512; i++)
            {
                // i & 255 repeats the 256-entry permutation twice, so entry 300 takes p[44].
                perm[i] = p[i & 255];
                permMod12[i] = perm[i] % 12;
            }
        }

        const float F2 = 0.36602540378f; // (sqrt(3) - 1) / 2
        const float G2 = 0.21132486540f; // (3 - sqrt(3)) / 6
        /// <summary>
        /// The general skew factors (sqrt(n + 1) - 1) / n and (1 - 1 / sqrt(n + 1)) / n come out
        /// exactly as 1/3 and 1/6 at n = 3.
        /// </summary>
        const float F3 = 1f / 3f;
        const float G3 = 1f / 6f;
        const float F4 = 0.30901699437f; // (sqrt(5) - 1) / 4
        const float G4 = 0.13819660112f; // (5 - sqrt(5)) / 20

        /// <summary>
        /// Floors by truncation: the cast rounds toward zero, so a negative non-integer comes out
        /// one too high and is corrected. -1.5 casts to -1, which is above -1.5, so -2 is returned;
        /// -2.0 stays -2 and 1.7 gives 1.
        /// </summary>
        static int FastFloor(float x)
        {
            int xi = (int)x;
            return x < xi ? xi - 1 : xi;
        }

        /// <summary>
        /// Each overload reads only as many gradient components as the noise has dimensions.
        /// </summary>
        static float Dot(int[] g, float x, float y) { return g[0] * x + g[1] * y; }
        static float Dot(int[] g, float x, float y, float z) { return g[0] * x + g[1] * y + g[2] * z; }
        static float Dot(int[] g, float x, float y, float z, float w) { return g[0] * x + g[1] * y + g[2] * z + g[3] * w; }

        /// <summary>
        /// 2D simplex noise, from 0 to 1.
        /// </summary>
        public static float noise(float xin, float yin)
        {
            float n0, n1, n2;
            // Skew the input space to find which simplex cell we are in.
            float s = (xin + yin) * F2;
            // i and j are the skewed cell's origin. Example: xin 0.5 and yin 0.2 give s = 0.7 * F2
            // ≈ 0.256, so i = floor(0.756) = 0 and j = floor(0.456) = 0.
            int i = FastFloor(xin + s);
            int j = FastFloor(yin + s);
            // t unskews the cell origin back into input space; x0 and y0 are the point's offset
            // from the first corner, 0.5 and 0.2 in the example since t is 0.
            float t = (i + j) * G2;
            float x0 = xin - (i - t);
            float y0 = yin - (j - t);
            // The triangle is the lower or upper half of the skewed square.
            int i1, j1;
            // In the example 0.5 > 0.2, so the middle corner is (1, 0); a tie takes (0, 1).
            if (x0 > y0) { i1 = 1; j1 = 0; }
            else { i1 = 0; j1 = 1; }
            // Each corner's offset subtracts the corner and adds G2 once per unit of the corner's
            // coordinate sum: the middle corner sums to 1, the far corner (1, 1) to 2. Example: x1
            // ≈ -0.289, y1 ≈ 0.411, x2 ≈ -0.077, y2 ≈ -0.377.
            float x1 = x0 - i1 + G2;
            float y1 = y0 - j1 + G2;
            float x2 = x0 - 1f + 2f * G2;
            float y2 = y0 - 1f + 2f * G2;
            // Lattice coordinates wrap at 256, so the pattern repeats every 256 cells along each
            // axis; a negative i wraps too, since & on two's complement gives 0..255 (-1 gives
            // 255).
            int ii = i & 255;
            int jj = j & 255;
            // Each corner is hashed by its own wrapped lattice coordinates, so cells that share a
            // corner pick the same gradient there and the noise stays continuous across cell
            // borders.
            int gi0 = permMod12[ii + perm[jj]];
            int gi1 = permMod12[ii + i1 + perm[jj + j1]];
            int gi2 = permMod12[ii + 1 + perm[jj + 1]];
            // A corner counts only within squared distance 0.5, with weight (0.5 - r²)⁴. Example:
            // the first corner has r² = 0.29, so t0 = 0.21 and the weight is about 0.0019.
            float t0 = 0.5f - x0 * x0 - y0 * y0;
            if (t0 < 0) n0 = 0f;
            else { t0 *= t0; n0 = t0 * t0 * Dot(grad3[gi0], x0, y0); }
            float t1 = 0.5f - x1 * x1 - y1 * y1;
            if (t1 < 0) n1 = 0f;
            else { t1 *= t1; n1 = t1 * t1 * Dot(grad3[gi1], x1, y1); }
            float t2 = 0.5f - x2 * x2 - y2 * y2;
            if (t2 < 0) n2 = 0f;
            else { t2 *= t2; n2 = t2 * t2 * Dot(grad3[gi2], x2, y2); }
            // The sum scaled to -1..1, then moved to 0..1.
            return (70f * (n0 + n1 + n2) + 1f) * 0.5f;
        }

        /// <summary>
        /// 3D simplex noise, from 0 to 1.
        /// </summary>
        public static float noise(float xin, float yin, float zin)
        {
            float n0, n1, n2, n3;
            float s = (xin + yin + zin) * F3;
            int i = FastFloor(xin + s);
            int j = FastFloor(yin + s);
            int k = FastFloor(zin + s);
            float t = (i + j + k) * G3;
            float x0 = xin - (i - t);
            float y0 = yin - (j - t);
            float z0 = zin - (k - t);
            // Which of the six tetrahedra of the skewed cube holds the point.
            int i1, j1, k1, i2, j2, k2;
            // The coordinate order picks the tetrahedron: (i1, j1, k1) is a unit step along the
            // largest offset and (i2, j2, k2) adds the second largest. Example: x0 0.6, y0 0.2, z0
            // 0.4 fail y0 >= z0 and pass x0 >= z0, giving (1, 0, 0) and then (1, 0, 1).
            if (x0 >= y0)
            {
                if (y0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
                else if (x0 >= z0) { i1 = 1; j1 = 0; k1 = 0; i2 = 1; j2 = 0; k2 = 1; }
                else { i1 = 0; j1 = 0; k1 = 1; i2 = 1; j2 = 0; k2 = 1; }
            }
            else
            {
                if (y0 < z0) { i1 = 0; j1 = 0; k1 = 1; i2 = 0; j2 = 1; k2 = 1; }
                else if (x0 < z0) { i1 = 0; j1 = 1; k1 = 0; i2 = 0; j2 = 1; k2 = 1; }
                else { i1 = 0; j1 = 1; k1 = 0; i2 = 1; j2 = 1; k2 = 0; }
            }
            // As in 2D, the middle corners sum to 1 and 2 in skewed units, so they add G3 and
            // 2·G3, and the far corner (1, 1, 1) adds 3·G3.
            float x1 = x0 - i1 + G3;
            float y1 = y0 - j1 + G3;
            float z1 = z0 - k1 + G3;
            float x2 = x0 - i2 + 2f * G3;
            float y2 = y0 - j2 + 2f * G3;
            float z2 = z0 - k2 + 2f * G3;
            float x3 = x0 - 1f + 3f * G3;
            float y3 = y0 - 1f + 3f * G3;
            float z3 = z0 - 1f + 3f * G3;
            int ii = i & 255;
            int jj = j & 255;
            int kk = k & 255;
            // The nested perm lookups fold all three wrapped coordinates of each corner into one
            // gradient index.
            int gi0 = permMod12[ii + perm[jj + perm[kk]]];
            int gi1 = permMod12[ii + i1 + perm[jj + j1 + perm[kk + k1]]];
            int gi2 = permMod12[ii + i2 + perm[jj + j2 + perm[kk + k2]]];
            int gi3 = permMod12[ii + 1 + perm[jj + 1 + perm[kk + 1]]];
            // In 3D and 4D a corner reaches to squared distance 0.6 rather than 0.5, with the same
            // fourth-power weight.
            float t0 = 0.6f - x0 * x0 - y0 * y0 - z0 * z0;
            if (t0 < 0) n0 = 0f;
            else { t0 *= t0; n0 = t0 * t0 * Dot(grad3[gi0], x0, y0, z0); }
            float t1 = 0.6f - x1 * x1 - y1 * y1 - z1 * z1;
            if (t1 < 0) n1 = 0f;
            else { t1 *= t1; n1 = t1 * t1 * Dot(grad3[gi1], x1, y1, z1); }
            float t2 = 0.6f - x2 * x2 - y2 * y2 - z2 * z2;
            if (t2 < 0) n2 = 0f;
            else { t2 *= t2; n2 = t2 * t2 * Dot(grad3[gi2], x2, y2, z2); }
            float t3 = 0.6f - x3 * x3 - y3 * y3 - z3 * z3;
            if (t3 < 0) n3 = 0f;
            else { t3 *= t3; n3 = t3 * t3 * Dot(grad3[gi3], x3, y3, z3); }
            // The sum is scaled by 32 here, against 70 in 2D and 27 in 4D, and then shifted to
            // center on 0.5.
            return (32f * (n0 + n1 + n2 + n3) + 1f) * 0.5f;
        }

        /// <summary>
        /// 4D simplex noise, from 0 to 1.
        /// </summary>
        public static float noise(float x, float y, float z, float w)
        {
            float n0, n1, n2, n3, n4;
            float s = (x + y + z + w) * F4;
            int i = FastFloor(x + s);
            int j = FastFloor(y + s);
            int k = FastFloor(z + s);
            int l = FastFloor(w + s);
            float t = (i + j + k + l) * G4;
            float x0 = x - (i - t);
            float y0 = y - (j - t);
            float z0 = z - (k - t);
            float w0 = w - (l - t);
            // Rank the coordinates to find which of the 24 simplices holds the point.
            int rankx = 0, ranky = 0, rankz = 0, rankw = 0;
            // Each of the six comparisons gives a point to the larger coordinate, so the ranks run
            // 0..3 and sum to 6; on a tie the second coordinate of the pair gets the point.
            if (x0 > y0) rankx++; else ranky++;
            if (x0 > z0) rankx++; else rankz++;
            if (x0 > w0) rankx++; else rankw++;
            if (y0 > z0) ranky++; else rankz++;
            if (y0 > w0) ranky++; else rankw++;
            if (z0 > w0) rankz++; else rankw++;
            // The corners step first along the rank-3 coordinate, then add the rank-2 one, then
            // the rank-1 one. Example: x0 0.9, y0 0.1, z0 0.5, w0 0.3 rank 3, 0, 2, 1, giving
            // (1,0,0,0), (1,0,1,0) and (1,0,1,1).
            int i1 = rankx >= 3 ? 1 : 0, j1 = ranky >= 3 ? 1 : 0, k1 = rankz >= 3 ? 1 : 0, l1 = rankw >= 3 ? 1 : 0;
            int i2 = rankx >= 2 ? 1 : 0, j2 = ranky >= 2 ? 1 : 0, k2 = rankz >= 2 ? 1 : 0, l2 = rankw >= 2 ? 1 : 0;
            int i3 = rankx >= 1 ? 1 : 0, j3 = ranky >= 1 ? 1 : 0, k3 = rankz >= 1 ? 1 : 0, l3 = rankw >= 1 ? 1 : 0;
            // Corners 1 to 4 add k·G4 to the offset, where k is the corner's coordinate sum.
            float x1 = x0 - i1 + G4, y1 = y0 - j1 + G4, z1 = z0 - k1 + G4, w1 = w0 - l1 + G4;
            float x2 = x0 - i2 + 2f * G4, y2 = y0 - j2 + 2f * G4, z2 = z0 - k2 + 2f * G4, w2 = w0 - l2 + 2f * G4;
            float x3 = x0 - i3 + 3f * G4, y3 = y0 - j3 + 3f * G4, z3 = z0 - k3 + 3f * G4, w3 = w0 - l3 + 3f * G4;
            float x4 = x0 - 1f + 4f * G4, y4 = y0 - 1f + 4f * G4, z4 = z0 - 1f + 4f * G4, w4 = w0 - 1f + 4f * G4;
            int ii = i & 255;
            int jj = j & 255;
            int kk = k & 255;
            int ll = l & 255;
            // % 32 maps the hash onto the rows of grad4; no cached table is kept for it as in 2D
            // and 3D.
            int gi0 = perm[ii + perm[jj + perm[kk + perm[ll]]]] % 32;
            int gi1 = perm[ii + i1 + perm[jj + j1 + perm[kk + k1 + perm[ll + l1]]]] % 32;
            int gi2 = perm[ii + i2 + perm[jj + j2 + perm[kk + k2 + perm[ll + l2]]]] % 32;
            int gi3 = perm[ii + i3 + perm[jj + j3 + perm[kk + k3 + perm[ll + l3]]]] % 32;
            int gi4 = perm[ii + 1 + perm[jj + 1 + perm[kk + 1 + perm[ll + 1]]]] % 32;
            float t0 = 0.6f - x0 * x0 - y0 * y0 - z0 * z0 - w0 * w0;
            if (t0 < 0) n0 = 0f;
            else { t0 *= t0; n0 = t0 * t0 * Dot(grad4[gi0], x0, y0, z0, w0); }
            float t1 = 0.6f - x1 * x1 - y1 * y1 - z1 * z1 - w1 * w1;
            if (t1 < 0) n1 = 0f;
            else { t1 *= t1; n1 = t1 * t1 * Dot(grad4[gi1], x1, y1, z1, w1); }
            float t2 = 0.6f - x2 * x2 - y2 * y2 - z2 * z2 - w2 * w2;
            if (t2 < 0) n2 = 0f;
            else { t2 *= t2; n2 = t2 * t2 * Dot(grad4[gi2], x2, y2, z2, w2); }
            float t3 = 0.6f - x3 * x3 - y3 * y3 - z3 * z3 - w3 * w3;
            if (t3 < 0) n3 = 0f;
            else { t3 *= t3; n3 = t3 * t3 * Dot(grad4[gi3], x3, y3, z3, w3); }
            float t4 = 0.6f - x4 * x4 - y4 * y4 - z4 * z4 - w4 * w4;
            if (t4 < 0) n4 = 0f;
            else { t4 *= t4; n4 = t4 * t4 * Dot(grad4[gi4], x4, y4, z4, w4); }
            return (27f * (n0 + n1 + n2 + n3 + n4) + 1f) * 0.5f;
        }
    }
}
